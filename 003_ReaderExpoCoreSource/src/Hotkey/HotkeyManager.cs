/*
 * Maps key combinations to callbacks and runs them from a key-down handler, exposed as
 * KeyDownEventHandler so it can be attached to a KeyDown event. Hotkeys are registered with
 * AddHotkey and dropped with RemoveHotkey. The handler matches each event's KeyData against the
 * registered keys, and FireHotkeyCallback runs a callback without any key event.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ReaderExpoCore.Source.Hotkey
{
    public class HotkeyManager
    {
        private Dictionary<Keys, HotkeyCallback> prHotkeyCallbacks;
        private KeyEventHandler prKeyDownEventHandler;
        private bool prListenForEvents;

        public HotkeyManager()
        {
            prHotkeyCallbacks = new Dictionary<Keys,HotkeyCallback>();
            KeyDownEventHandler = new KeyEventHandler(this.ReaderExpoForm_KeyDown);
            prListenForEvents = true;
        }

        public KeyEventHandler KeyDownEventHandler
        {
            get { return prKeyDownEventHandler; }
            set { prKeyDownEventHandler = value; }
        }

        public bool ListenForEvents
        {
            get { return prListenForEvents; }
            set { prListenForEvents = value; }
        }

        //Called when a key is pressed down.
        public void ReaderExpoForm_KeyDown(object aSender, KeyEventArgs aEventArgs)
        {
            if (ListenForEvents)
            {
                foreach (Keys hotkey in prHotkeyCallbacks.Keys)
                {
                    // KeyData carries the modifier flags as well as the key, so Ctrl+S and plain S
                    // are separate entries.
                    if (hotkey == aEventArgs.KeyData)
                    {
                        prHotkeyCallbacks[hotkey].Invoke(hotkey);
                        // Dictionary keys are unique, so at most one entry can match and the scan
                        // can stop.
                        break;
                    }
                }
            }
        }

        public void AddHotkey(Keys aHotkey, HotkeyCallback aCallback)
        {
            // A second registration for the same key is ignored, so the first callback stays until
            // RemoveHotkey is called.
            if (!prHotkeyCallbacks.ContainsKey(aHotkey))
            {
                prHotkeyCallbacks[aHotkey] = aCallback;
            }
        }

        public void RemoveHotkey(Keys aHotkey)
        {
            // Removing a key that was never assigned does nothing.
            prHotkeyCallbacks.Remove(aHotkey);
        }

        public bool IsHotkeyAssigned(Keys aHotkey)
        {
            if (prHotkeyCallbacks.ContainsKey(aHotkey))
            {
                return true;
            }
            return false;
        }

        public void FireHotkeyCallback(Keys aHotkey)
        {
            // ListenForEvents is not checked on this path, so direct firing still works while
            // key-down listening is off.
            if(IsHotkeyAssigned(aHotkey))
            {
                prHotkeyCallbacks[aHotkey].Invoke(aHotkey);
            }
        }
    }
}
