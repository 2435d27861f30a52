/*
 * Releases hardware key registrations on Windows CE through the UnregisterFunc1 export of
 * coredll.dll. DisableAll and DisableAlmostAll each pass a fixed list of function-key codes to
 * DisableOne. DisableOne makes one call per modifier (None, Shift, Windows, Alt, Control) for that
 * key. The class keeps no state between calls.
 */
using System.Runtime.InteropServices;

namespace HandlingWindowsMobileFnKeys
{
    public class DeviceHardwareKeys
    {
        // Win32 API calls to be used
        [DllImport("coredll.dll", EntryPoint = "UnregisterFunc1")]
        private static extern bool UnregisterFunc1(KeyModifiers modifiers, int keyID); // unregisters a hardware key

        /// <summary>
        /// Values are single bits (1, 2, 4, 8, 4096) so they could be ORed together, but DisableOne
        /// passes them one at a time.
        /// </summary>
        public enum KeyModifiers
        {
            None = 0,    // is a normal keydown event
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8,
            Modkeyup = 4096 // is for non registerd events which means that is a KeyUp event
        }

        /// <summary>
        /// VK_F1 to VK_F24 run consecutively from 0x70 to 0x87, while VK_F25 to VK_F30 jump to 0xF0
        /// to 0xF5; several names below share values with these.
        /// </summary>
        public enum KeysHardware
        {
            VK_F1 = 0x70,
            VK_F2 = 0x71,
            VK_F3 = 0x72,
            VK_F4 = 0x73,
            VK_F5 = 0x74,
            VK_F6 = 0x75,
            VK_F7 = 0x76,
            VK_F8 = 0x77,
            VK_F9 = 0x78,
            VK_F10 = 0x79,
            VK_F11 = 0x7A,
            VK_F12 = 0x7B,
            VK_F13 = 0x7C,
            VK_F14 = 0x7D,
            VK_F15 = 0x7E,
            VK_F16 = 0x7F,
            VK_F17 = 0x80,
            VK_F18 = 0x81,
            VK_F19 = 0x82,
            VK_F20 = 0x83,
            VK_F21 = 0x84,
            VK_F22 = 0x85,
            VK_F23 = 0x86,
            VK_F24 = 0x87,

            VK_F25 = 0xF0,
            VK_F26 = 0xF1,
            VK_F27 = 0xF2,
            VK_F28 = 0xF3,
            VK_F29 = 0xF4,
            VK_F30 = 0xF5,

            /// <summary>
            /// These reuse the F1 to F4 codes; C# allows duplicate enum values, so converting 0x72
            /// back to a name may give VK_F3 or VK_TTALK.
            /// </summary>
            VK_TSOFT1 = 0x70,
            VK_TSOFT2 = 0x71,
            VK_TTALK = 0x72,
            VK_TEND = 0x73,

            /// <summary>
            /// The application keys 0xC1 to 0xC6 are in neither disable list.
            /// </summary>
            VK_APP1 = 0xC1,
            VK_APP2 = 0xC2,
            VK_APP3 = 0xC3,
            VK_APP4 = 0xC4,
            VK_APP5 = 0xC5,
            VK_APP6 = 0xC6,

            // synonyms
            RedPhoneButton = 0x73,
            GreenPhoneButton = 0x72
        }

        /// <summary>
        /// Unregisters F1 to F30 under five modifiers each, 30 × 5 = 150 calls; F1 to F4 also cover
        /// the soft and phone key codes they share.
        /// </summary>
        public static void DisableAll()
        {
            DisableOne(KeysHardware.VK_F1);
            DisableOne(KeysHardware.VK_F2);
            DisableOne(KeysHardware.VK_F3);
            DisableOne(KeysHardware.VK_F4);
            DisableOne(KeysHardware.VK_F5);
            DisableOne(KeysHardware.VK_F6);
            DisableOne(KeysHardware.VK_F7);
            DisableOne(KeysHardware.VK_F8);
            DisableOne(KeysHardware.VK_F9);
            DisableOne(KeysHardware.VK_F10);
            DisableOne(KeysHardware.VK_F11);
            DisableOne(KeysHardware.VK_F12);
            DisableOne(KeysHardware.VK_F13);
            DisableOne(KeysHardware.VK_F14);
            DisableOne(KeysHardware.VK_F15);
            DisableOne(KeysHardware.VK_F16);
            DisableOne(KeysHardware.VK_F17);
            DisableOne(KeysHardware.VK_F18);
            DisableOne(KeysHardware.VK_F19);
            DisableOne(KeysHardware.VK_F20);
            DisableOne(KeysHardware.VK_F21);
            DisableOne(KeysHardware.VK_F22);
            DisableOne(KeysHardware.VK_F23);
            DisableOne(KeysHardware.VK_F24);
            DisableOne(KeysHardware.VK_F25);
            DisableOne(KeysHardware.VK_F26);
            DisableOne(KeysHardware.VK_F27);
            DisableOne(KeysHardware.VK_F28);
            DisableOne(KeysHardware.VK_F29);
            DisableOne(KeysHardware.VK_F30);
        }

        /// <summary>
        /// Same as DisableAll but starts at F3, so codes 0x70 and 0x71 (F1 and F2, also VK_TSOFT1
        /// and VK_TSOFT2) keep any registration; 28 keys give 140 calls.
        /// </summary>
        public static void DisableAlmostAll()
        {
            DisableOne(KeysHardware.VK_F3);
            DisableOne(KeysHardware.VK_F4);
            DisableOne(KeysHardware.VK_F5);
            DisableOne(KeysHardware.VK_F6);
            DisableOne(KeysHardware.VK_F7);
            DisableOne(KeysHardware.VK_F8);
            DisableOne(KeysHardware.VK_F9);
            DisableOne(KeysHardware.VK_F10);
            DisableOne(KeysHardware.VK_F11);
            DisableOne(KeysHardware.VK_F12);
            DisableOne(KeysHardware.VK_F13);
            DisableOne(KeysHardware.VK_F14);
            DisableOne(KeysHardware.VK_F15);
            DisableOne(KeysHardware.VK_F16);
            DisableOne(KeysHardware.VK_F17);
            DisableOne(KeysHardware.VK_F18);
            DisableOne(KeysHardware.VK_F19);
            DisableOne(KeysHardware.VK_F20);
            DisableOne(KeysHardware.VK_F21);
            DisableOne(KeysHardware.VK_F22);
            DisableOne(KeysHardware.VK_F23);
            DisableOne(KeysHardware.VK_F24);
            DisableOne(KeysHardware.VK_F25);
            DisableOne(KeysHardware.VK_F26);
            DisableOne(KeysHardware.VK_F27);
            DisableOne(KeysHardware.VK_F28);
            DisableOne(KeysHardware.VK_F29);
            DisableOne(KeysHardware.VK_F30);
        }

        /// <summary>
        /// Each call sits in its own try, so an exception such as a missing DLL or entry point
        /// skips only that modifier and the rest are still tried. The bool result is discarded, so
        /// callers get no sign of failure.
        /// </summary>
        private static void DisableOne(KeysHardware key)
        {
            try
            {
                UnregisterFunc1(KeyModifiers.None, (int)key);
            }
            catch {}

            try
            {
                UnregisterFunc1(KeyModifiers.Shift, (int)key);
            }
            catch {}
            try
            {
                UnregisterFunc1(KeyModifiers.Windows, (int)key);
            }
            catch {}
            try
            {
                UnregisterFunc1(KeyModifiers.Alt, (int)key);
            }
            catch {}
            try
            {
                UnregisterFunc1(KeyModifiers.Control, (int)key);
            }
            catch {}
        }
    }
}
