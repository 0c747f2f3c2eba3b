// Stand-in for UnityEngine.Input and KeyCode: keys pressed by the host with EngineHost.PressKeyUp.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();

        // True during the frame after the host released the key.
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        internal static void BeginFrame()
        {
            released.UnionWith(pending);
            pending.Clear();
        }
    }
}
