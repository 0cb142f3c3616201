/*
 * Edits a dotted four-part address as four separate digit boxes and keeps them in sync with one
 * string dependency property. Each part setter rebuilds the dotted string and writes it to
 * IpAddress. The property's change callback splits an incoming string back into the parts, so the
 * two directions re-enter each other until the joined text stops changing; this ends because WPF
 * runs the callback only when the value actually changes. Key handlers move focus across the boxes
 * as if they were one text field, and a text-input filter keeps out non-digits.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace meltaNix
{
    /// <summary>
    /// Interaction logic for IPAddressControl.xaml
    /// </summary>

    public partial class IPAddressControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string ipAddressPart1;

        public string IpAddressPart1
        {
            get { return ipAddressPart1; }
            // Stores the part, then rebuilds the whole address from all four fields; a null part
            // joins as empty text, so with only part 1 set to "192" IpAddress becomes "192...".
            // Listeners are notified last, after IpAddress already holds the rebuilt string.
            set { ipAddressPart1 = value; IpAddress = this.IpAddressPart1 + "." + this.IpAddressPart2 + "." + this.IpAddressPart3 + "." + this.IpAddressPart4; OnPropertyChanged("IpAddressPart1"); }
        }

        private string ipAddressPart2;

        public string IpAddressPart2
        {
            get { return ipAddressPart2; }
            // Same order as part 1: store, rebuild IpAddress from all four parts, then notify.
            set { ipAddressPart2 = value; IpAddress = this.IpAddressPart1 + "." + this.IpAddressPart2 + "." + this.IpAddressPart3 + "." + this.IpAddressPart4; OnPropertyChanged("IpAddressPart2"); }
        }

        private string ipAddressPart3;

        public string IpAddressPart3
        {
            get { return ipAddressPart3; }
            // Same order as part 1: store, rebuild IpAddress from all four parts, then notify.
            set { ipAddressPart3 = value; IpAddress = this.IpAddressPart1 + "." + this.IpAddressPart2 + "." + this.IpAddressPart3 + "." + this.IpAddressPart4; OnPropertyChanged("IpAddressPart3"); }
        }

        private string ipAddressPart4;

        public string IpAddressPart4
        {
            get { return ipAddressPart4; }
            // Same order as part 1: store, rebuild IpAddress from all four parts, then notify.
            set { ipAddressPart4 = value; IpAddress = this.IpAddressPart1 + "." + this.IpAddressPart2 + "." + this.IpAddressPart3 + "." + this.IpAddressPart4; OnPropertyChanged("IpAddressPart4"); }
        }

        /// <summary>
        /// CLR wrapper over IpAddressProperty; a change set from code or a binding runs
        /// OnIPAddressChanged, which pushes the text back into the four parts.
        /// </summary>
        public string IpAddress
        {
            get { return (string)GetValue(IpAddressProperty); }
            set
            {
                SetValue(IpAddressProperty, value);
            }
        }

        public IPAddressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects one character by its position in the four box texts laid end to end, with no
        /// dots counted. Each PartNMax is the last flat index that falls in that box. With texts
        /// "192", "168", "1", "10" the limits are 2, 5, 6 and 8, so index 4 selects offset 4 - 2 -
        /// 1 = 1 in Part2, the "6".
        /// </summary>
        public void Select(int index)
        {
            // An empty Part1 makes this -1, so index 0 maps straight to the first character of
            // Part2.
            int Part1Max = (this.Part1.Text.Length - 1);
            int Part2Max = Part1Max + this.Part2.Text.Length;
            int Part3Max = Part2Max + this.Part3.Text.Length;
            int Part4Max = Part3Max + this.Part4.Text.Length;

            if (index >= 0 && index <= Part1Max)
            {
                this.Part1.Select(index, 1);
            }
            else if (index > Part1Max && index <= Part2Max)
            {
                this.Part2.Select((index - Part1Max - 1), 1);
            }
            else if (index > Part2Max && index <= Part3Max)
            {
                this.Part3.Select((index - Part2Max - 1), 1);
            }
            else if (index > Part3Max && index <= Part4Max)
            {
                this.Part4.Select((index - Part3Max - 1), 1);
            }
            else
            {
                // A negative index, or one past Part4Max such as 9 with the texts above, selects
                // the first character of Part1.
                this.Part1.Select(0, 1);
            }
        }

        /// <summary>
        /// A period from the main keyboard or the keypad jumps to the next box and is marked
        /// handled, so the dot is never typed. Right at the end of the text jumps to the start of
        /// the next box. Delete at the end also moves focus but stays unhandled, so the key press
        /// continues its normal routing.
        /// </summary>
        private void Part1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                this.Part2.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Right && this.Part1.CaretIndex == this.Part1.Text.Length)
            {
                this.Part2.Focus();
                this.Part2.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && this.Part1.CaretIndex == this.Part1.Text.Length)
            {
                this.Part2.Focus();
                this.Part2.Select(0, 0);
            }
        }

        /// <summary>
        /// Middle boxes add the backward moves: Left or Backspace at position 0 go to the end of
        /// the previous box, but only with no selection, so a selected range is still handled
        /// inside this box by the TextBox itself. Backspace, like Delete, is left unhandled.
        /// </summary>
        private void Part2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                this.Part3.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Left && this.Part2.CaretIndex == 0 && this.Part2.SelectionLength == 0)
            {
                this.Part1.Focus();
                this.Part1.Select(this.Part1.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && this.Part2.CaretIndex == 0 && this.Part2.SelectionLength == 0)
            {
                this.Part1.Focus();
                this.Part1.Select(this.Part1.Text.Length, 0);
            }
            else if (e.Key == Key.Right && this.Part2.CaretIndex == this.Part2.Text.Length)
            {
                this.Part3.Focus();
                this.Part3.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && this.Part2.CaretIndex == this.Part2.Text.Length)
            {
                this.Part3.Focus();
                this.Part3.Select(0, 0);
            }
        }

        /// <summary>
        /// Same rules as Part2, moving between Part2 and Part4.
        /// </summary>
        private void Part3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                this.Part4.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Left && this.Part3.CaretIndex == 0 && this.Part3.SelectionLength == 0)
            {
                this.Part2.Focus();
                this.Part2.Select(this.Part2.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && this.Part3.CaretIndex == 0 && this.Part3.SelectionLength == 0)
            {
                this.Part2.Focus();
                this.Part2.Select(this.Part2.Text.Length, 0);
            }
            else if (e.Key == Key.Right && this.Part3.CaretIndex == this.Part3.Text.Length)
            {
                this.Part4.Focus();
                this.Part4.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && this.Part3.CaretIndex == this.Part3.Text.Length)
            {
                this.Part4.Focus();
                this.Part4.Select(0, 0);
            }
        }

        /// <summary>
        /// Part4 has no next box, so only the backward moves exist and a period key is not
        /// intercepted here.
        /// </summary>
        private void Part4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left && this.Part4.CaretIndex == 0 && this.Part4.SelectionLength == 0)
            {
                this.Part3.Focus();
                this.Part3.Select(this.Part3.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && this.Part4.CaretIndex == 0 && this.Part4.SelectionLength == 0)
            {
                this.Part3.Focus();
                this.Part3.Select(this.Part3.Text.Length, 0);
            }
        }

        /// <summary>
        /// IsMatch succeeds when the incoming text holds any non-digit, so a composition such as
        /// "1a" is rejected whole, not just its letter. Marking the event handled stops the text
        /// from reaching the box.
        /// </summary>
        private void IPTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex nonDigits = new Regex("[^0-9]+");
            if (nonDigits.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the first box as soon as the control appears.
            this.Part1.Focus();
        }

        /// <summary>
        /// On changed callback for the dependency property IPAddress.
        /// </summary>
        /// <param name="d">Dependency object</param>
        /// <param name="e">The dependency property changed event argument</param>
        public static void OnIPAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with IPAddressControl as its owner
            // type.
            IPAddressControl control = (IPAddressControl)d;
            string value = e.NewValue as string;

            // Null or empty input returns early and leaves the four parts holding their previous
            // text.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Each part is cut to at most three characters and missing parts become empty:
            // "10.1234" gives "10", "123", "" and "". Parts after the fourth are not copied into
            // any box.
            string[] addressParts = value.Split('.');

            // Each assignment goes through a part setter, which rewrites IpAddress and can
            // re-enter this callback with the rebuilt string.
            control.IpAddressPart1 = addressParts.Length > 0 ? addressParts[0].Substring(0, System.Math.Min(addressParts[0].Length, 3)) : string.Empty;
            control.IpAddressPart2 = addressParts.Length > 1 ? addressParts[1].Substring(0, System.Math.Min(addressParts[1].Length, 3)) : string.Empty;
            control.IpAddressPart3 = addressParts.Length > 2 ? addressParts[2].Substring(0, System.Math.Min(addressParts[2].Length, 3)) : string.Empty;
            control.IpAddressPart4 = addressParts.Length > 3 ? addressParts[3].Substring(0, System.Math.Min(addressParts[3].Length, 3)) : string.Empty;
        }

        /// <summary>
        /// Identified the IPAddress dependency property
        /// </summary>
        public static readonly DependencyProperty IpAddressProperty =
            DependencyProperty.Register(
            "IpAddress",
            typeof(string),
            typeof(IPAddressControl),
            new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnIPAddressChanged)));
    }
}
