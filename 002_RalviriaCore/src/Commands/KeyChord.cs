/*
 * Holds a key combination as modifier flags, a key code and a name; the factories build Control or
 * Control+Shift chords from a letter's uppercase character, and Display joins the set modifiers in
 * a fixed Ctrl, Shift, Alt order before the name.
 */
using System.Collections.Generic;

namespace Ralviria.Core.Commands
{
    public sealed record KeyChord(KeyModifiers Modifiers, int VirtualKey, string KeyName)
    {
        /// <summary>
        /// For example, 'k' becomes code 75 and name "K", so Display shows "Ctrl+K".
        /// </summary>
        public static KeyChord Ctrl(char key) =>
            new(KeyModifiers.Control, char.ToUpperInvariant(key), char.ToUpperInvariant(key).ToString());

        public static KeyChord CtrlShift(char key) =>
            new(KeyModifiers.Control | KeyModifiers.Shift, char.ToUpperInvariant(key),
                char.ToUpperInvariant(key).ToString());

        public string Display
        {
            get
            {
                var parts = new List<string>();
                if (Modifiers.HasFlag(KeyModifiers.Control)) parts.Add("Ctrl");
                if (Modifiers.HasFlag(KeyModifiers.Shift)) parts.Add("Shift");
                if (Modifiers.HasFlag(KeyModifiers.Alt)) parts.Add("Alt");
                parts.Add(KeyName);
                return string.Join("+", parts);
            }
        }

        public override string ToString() => Display;
    }
}
