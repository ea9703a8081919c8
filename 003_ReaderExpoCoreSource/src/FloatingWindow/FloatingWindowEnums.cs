/*
 * Bit-flag enums for window edges and window capabilities, plus a two-level stacking priority.
 */
using System;

using System.Windows.Forms;

namespace ReaderExpoCore.Source.FloatingWindow {
    [Flags]
    internal enum Direction {
        N = 1 << 0,
        S = 1 << 1,
        E = 1 << 2,
        W = 1 << 3,
        /// <summary>
        /// Diagonals are unions of two single-edge bits, e.g. NE is N|E = 1|4 = 5.
        /// </summary>
        NE = N | E,
        NW = N | W,
        SE = S | E,
        SW = S | W
    }

    [Flags]
    public enum Capability {
        None = 0,
        Resizable = 1 << 0,
        ZoomableImage = 1 << 1,                       // Show zoom buttons on mouse over.
        ShowSubCaption = 1 << 2,
        Disabled = 1 << 3
    }

    public enum ZOrderPriority {
        Normal, High
    }
}
