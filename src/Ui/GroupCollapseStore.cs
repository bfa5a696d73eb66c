/*
 * Remembers whether each group header is open, over UiState's collapsed groups, so the state
 * lasts between runs. Changed tells every GroupExpander showing the same group to follow a change
 * made in another one.
 */
using System;

namespace RdpManager.Ui
{
    public static class GroupCollapseStore
    {
        /// <summary>Raised after a real change only; setting the current state again is silent.</summary>
        public static event EventHandler Changed;

        public static bool IsExpanded(string group)
        {
            return !UiState.IsCollapsed(group);
        }

        public static void SetExpanded(string group, bool expanded)
        {
            if (IsExpanded(group) == expanded)
            {
                return;
            }
            UiState.SetCollapsed(group, !expanded);
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
