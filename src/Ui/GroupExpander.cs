/*
 * Shows a collection-view group as a header with a turning chevron, the group name and an item
 * count, and keeps its open or closed state in GroupCollapseStore under the group's name. A click
 * flows through the template's two-way toggle binding into IsExpanded and raises Expanded or
 * Collapsed. OnToggled then writes the new state to the store. Changes in the store come back
 * through its Changed event, which is subscribed only while the expander is loaded. ApplyState
 * copies those changes into IsExpanded under _suppress, so they are not written back. _ready stays
 * false until the first load, so the initial state snaps into place without animation or fade.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RdpManager.Ui {
    /// <summary>
    /// Fluent group header: a rounded pill with an animated chevron, the group name, and a
    /// soft count badge.
    /// </summary>
    public class GroupExpander : Expander {
        Glyph _chevron;
        RotateTransform _chevronTurn;
        /// <summary>
        /// Set only while ApplyState assigns IsExpanded. The setter raises Expanded or Collapsed
        /// synchronously, and OnToggled reads this flag to skip saving a value that came from the
        /// store.
        /// </summary>
        bool _suppress;
        bool _ready;

        public GroupExpander() {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(0);
            Margin = new Thickness(0, 2, 0, 6);
            FontFamily = Theme.Font;
            Foreground = Theme.Text;

            Template = BuildTemplate();
            Header = BuildHeader();

            // Kept in a variable so the same delegate instance can be removed in Unloaded. The
            // static store event would otherwise keep this expander reachable after it leaves the
            // tree.
            EventHandler handler = delegate { ApplyState(); };
            Expanded += delegate { OnToggled(true); };
            Collapsed += delegate { OnToggled(false); };
            Loaded += delegate {
                GroupCollapseStore.Changed += handler;
                // Runs before _ready is set, so the stored state is applied with no chevron
                // animation and no content fade.
                ApplyState();
                _ready = true;
            };
            Unloaded += delegate { GroupCollapseStore.Changed -= handler; };
        }

        UIElement BuildHeader() {
            // Children dock in insertion order: chevron left, badge right, and the name, added
            // last, fills the gap and trims with an ellipsis.
            DockPanel panel = new DockPanel { LastChildFill = true };

            _chevronTurn = new RotateTransform(0);
            _chevron = new Glyph(Icons.ChevronDown, 14, Theme.TextMuted) { Weight = 2.0 };
            _chevron.RenderTransformOrigin = new Point(0.5, 0.5);
            _chevron.RenderTransform = _chevronTurn;
            DockPanel.SetDock(_chevron, Dock.Left);

            Border badge = new Border {
                Background = Theme.SurfaceAlt, CornerRadius = new CornerRadius(9),
                Padding = new Thickness(8, 1, 8, 2), MinWidth = 26,
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(badge, Dock.Right);
            TextBlock count = new TextBlock {
                Foreground = Theme.TextMuted, FontSize = 11, FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center
            };
            // ItemCount and Name bind against the inherited DataContext, the CollectionViewGroup
            // that GroupName also reads.
            count.SetBinding(TextBlock.TextProperty, new Binding("ItemCount"));
            badge.Child = count;

            TextBlock name = new TextBlock {
                Foreground = Theme.TextMuted, FontFamily = Theme.Font, FontSize = 12,
                FontWeight = FontWeights.SemiBold, Margin = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));

            panel.Children.Add(_chevron);
            panel.Children.Add(badge);
            panel.Children.Add(name);
            return panel;
        }

        /// <summary>Expand/collapse from the shared store, without prompting a re-save.</summary>
        void ApplyState() {
            string group = GroupName();
            bool expanded = GroupCollapseStore.IsExpanded(group);
            // The chevron is still snapped here because, on first load, a collapsed group already
            // has IsExpanded false and raises no event, yet its angle must go from 0 to -90.
            if (IsExpanded == expanded) { UpdateChevron(false); return; }
            _suppress = true;
            IsExpanded = expanded;
            _suppress = false;
            // When _ready is already true, OnToggled has just started a 180 ms turn. This call
            // cancels it, so changes driven by the store never animate.
            UpdateChevron(false);
        }

        void OnToggled(bool expanded) {
            UpdateChevron(_ready);

            if (expanded && _ready) FadeContentIn();
            // Changes driven by the store stop here, after the chevron and fade, so they are not
            // saved again.
            if (_suppress) return;
            GroupCollapseStore.SetExpanded(GroupName(), expanded);
        }

        void UpdateChevron(bool animate) {
            if (_chevronTurn == null) return;
            // ChevronDown points down at 0 degrees. At -90 it is turned counter-clockwise to point
            // right.
            double target = IsExpanded ? 0 : -90;
            if (!animate) {
                // The animation is cleared first because a running or held animation would
                // override the local Angle set next.
                _chevronTurn.BeginAnimation(RotateTransform.AngleProperty, null);
                _chevronTurn.Angle = target;
                return;
            }
            // Only a target is given, so the turn starts from the current animated angle, and
            // reversing mid-turn carries on smoothly.
            DoubleAnimation turn = new DoubleAnimation(target, new Duration(TimeSpan.FromMilliseconds(180)));
            turn.EasingFunction = Theme.Ease;
            _chevronTurn.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        void FadeContentIn() {
            // ExpandSite is the presenter named in BuildTemplate. Before the template is applied,
            // FindName finds nothing and the fade is skipped.
            FrameworkElement site = Template == null
                ? null : Template.FindName("ExpandSite", this) as FrameworkElement;
            if (site != null) Theme.Rise(site, delay: 0);
        }

        string GroupName() {
            CollectionViewGroup group = DataContext as CollectionViewGroup;
            // Every non-group DataContext and every group with a null name share the empty key. A
            // group whose Name is 42 gives "42".
            return group == null || group.Name == null ? "" : group.Name.ToString();
        }

        /// <summary>
        /// Slim template: the toggle button hosts the header and is bound two-way to IsExpanded,
        /// the expand site presents the content only while expanded.
        /// </summary>
        static ControlTemplate BuildTemplate() {
            ControlTemplate template = new ControlTemplate(typeof(Expander));

            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));

            FrameworkElementFactory toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.Name = "HeaderSite";
            toggle.SetValue(DockPanel.DockProperty, Dock.Top);
            toggle.SetValue(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand);
            toggle.SetValue(UIElement.FocusableProperty, false);
            // The binding is two-way, so a click on the header sets IsExpanded, which raises
            // Expanded or Collapsed and reaches OnToggled.
            toggle.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding("IsExpanded") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent), Mode = BindingMode.TwoWay });
            toggle.SetBinding(ContentControl.ContentProperty,
                new Binding("Header") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            toggle.SetValue(Control.TemplateProperty, Theme.GroupHeaderTemplate());

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.Name = "ExpandSite";
            // BooleanToVisibilityConverter maps false to Collapsed, so closed content takes no
            // layout space.
            content.SetBinding(UIElement.VisibilityProperty, new Binding("IsExpanded") {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Converter = new BooleanToVisibilityConverter()
            });
            content.SetBinding(ContentPresenter.ContentProperty,
                new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });

            dock.AppendChild(toggle);
            dock.AppendChild(content);
            template.VisualTree = dock;
            return template;
        }
    }
}
