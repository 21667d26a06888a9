/*
 * Shows a byte as a row of eight toggle switches and lets the user flip each bit by pressing its
 * switch. The byte lives in a private field; assigning Value stores it and calls UpdateGUI, which
 * restyles the named elements from the XAML through style classes. Switch 1 maps to the lowest bit
 * (1) and switch 8 to the highest (128). Each press handler flips one bit through Value and then
 * raises the bubbling Changed event.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using DynamicData;

namespace LSS.GUI.Mapping;

public partial class IpAddressSwitchUC : UserControl
    {
        /// <summary>
        /// Holds the byte behind Value. It starts at 0, so every switch is drawn in its off
        /// position until a value is assigned.
        /// </summary>
        private byte value = 0;

        /// <summary>
        /// Bubbles up the tree, so a parent can listen once for presses on any switch. It carries
        /// no data; a handler reads Value from the sender.
        /// </summary>
        public static readonly RoutedEvent<RoutedEventArgs> ChangedEvent =
            RoutedEvent.Register<IpAddressSwitchUC, RoutedEventArgs>(nameof(Changed), 
                RoutingStrategies.Bubble);

        public event EventHandler<RoutedEventArgs> Changed 
            { add => AddHandler(ChangedEvent, value); 
              remove => RemoveHandler(ChangedEvent, value); }

        public IpAddressSwitchUC()
        {
            // Must run before UpdateGUI, which uses the spin elements that the XAML creates.
            InitializeComponent();

            UpdateGUI();
        }

        public static readonly AvaloniaProperty<byte> ValueProperty =
            AvaloniaProperty.Register<IpAddressSwitchUC, byte>(
                nameof(Value));

        private static void OnValueChanged(Control element, AvaloniaPropertyChangedEventArgs e)
            => (e.Sender as IpAddressSwitchUC)!.Value = (byte)e.NewValue!;

        /// <summary>
        /// The getter and setter use only the private field. Each set redraws the switches, even
        /// when the new byte equals the old one.
        /// </summary>
        public byte Value
        {
            get => value;
            set
            {
                this.value = value;

                UpdateGUI();
            }
        }   

        public void UpdateGUI()
        {
            // Exactly one of each switch's On/Off pair gets "set" and the other gets "unset". For
            // example, a value of 5 (binary 00000101) sets spin1On and spin3On and the Off parts
            // of the other six switches.
            string set = "set";
            string unset = "unset";

            bool one = ((value & 1) != 0);
            bool two = ((value & 2) != 0);
            bool three = ((value & 4) != 0);
            bool four = ((value & 8) != 0);
            bool five = ((value & 16) != 0);
            bool six = ((value & 32) != 0);
            bool seven = ((value & 64) != 0);
            bool eight = ((value & 128) != 0);

            // Clearing before adding matters: without it, classes from earlier redraws would pile
            // up, and one element could hold both "set" and "unset".
            spin1On.Classes.Clear();
            spin2On.Classes.Clear();
            spin3On.Classes.Clear();
            spin4On.Classes.Clear();
            spin5On.Classes.Clear();
            spin6On.Classes.Clear();
            spin7On.Classes.Clear();
            spin8On.Classes.Clear();

            spin1Off.Classes.Clear();
            spin2Off.Classes.Clear();
            spin3Off.Classes.Clear();
            spin4Off.Classes.Clear();
            spin5Off.Classes.Clear();
            spin6Off.Classes.Clear();
            spin7Off.Classes.Clear();
            spin8Off.Classes.Clear();

            spin1On.Classes.Add(one ? set : unset);
            spin2On.Classes.Add(two ? set : unset);
            spin3On.Classes.Add(three ? set : unset);
            spin4On.Classes.Add(four ? set : unset);
            spin5On.Classes.Add(five ? set : unset);
            spin6On.Classes.Add(six ? set : unset);
            spin7On.Classes.Add(seven ? set : unset);
            spin8On.Classes.Add(eight ? set : unset);

            spin1Off.Classes.Add(!one ? set : unset);
            spin2Off.Classes.Add(!two ? set : unset);
            spin3Off.Classes.Add(!three ? set : unset);
            spin4Off.Classes.Add(!four ? set : unset);
            spin5Off.Classes.Add(!five ? set : unset);
            spin6Off.Classes.Add(!six ? set : unset);
            spin7Off.Classes.Add(!seven ? set : unset);
            spin8Off.Classes.Add(!eight ? set : unset);

            // Picks the enabled or disabled look from IsEnabled as it stands when UpdateGUI runs.
            // Every border and label gets the same classes.
            var cl = IsEnabled ? new Classes("spin") : new Classes("spin-disabled");

            spinBorder1.Classes.Clear();
            spinBorder2.Classes.Clear();
            spinBorder3.Classes.Clear();
            spinBorder4.Classes.Clear();
            spinBorder5.Classes.Clear();
            spinBorder6.Classes.Clear();
            spinBorder7.Classes.Clear();
            spinBorder8.Classes.Clear();
            spinLabel1.Classes.Clear();
            spinLabel2.Classes.Clear();
            spinLabel3.Classes.Clear();
            spinLabel4.Classes.Clear();
            spinLabel5.Classes.Clear();
            spinLabel6.Classes.Clear();
            spinLabel7.Classes.Clear();
            spinLabel8.Classes.Clear();

            // Adds the classes in cl to each border and label, which were emptied just above.
            spinBorder1.Classes.Add(cl);
            spinBorder2.Classes.Add(cl);
            spinBorder3.Classes.Add(cl);
            spinBorder4.Classes.Add(cl);
            spinBorder5.Classes.Add(cl);
            spinBorder6.Classes.Add(cl);
            spinBorder7.Classes.Add(cl);
            spinBorder8.Classes.Add(cl);
            spinLabel1.Classes.Add(cl);
            spinLabel2.Classes.Add(cl);
            spinLabel3.Classes.Add(cl);
            spinLabel4.Classes.Add(cl);
            spinLabel5.Classes.Add(cl);
            spinLabel6.Classes.Add(cl);
            spinLabel7.Classes.Add(cl);
            spinLabel8.Classes.Add(cl);
        }

        public void spin1_OnClick(object sender, PointerPressedEventArgs args)
        {
            // Keeps every bit but bit 0 and ORs in the inverse of bit 0. For example, 5 (00000101)
            // becomes 4, and 4 becomes 5.
            byte v = (byte)((Value & 0b11111110) | ((Value & 0b00000001) == 0 ? 1 : 0));

            // The setter redraws first, so Changed handlers already see the new byte.
            Value = v;

            RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }

        public void spin2_OnClick(object sender, PointerPressedEventArgs args)
        {
            // Same toggle pattern for bit 1 (value 2). For example, 5 becomes 7, and 7 becomes 5.
            Value = (byte)((Value & 0b11111101) | ((Value & 0b00000010) != 0 ? 0 : 2));

            RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }
        public void spin3_OnClick(object sender, PointerPressedEventArgs args)
        {
            Value = (byte)((Value & 0b11111011) | ((Value & 0b00000100) != 0 ? 0 : 4));

            RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }

        public void spin4_OnClick(object sender, PointerPressedEventArgs args)
        {
            // Toggles bit 3 (value 8). For example, 5 becomes 13.
            Value = (byte)((Value & 0b11110111) | ((Value & 0b00001000) != 0 ? 0 : 8));
                RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }
        public void spin5_OnClick(object sender, PointerPressedEventArgs args)
        {
            Value = (byte)((Value & 0b11101111) | ((Value & 0b00010000) != 0 ? 0 : 16));
                RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }
        public void spin6_OnClick(object sender, PointerPressedEventArgs args)
        {
            Value = (byte)((Value & 0b11011111) | ((Value & 0b00100000) != 0 ? 0 : 32));
                RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }
        public void spin7_OnClick(object sender, PointerPressedEventArgs args)
        {
            Value = (byte)((Value & 0b10111111) | ((Value & 0b01000000) != 0 ? 0 : 64));
                RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }

        public void spin8_OnClick(object sender, PointerPressedEventArgs args)
        {
            // Toggles the highest bit (value 128); the cast to byte is safe because the result
            // never goes above 255. For example, 5 becomes 133.
            Value = (byte)((Value & 0b01111111) | ((Value & 0b10000000) != 0 ? 0 : 128));
                RaiseEvent(new RoutedEventArgs()
            {
                RoutedEvent = ChangedEvent
            });
        }
    }
