/*
 * Keeps two UI preferences between runs: which groups are collapsed and which skin is chosen. Both
 * are stored in one JSON file, by default under the user's roaming AppData folder. UiStateFile is
 * the JSON shape. UiState loads the file lazily into static fields on first use. After that, every
 * real change rewrites the whole file. Calling UsePath clears the cache, so the next access reads
 * from the new path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace RdpManager.Ui
{
    /// <summary>
    /// The constructor sets an empty array so a fresh state writes an empty list, not null. Reading
    /// back with the data contract serializer does not run this constructor, which is why
    /// EnsureLoaded still checks CollapsedGroups for null.
    /// </summary>
    [DataContract]
    public class UiStateFile
    {
        public UiStateFile()
        {
            this.CollapsedGroups = new string[0];
        }
        
        [DataMember]
        public string[] CollapsedGroups { get; set; }
        
        [DataMember]
        public string Skin { get; set; }
    }
    
    public static class UiState
    {
        
        private static readonly object Sync = new object();
        
        private static HashSet<string> _collapsed;
        
        private static string _skin;
        
        private static string _path;
        
        /// <summary>
        /// This only clears the cache and does not load anything. The next IsCollapsed,
        /// SetCollapsed or Skin access reads the file at the new path.
        /// </summary>
        internal static void UsePath(string path)
        {
            lock (Sync)
            {
                _path = path;
                _collapsed = null;
                _skin = null;
            }
        }
        
        public static string Skin
        {
            get
            {
                EnsureLoaded();
                return _skin;
            }
            // Setting the same value again is a no-op, so re-applying the current skin never
            // touches the disk.
            set
            {
                EnsureLoaded();
                if (_skin == value)
                {
                    return;
                }
                _skin = value;
                Save();
            }
        }
        
        public static bool IsCollapsed(string group)
        {
            EnsureLoaded();
            return _collapsed.Contains(group);
        }
        
        public static void SetCollapsed(string group, bool collapsed)
        {
            EnsureLoaded();
            // HashSet.Add and Remove return false when nothing changed, so collapsing an already
            // collapsed group skips the write. The comparer ignores case, so "Servers" and
            // "servers" count as one group.
            bool changed = collapsed ? _collapsed.Add(group) : _collapsed.Remove(group);
            if (changed)
            {
                Save();
            }
        }
        
        /// <summary>
        /// This uses double-checked locking. The unlocked test is the fast path once loaded, and
        /// the second test inside the lock stops two threads both reading the file.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (_collapsed != null)
            {
                return;
            }
            lock (Sync)
            {
                if (_collapsed != null)
                {
                    return;
                }
                HashSet<string> collapsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    if (_path == null)
                    {
                        // When no path was set, the folder is created before use, so Save can
                        // write there later.
                        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RdpManager");
                        Directory.CreateDirectory(dir);
                        _path = Path.Combine(dir, "ui.json");
                    }
                    if (File.Exists(_path))
                    {
                        using (FileStream stream = File.OpenRead(_path))
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UiStateFile));
                            UiStateFile state = serializer.ReadObject(stream) as UiStateFile;
                            if (state != null)
                            {
                                _skin = state.Skin;
                                if (state.CollapsedGroups != null)
                                {
                                    for (int i = 0; i < state.CollapsedGroups.Length; i++)
                                    {
                                        // Null or empty names are dropped, so a hand-edited file
                                        // cannot add a blank group.
                                        if (!string.IsNullOrEmpty(state.CollapsedGroups[i]))
                                        {
                                            collapsed.Add(state.CollapsedGroups[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                // The set is published only after reading finishes, so the fast path never sees a
                // half-filled set. Any read or parse failure lands here with an empty set.
                _collapsed = collapsed;
            }
        }
        
        /// <summary>
        /// Save rewrites the whole file from the in-memory state; File.Create truncates the old
        /// contents. Write errors are swallowed, so the in-memory change stays in effect for this
        /// run even if it is never persisted.
        /// </summary>
        private static void Save()
        {
            try
            {
                if (_path == null)
                {
                    return;
                }
                string[] groups = new string[_collapsed.Count];
                _collapsed.CopyTo(groups);
                UiStateFile state = new UiStateFile();
                state.CollapsedGroups = groups;
                state.Skin = _skin;
                using (FileStream stream = File.Create(_path))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(UiStateFile));
                    serializer.WriteObject(stream, state);
                }
            }
            catch
            {
            }
        }
    }
}
