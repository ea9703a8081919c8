/*
 * Hotkey callback receiving the pressed key, and combinable modifier flags; Ctrl|Shift is 6.
 */
using System;
using System.Windows.Forms;

namespace ReaderExpoCore.Source.Hotkey {
    public delegate void HotkeyCallback(Keys aKey);

    [Flags]
    public enum KeyModifier {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4
    }
}
