/*
 * Holds a symbol together with its name, vertex list and connector list in a read-only struct.
 * Separately, it picks a breakpoint icon from two bitmaps that are created on first use and then
 * reused.
 */
namespace App.ModelHelper
{
    using System.Collections.Generic;
    using System.Drawing;

    using App.Adapters;
    using Presentation;
    using ValueProviders;
    using Vec3 = AldaLix.Vector3;

    /// <summary>
    /// The fields are readonly, but the two lists are references, so their contents can still be
    /// changed through any copy of the struct.
    /// </summary>
    internal struct SymbolRecord
    {
        public readonly SymbolDefinition symbol;
        public readonly string symbolName;
        public readonly List<Vec3> vertices;
        public readonly List<SurfaceAddress> connectors;

        public SymbolRecord(SymbolDefinition symbol, string symbolName, List<Vec3> vertices, List<SurfaceAddress> connectors)
        {
            this.symbol = symbol;
            this.symbolName = symbolName;
            this.vertices = vertices;
            this.connectors = connectors;
        }

        /// <summary>The symbol, under the short name the add-symbol undo reads it by.</summary>
        public SymbolDefinition CVA => symbol;

        /// <summary>The symbol's look name, under its short name.</summary>
        public string CVa => symbolName;

        /// <summary>The surface materials, under its short name.</summary>
        public List<SurfaceAddress> CVb => connectors;

        /// <summary>The vertices, under its short name.</summary>
        public List<Vec3> CVB => vertices;
    }

    internal static class BreakpointStyle
    {
        private static Bitmap enabledIcon;
        private static Bitmap disabledIcon;

        /// <summary>
        /// The first call creates both bitmaps even when only one is returned. Later calls reuse
        /// them, so every breakpoint of the same state gets the same Bitmap instance.
        /// </summary>
        internal static Bitmap GetIcon(Breakpoint breakpoint)
        {
            if (enabledIcon == null)
            {
                enabledIcon = BitmapFactory.D();
            }

            if (disabledIcon == null)
            {
                disabledIcon = BitmapFactory.d();
            }

            // A disabled breakpoint gets the disabled icon; any enabled one gets the shared
            // enabled icon.
            if (!breakpoint.Enabled)
            {
                return disabledIcon;
            }

            return enabledIcon;
        }
    }
}
