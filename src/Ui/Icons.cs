/*
 * Holds icon outlines as WPF path markup on a 24-unit square and turns them into shared geometry
 * on demand. Glyph passes one of these strings to Get. Get parses it once, freezes the result and
 * caches it under the exact string, so later requests for the same text return the same frozen
 * instance. Several constants are built at compile time by joining Circle10 with extra segments.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RdpManager.Ui {
    /// <summary>
    /// Named vector icons as PathGeometry strings (WPF "M... L..." syntax), traced in the
    /// stroke language of Fluent/Lucide: round joins and caps, 2px stroke on a 24px grid.
    /// Glyph draws these stranded, outside any button template.
    /// </summary>
    public static class Icons {
        // A full ring of radius 10 as two arcs.
        const string Circle10 = "M22 12 A10 10 0 1 1 2 12 A10 10 0 1 1 22 12 Z";

        public const string Plus = "M12 5 V19 M5 12 H19";
        public const string Search = "M18 11 A7 7 0 1 1 4 11 A7 7 0 1 1 18 11 Z M21 21 L16.2 16.2";
        public const string Close = "M18 6 L6 18 M6 6 L18 18";
        public const string Check = "M20 6 L9 17 L4 12";
        public const string ChevronDown = "M6 9 L12 15 L18 9";
        /// <summary>
        /// Three radius-1 rings at y = 5, 12 and 19 are stroked, not filled, so the stroke width
        /// makes them read as dots.
        /// </summary>
        public const string More = "M13 5 A1 1 0 1 1 11 5 A1 1 0 1 1 13 5 Z M13 12 A1 1 0 1 1 11 12 A1 1 0 1 1 13 12 Z M13 19 A1 1 0 1 1 11 19 A1 1 0 1 1 13 19 Z";
        public const string Monitor = "M4 3 H20 A2 2 0 0 1 22 5 V15 A2 2 0 0 1 20 17 H4 A2 2 0 0 1 2 15 V5 A2 2 0 0 1 4 3 Z M8 21 H16 M12 17 V21";
        public const string Maximize = "M8 3 H5 A2 2 0 0 0 3 5 V8 M21 8 V5 A2 2 0 0 0 19 3 H16 M3 16 V19 A2 2 0 0 0 5 21 H8 M16 21 H19 A2 2 0 0 0 21 19 V16";
        /// <summary>
        /// Segments such as H6.01 are 0.01 long. With the round caps Glyph uses, they render as
        /// dots as wide as the stroke.
        /// </summary>
        public const string AppWindow = "M4 4 H20 A2 2 0 0 1 22 6 V18 A2 2 0 0 1 20 20 H4 A2 2 0 0 1 2 18 V6 A2 2 0 0 1 4 4 Z M2 9 H22 M6 6.5 H6.01 M9 6.5 H9.01";
        public const string Columns = "M5 3 H19 A2 2 0 0 1 21 5 V19 A2 2 0 0 1 19 21 H5 A2 2 0 0 1 3 19 V5 A2 2 0 0 1 5 3 Z M12 3 V21";
        public const string Pencil = "M17 3 A2.83 2.83 0 1 1 21 7 L7.5 20.5 L2 22 L3.5 16.5 Z M15 5 L19 9";
        public const string Trash = "M3 6 H21 M19 6 V20 A2 2 0 0 1 17 22 H7 A2 2 0 0 1 5 20 V6 M8 6 V4 A2 2 0 0 1 10 2 H14 A2 2 0 0 1 16 4 V6 M10 11 V17 M14 11 V17";
        public const string Copy = "M11 9 H20 A2 2 0 0 1 22 11 V20 A2 2 0 0 1 20 22 H11 A2 2 0 0 1 9 20 V11 A2 2 0 0 1 11 9 Z M5 15 H4 A2 2 0 0 1 2 13 V4 A2 2 0 0 1 4 2 H13 A2 2 0 0 1 15 4 V5";
        public const string Download = "M21 15 V19 A2 2 0 0 1 19 21 H5 A2 2 0 0 1 3 19 V15 M7 10 L12 15 L17 10 M12 15 V3";
        public const string Upload = "M21 15 V19 A2 2 0 0 1 19 21 H5 A2 2 0 0 1 3 19 V15 M17 8 L12 3 L7 8 M12 3 V15";
        public const string Lock = "M5 11 H19 A2 2 0 0 1 21 13 V20 A2 2 0 0 1 19 22 H5 A2 2 0 0 1 3 20 V13 A2 2 0 0 1 5 11 Z M7 11 V7 A5 5 0 0 1 17 7 V11";
        /// <summary>
        /// Same body as Lock, but the shackle ends at (16.9,6) instead of returning to y = 11,
        /// which leaves it open.
        /// </summary>
        public const string Unlock = "M5 11 H19 A2 2 0 0 1 21 13 V20 A2 2 0 0 1 19 22 H5 A2 2 0 0 1 3 20 V13 A2 2 0 0 1 5 11 Z M7 11 V7 A5 5 0 0 1 16.9 6";

        public const string Shield = "M12 22 C12 22 20 18 20 12 V5 L12 2 L4 5 V12 C4 18 12 22 12 22 Z";
        public const string ShieldCheck = "M12 22 C12 22 20 18 20 12 V5 L12 2 L4 5 V12 C4 18 12 22 12 22 Z M9 12 L11 14 L15 10";
        public const string User = "M20 21 V19 A4 4 0 0 0 16 15 H8 A4 4 0 0 0 4 19 V21 M16 7 A4 4 0 1 1 8 7 A4 4 0 1 1 16 7 Z";
        public const string Clipboard = "M9 2 H15 A1 1 0 0 1 16 3 V5 A1 1 0 0 1 15 6 H9 A1 1 0 0 1 8 5 V3 A1 1 0 0 1 9 2 Z M16 4 H18 A2 2 0 0 1 20 6 V20 A2 2 0 0 1 18 22 H6 A2 2 0 0 1 4 20 V6 A2 2 0 0 1 6 4 H8";
        /// <summary>
        /// Circle10 is joined in at compile time, and the leading space separates its Z from the
        /// hands. The ring is two half arcs because one arc ending at its own start point draws
        /// nothing.
        /// </summary>
        public const string Clock = Circle10 + " M12 6 V12 L16 14";
        public const string FileText = "M14 2 H6 A2 2 0 0 0 4 4 V20 A2 2 0 0 0 6 22 H18 A2 2 0 0 0 20 20 V8 Z M14 2 V8 H20 M16 13 H8 M16 17 H8 M10 9 H8";
        /// <summary>
        /// Rays run from radius 8 to radius 10 around centre (12,12). On the diagonals that is 12 ±
        /// 5.66 and 12 ± 7.07, which gives 6.34 and 4.93.
        /// </summary>
        public const string Sun = "M16 12 A4 4 0 1 1 8 12 A4 4 0 1 1 16 12 Z M12 2 V4 M12 20 V22 M4.93 4.93 L6.34 6.34 M17.66 17.66 L19.07 19.07 M2 12 H4 M20 12 H22 M6.34 17.66 L4.93 19.07 M19.07 4.93 L17.66 6.34";
        public const string Moon = "M12 3 A6 6 0 0 0 21 12 A9 9 0 1 1 12 3 Z";
        /// <summary>
        /// Four arcs of radius 15.3 pass through (12,2), (16,12), (12,22) and (8,12), forming a
        /// narrow lens inside the ring.
        /// </summary>
        public const string Globe = Circle10 + " M2 12 H22 M12 2 A15.3 15.3 0 0 1 16 12 A15.3 15.3 0 0 1 12 22 A15.3 15.3 0 0 1 8 12 A15.3 15.3 0 0 1 12 2 Z";
        public const string Server = "M4 2 H20 A2 2 0 0 1 22 4 V8 A2 2 0 0 1 20 10 H4 A2 2 0 0 1 2 8 V4 A2 2 0 0 1 4 2 Z M4 14 H20 A2 2 0 0 1 22 16 V20 A2 2 0 0 1 20 22 H4 A2 2 0 0 1 2 20 V16 A2 2 0 0 1 4 14 Z M6 6 H6.01 M6 18 H6.01";
        public const string Folder = "M4 20 H20 A2 2 0 0 0 22 18 V8 A2 2 0 0 0 20 6 H12 L10 3 H4 A2 2 0 0 0 2 5 V18 A2 2 0 0 0 4 20 Z";
        public const string Info = Circle10 + " M12 16 V12 M12 8 H12.01";
        public const string Alert = "M10.29 3.86 L1.82 18 A2 2 0 0 0 3.53 21 H20.47 A2 2 0 0 0 22.18 18 L13.71 3.86 A2 2 0 0 0 10.29 3.86 Z M12 9 V13 M12 17 H12.01";
        public const string Error = Circle10 + " M15 9 L9 15 M9 9 L15 15";
        public const string Success = Circle10 + " M8 12 L11 15 L16 9";
        public const string Sliders = "M4 21 V14 M4 10 V3 M12 21 V12 M12 8 V3 M20 21 V16 M20 12 V3 M2 14 H6 M10 8 H14 M18 16 H22";
        /// <summary>
        /// A single quarter arc of radius 9 runs from the top point round to the right side.
        /// </summary>
        public const string Spinner = "M12 3 A9 9 0 0 1 21 12";

        /// <summary>
        /// Keyed by the full path string, so equal text from any caller shares one geometry.
        /// Entries are never removed.
        /// </summary>
        static readonly Dictionary<string, Geometry> Cache = new Dictionary<string, Geometry>();

        /// <summary>Parsed and frozen so the same icon can be drawn from any number of hosts.</summary>
        public static Geometry Get(string data) {
            // Null or empty data yields no geometry, and Glyph then draws nothing.
            if (string.IsNullOrEmpty(data)) return null;
            Geometry geometry;
            if (Cache.TryGetValue(data, out geometry)) return geometry;
            // Malformed path text throws here, before anything is cached.
            geometry = Geometry.Parse(data);
            // Frozen geometry cannot be changed and can be used from any thread, so one cached
            // instance serves every Glyph.
            geometry.Freeze();
            Cache[data] = geometry;
            return geometry;
        }
    }
}
