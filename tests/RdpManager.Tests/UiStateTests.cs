/*
 * Checks that group collapse state and the skin persist through UiState's file, that
 * GroupCollapseStore matches group names without regard to case, and that Changed fires only on
 * real changes.
 */
using System;
using System.IO;
using RdpManager.Ui;
using Xunit;

namespace RdpManager.Tests
{
    /// <summary>Each test points UiState at a file of its own; UsePath again reloads it.</summary>
    public class UiStateTests : IDisposable
    {
        /// <summary>
        /// A fresh name per test instance, so each test starts from no saved state.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "rdpm-ui-" + Guid.NewGuid().ToString("N") + ".json");

        public UiStateTests()
        {
            UiState.UsePath(_path);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file was never written.
            File.Delete(_path);
        }

        [Fact]
        public void CollapsedGroup_StaysCollapsedAfterReload_IgnoringCase()
        {
            Assert.True(GroupCollapseStore.IsExpanded("Servers"));
            GroupCollapseStore.SetExpanded("Servers", false);

            // Reloading proves the change reached the file, not only memory.
            UiState.UsePath(_path);

            Assert.False(GroupCollapseStore.IsExpanded("Servers"));
            Assert.False(GroupCollapseStore.IsExpanded("SERVERS"));
            Assert.True(GroupCollapseStore.IsExpanded("Desktops"));

            // The lower-case name reopens the group saved as Servers.
            GroupCollapseStore.SetExpanded("servers", true);
            UiState.UsePath(_path);
            Assert.True(GroupCollapseStore.IsExpanded("Servers"));
        }

        [Fact]
        public void Changed_IsRaisedOncePerRealChange()
        {
            int raised = 0;
            EventHandler count = delegate { raised++; };
            GroupCollapseStore.Changed += count;
            try
            {
                GroupCollapseStore.SetExpanded("Lab", false);
                // The same state again, and then the same group in other case, change nothing and
                // raise nothing.
                GroupCollapseStore.SetExpanded("Lab", false);
                GroupCollapseStore.SetExpanded("LAB", false);
                Assert.Equal(1, raised);
                GroupCollapseStore.SetExpanded("Lab", true);
                GroupCollapseStore.SetExpanded("Lab", true);
                Assert.Equal(2, raised);
            }
            finally
            {
                // Changed is static, so the handler must be removed or it would count in later
                // tests.
                GroupCollapseStore.Changed -= count;
            }
        }

        [Fact]
        public void Skin_IsKeptAcrossReload_BesideTheGroups()
        {
            GroupCollapseStore.SetExpanded("Servers", false);
            UiState.Skin = "Dark";

            UiState.UsePath(_path);

            Assert.Equal("Dark", UiState.Skin);
            Assert.False(GroupCollapseStore.IsExpanded("Servers"));
        }

        [Fact]
        public void CorruptFile_ReadsAsEmptyState()
        {
            // Truncated JSON: the array and object are never closed.
            File.WriteAllText(_path, "{ \"CollapsedGroups\": [\"Servers\"");
            UiState.UsePath(_path);

            Assert.True(GroupCollapseStore.IsExpanded("Servers"));
            Assert.Null(UiState.Skin);
        }
    }
}
