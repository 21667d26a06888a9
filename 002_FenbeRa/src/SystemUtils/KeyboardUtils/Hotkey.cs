/*
 * Represents a keyboard shortcut as three modifier flags (Shift, Ctrl, Alt) plus one Avalonia Key,
 * and converts it to and from a text form and an XML form. The text form is built by AsString,
 * which puts modifier prefixes in front of KeyStr. KeyStr maps Key values to and from short names
 * through a table of letters, numpad digits and F1–F24. The AsString setter splits text on '+',
 * sets the flags, and passes the remaining part to the KeyStr setter, which resolves it back to a
 * Key. Save and Load write and read the same data as child elements, storing the key as an integer
 * and writing modifiers only when they are set.
 */
using System;
using System.Linq.Expressions;
using System.Xml;
using Avalonia.Input;
using FenbeRa.Xml;

namespace FenbeRa.SystemUtils.KeyboardUtils
{
    /// <summary>
    /// Mutable value-like holder; equality is by content through IsSameAs rather than by reference,
    /// and Clone/Copy are the way to duplicate it.
    /// </summary>
    public class Hotkey
    {
        /// <summary>
        /// Modifier flags read by AsString, Modifiers and Save; the AsString setter clears all
        /// three before parsing, so text input fully replaces them.
        /// </summary>
        private bool ctrl;
        private bool shift;
        private bool alt;

        /// <summary>
        /// The main key; a new instance holds default(Key) until Key, KeyStr, AsString, Copy or
        /// Load assigns it.
        /// </summary>
        private Key key;

        /// <summary>
        /// Leaves every modifier false and the key at default(Key).
        /// </summary>
        public Hotkey()
        {

        }

        /// <summary>
        /// Text form of the whole hotkey: modifier prefixes followed by the key name, parsed back
        /// by the setter on '+'.
        /// </summary>
        public string AsString
        {
            get
            {
                // Prefixes are appended in a fixed order (Shift, then Ctrl, then Alt), whatever
                // order was used when the text was parsed.
                string str = string.Empty;
                // Each prefix is a fixed string from
                // dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd, appended only
                // when its flag is set.
                if (shift) str += (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094404));
                if (ctrl) str += (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094451));
                if (alt) str += (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094433));

                // If KeyStr reads back as an empty string, the whole result is empty and any
                // modifier prefixes already built are discarded rather than returned alone.
                string keyStr = KeyStr;
                if (keyStr == string.Empty) return string.Empty;
                str += keyStr;
                return str;
            }

            set
            {
                // Assigning an empty string goes through the KeyStr setter, whose length switch
                // matches nothing, so key is reset to Key.None before parsing starts.
                KeyStr = string.Empty;
                ctrl = false;
                shift = false;
                alt = false;
                // Tracks whether a non-modifier part has already been accepted, so a second key
                // name in the same text can be treated as invalid.
                bool keyFound = false;

                // Input is lower-cased and every occurrence of one fixed helper string is removed
                // before splitting on '+'. Lower-casing lets modifier names match in any letter
                // case, because they are compared against helper strings below. An empty input
                // yields a single empty part.
                string[] parts = value.ToLower().Replace(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032111032), string.Empty).Split('+');
                // Parts are processed left to right; modifiers may come before or after the key
                // name, and a repeated modifier simply sets its flag again.
                foreach (string part in parts)
                {
                    // Comparison is exact against the lower-cased part, so a modifier name only
                    // matches if its helper string is in the same form the input takes after
                    // ToLower.
                    if (part == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094366)))
                    {
                        ctrl = true;
                    }
                    else if (part == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094345)))
                    {
                        shift = true;
                    }
                    else if (part == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094341)))
                    {
                        alt = true;
                    }
                    else
                    {
                        // Any part that is not one of the three modifier names is treated as the
                        // key name and upper-cased, because the KeyStr setter matches only
                        // upper-case letters and the F-key strings. For example "a" becomes "A"
                        // and resolves to Key.A.
                        KeyStr = part.ToUpper();

                        // A second key part, or one whose KeyStr reads back empty, clears the
                        // modifiers and the key and stops parsing. The result is an empty hotkey
                        // rather than a partial one. An unrecognised part sets Key.None, whose
                        // KeyStr comes from key.ToString(), so it is not read as empty here.
                        if (keyFound || KeyStr == string.Empty)
                        {
                            ctrl = false;
                            shift = false;
                            alt = false;
                            KeyStr = string.Empty;
                            break;
                        }
                        else
                        {
                            // Later non-modifier parts hit the branch above, so "a+b" ends with no
                            // key and no modifiers.
                            keyFound = true;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Converts the three flags to Avalonia's KeyModifiers bit set, so they can be compared
        /// with the modifiers of an input event. With no flags set the result is KeyModifiers.None.
        /// </summary>
        public KeyModifiers Modifiers
        {
            get
            {
                KeyModifiers modifiers = KeyModifiers.None;
                if (shift) modifiers |= KeyModifiers.Shift;
                if (ctrl) modifiers |= KeyModifiers.Control;
                if (alt) modifiers |= KeyModifiers.Alt;
                return modifiers;
            }
        }

        /// <summary>
        /// Plain accessor for the shift field; changing it does not touch the key.
        /// </summary>
        public bool Shift
        {
            set
            {
                shift = value;
            }
            get
            {
                return shift;
            }
        }
        public bool Ctrl
        {
            set
            {
                ctrl = value;
            }
            get
            {
                return ctrl;
            }
        }
        public bool Alt
        {
            set
            {
                alt = value;
            }
            get
            {
                return alt;
            }
        }
        /// <summary>
        /// Raw Avalonia key; setting it directly accepts any Key value, including ones KeyStr only
        /// renders through ToString and cannot parse back.
        /// </summary>
        public Key Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        /// <summary>
        /// Short name of the key. The getter and setter use the same helper argument for each F
        /// key, so those names round-trip, and the setter matches only 1- to 3-character names.
        /// </summary>
        public string KeyStr
        {
            get
            {
                // Letters, NumPad0–NumPad9 and F1–F24 get names from the helper; every other key
                // falls through to key.ToString() below.
                switch (key)
                {
                    case Key.A:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032124227));
                    case Key.B:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032124283));
                    case Key.C:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094399));
                    case Key.D:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094391));
                    case Key.E:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094383));
                    case Key.F:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094375));
                    case Key.G:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032105466));
                    case Key.H:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094303));
                    case Key.I:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094295));
                    case Key.J:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094287));
                    case Key.K:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094279));
                    case Key.L:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094335));
                    case Key.M:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094327));
                    case Key.N:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032114826));
                    case Key.O:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094319));
                    case Key.P:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094311));
                    case Key.Q:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094239));
                    case Key.R:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032105410));
                    case Key.S:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094231));
                    case Key.T:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094223));
                    case Key.U:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094215));
                    case Key.V:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094271));
                    case Key.W:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032105418));
                    case Key.X:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032120938));
                    case Key.Y:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032095977));
                    case Key.Z:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094263));
                    // Numpad keys get helper names here, while the setter maps the single
                    // characters '0'–'9' to these same NumPad keys, never to the top-row digit
                    // keys.
                    case Key.NumPad0:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094255));
                    case Key.NumPad1:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094170));
                    case Key.NumPad2:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094165));
                    case Key.NumPad3:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094160));
                    case Key.NumPad4:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094203));
                    case Key.NumPad5:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094198));
                    case Key.NumPad6:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094177));
                    case Key.NumPad7:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094108));
                    case Key.NumPad8:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094103));
                    case Key.NumPad9:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094082));

                    // Each F key's helper argument reappears in the setter's comparison for that
                    // key, so whatever string is returned here is exactly what the setter accepts
                    // back.
                    case Key.F1:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094141));
                    case Key.F2:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094134));
                    case Key.F3:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094127));
                    case Key.F4:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094120));
                    case Key.F5:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094033));
                    case Key.F6:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094026));
                    case Key.F7:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094019));
                    case Key.F8:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094076));
                    case Key.F9:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094069));
                    case Key.F10:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094062));
                    case Key.F11:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094056));
                    case Key.F12:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093970));
                    case Key.F13:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093964));
                    case Key.F14:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093958));
                    case Key.F15:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094016));
                    case Key.F16:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093994));
                    case Key.F17:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093988));
                    case Key.F18:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093918));
                    case Key.F19:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093912));
                    case Key.F20:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093890));
                    case Key.F21:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093948));
                    case Key.F22:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093942));
                    case Key.F23:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093936));
                    case Key.F24:
                        return (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093850));
                }
                // Fallback for keys outside the table, such as Key.Space. It yields the enum name
                // "Space", which has five characters, so the setter maps it to Key.None instead of
                // back to Key.Space.
                return key.ToString();
            }

            set
            {
                // A null value skips every branch and reaches the final assignment, so null clears
                // the key rather than throwing.
                if (value != null)
                {
                    switch (value.Length)
                    {
                        // Dispatch on length first, so each inner switch only has to tell apart
                        // names of that length.
                        case 1:
                        {
                            // Only upper-case 'A'–'Z' and '0'–'9' are recognised; a lower-case "a"
                            // matches no case and falls through to Key.None. This is why the
                            // AsString setter upper-cases parts.
                            switch (value[0])
                            {
                                case 'A':
                                    key = Key.A;
                                    return;
                                case 'B':
                                    key = Key.B;
                                    return;
                                case 'C':
                                    key = Key.C;
                                    return;
                                case 'D':
                                    key = Key.D;
                                    return;
                                case 'E':
                                    key = Key.E;
                                    return;
                                case 'F':
                                    key = Key.F;
                                    return;
                                case 'G':
                                    key = Key.G;
                                    return;
                                case 'H':
                                    key = Key.H;
                                    return;
                                case 'I':
                                    key = Key.I;
                                    return;
                                case 'J':
                                    key = Key.J;
                                    return;
                                case 'K':
                                    key = Key.K;
                                    return;
                                case 'L':
                                    key = Key.L;
                                    return;
                                case 'M':
                                    key = Key.M;
                                    return;
                                case 'N':
                                    key = Key.N;
                                    return;
                                case 'O':
                                    key = Key.O;
                                    return;
                                case 'P':
                                    key = Key.P;
                                    return;
                                case 'Q':
                                    key = Key.Q;
                                    return;
                                case 'R':
                                    key = Key.R;
                                    return;
                                case 'S':
                                    key = Key.S;
                                    return;
                                case 'T':
                                    key = Key.T;
                                    return;
                                case 'U':
                                    key = Key.U;
                                    return;
                                case 'V':
                                    key = Key.V;
                                    return;
                                case 'W':
                                    key = Key.W;
                                    return;
                                case 'X':
                                    key = Key.X;
                                    return;
                                case 'Y':
                                    key = Key.Y;
                                    return;
                                case 'Z':
                                    key = Key.Z;
                                    return;
                                // Digits map to the numpad keys, matching the getter's table,
                                // which names NumPad0–NumPad9 rather than the top-row digit keys.
                                case '0':
                                    key = Key.NumPad0;
                                    return;
                                case '1':
                                    key = Key.NumPad1;
                                    return;
                                case '2':
                                    key = Key.NumPad2;
                                    return;
                                case '3':
                                    key = Key.NumPad3;
                                    return;
                                case '4':
                                    key = Key.NumPad4;
                                    return;
                                case '5':
                                    key = Key.NumPad5;
                                    return;
                                case '6':
                                    key = Key.NumPad6;
                                    return;
                                case '7':
                                    key = Key.NumPad7;
                                    return;
                                case '8':
                                    key = Key.NumPad8;
                                    return;
                                case '9':
                                    key = Key.NumPad9;
                                    return;
                            }
                            // An unmatched single character leaves the switch and ends at the
                            // Key.None assignment.
                            break;
                        }

                        // Two-character names can only be F1–F9 here. The second character picks
                        // the candidate, and a full string comparison confirms it.
                        case 2:
                        {
                            // Switching on the last character first avoids comparing against all
                            // nine helper strings; a value with the right last digit but a
                            // different first character still fails the comparison below.
                            switch (value[1])
                            {
                                case '1':
                                {
                                    // Compares with the same helper string the getter returns for
                                    // Key.F1; on a mismatch, break leads to Key.None.
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094141)))
                                    {
                                        key = Key.F1;
                                        return;
                                    }
                                    break;
                                }
                                case '2':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094134)))
                                    {
                                        key = Key.F2;
                                        return;
                                    }
                                    break;
                                }
                                case '3':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094127)))
                                    {
                                        key = Key.F3;
                                        return;
                                    }
                                    break;
                                }
                                case '4':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094120)))
                                    {
                                        key = Key.F4;
                                        return;
                                    }
                                    break;
                                }
                                case '5':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094033)))
                                    {
                                        key = Key.F5;
                                        return;
                                    }
                                    break;
                                }
                                case '6':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094026)))
                                    {
                                        key = Key.F6;
                                        return;
                                    }
                                    break;
                                }
                                case '7':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094019)))
                                    {
                                        key = Key.F7;
                                        return;
                                    }
                                    break;
                                }
                                case '8':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094076)))
                                    {
                                        key = Key.F8;
                                        return;
                                    }
                                    break;
                                }
                                case '9':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094069)))
                                    {
                                        key = Key.F9;
                                        return;
                                    }
                                    break;
                                }
                            }
                            break;
                        }

                        // Three-character names cover F10–F24, again filtered by the last
                        // character.
                        case 3:
                        {
                            // The last digit is shared by two F keys in the tens and twenties (for
                            // example F10 and F20), so cases 0–4 test two helper strings in turn.
                            // Cases 5–9 test one, because the table stops at F24.
                            switch (value[2])
                            {
                                // Tries F10's helper string, then F20's; a value matching neither
                                // falls to Key.None.
                                case '0':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094062)))
                                    {
                                        key = Key.F10;
                                        return;
                                    }
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093890)))
                                    {
                                        key = Key.F20;
                                        return;
                                    }
                                    break;
                                }
                                case '1':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094056)))
                                    {
                                        key = Key.F11;
                                        return;
                                    }
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093948)))
                                    {
                                        key = Key.F21;
                                        return;
                                    }
                                    break;
                                }
                                case '2':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093970)))
                                    {
                                        key = Key.F12;
                                        return;
                                    }
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093942)))
                                    {
                                        key = Key.F22;
                                        return;
                                    }
                                    break;
                                }
                                case '3':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093964)))
                                    {
                                        key = Key.F13;
                                        return;
                                    }
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093936)))
                                    {
                                        key = Key.F23;
                                        return;
                                    }
                                    break;
                                }
                                case '4':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093958)))
                                    {
                                        key = Key.F14;
                                        return;
                                    }
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093850)))
                                    {
                                        key = Key.F24;
                                        return;
                                    }
                                    break;
                                }
                                case '5':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032094016)))
                                    {
                                        key = Key.F15;
                                        return;
                                    }
                                    break;
                                }
                                case '6':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093994)))
                                    {
                                        key = Key.F16;
                                        return;
                                    }
                                    break;
                                }
                                case '7':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093988)))
                                    {
                                        key = Key.F17;
                                        return;
                                    }
                                    break;
                                }
                                case '8':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093918)))
                                    {
                                        key = Key.F18;
                                        return;
                                    }
                                    break;
                                }
                                case '9':
                                {
                                    if (value == (dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093912)))
                                    {
                                        key = Key.F19;
                                        return;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }

                // Reached for null, for unsupported lengths, and for any unmatched name; every
                // success path returns before this, so a failed parse never keeps the previous
                // key.
                key = Key.None;
            }
        }

        /// <summary>
        /// Compares key and all three modifiers; the argument's private fields are readable because
        /// it is the same class. A null argument throws NullReferenceException on the first access.
        /// </summary>
        public bool IsSameAs(Hotkey k)
        {
            return k.Key == key && k.ctrl == ctrl && k.shift == shift && k.alt == alt;
        }

        /// <summary>
        /// Overwrites all four parts of this hotkey from the argument; the modifiers go through the
        /// public properties and the key through the field, with the same effect.
        /// </summary>
        public void Copy(Hotkey hotkey)
        {
            Ctrl = hotkey.Ctrl;
            Shift = hotkey.Shift;
            Alt = hotkey.Alt;
            key = hotkey.key;
        }

        /// <summary>
        /// Creates a fresh instance and fills it with Copy, so later changes to either hotkey do
        /// not affect the other.
        /// </summary>
        public Hotkey Clone()
        {
            Hotkey newKey = new Hotkey();
            newKey.Copy(this);
            return newKey;
        }

        /// <summary>
        /// Writes the hotkey as child elements of parent, with element names taken from helper
        /// strings.
        /// </summary>
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            // The key is stored as its integer enum value, not its name, so the stored number is
            // tied to Avalonia's Key numbering.
            saveFile.AppendElement(parent, dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093844), ((int)key).ToString());
            // Modifiers are written only when true; a false flag produces no element. Reading back
            // into a fresh instance therefore relies on the false default.
            if (shift) saveFile.AppendElement(parent, dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093838), shift.ToString());
            if (ctrl) saveFile.AppendElement(parent, dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093882), ctrl.ToString());
            if (alt) saveFile.AppendElement(parent, dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093877), alt.ToString());
        }

        /// <summary>
        /// Reads elements written by Save from parent's children, changing only the fields whose
        /// elements are found.
        /// </summary>
        public void Load(XmlLoadFile loadFile, XmlNode parent)
        {
            int intKey;
            // Every child node is tested against all four names, so element order does not matter;
            // if a name appears twice, the later node wins.
            foreach (XmlNode node in parent.ChildNodes)
            {
                // The key is assigned only when the helper reports success, and the integer is
                // cast to Key as stored.
                if (node.TryToLoadEnumAsInt(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093844), typeof(Key), out intKey)) key = (Key)intKey;
                // A missing modifier element leaves the current flag unchanged, so loading into an
                // instance whose shift is already true keeps it true when the XML has no shift
                // element.
                node.TryToLoadBool(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093838), ref shift);
                node.TryToLoadBool(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093882), ref ctrl);
                node.TryToLoadBool(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093877), ref alt);
            }
        }
    }
}
