/*
 * Edits a dotted address as four text parts and keeps them in step with the IpAddress dependency
 * property in both directions. Each part setter rebuilds IpAddress by joining the four parts with
 * dots. A new IpAddress is split back into parts by OnIPAddressChanged, each part cut to three
 * characters. The PreviewKeyDown handlers move focus between neighbouring parts on a dot, and on
 * Left, Right, Back or Delete at a part's edge. The text-input handler drops non-digit input.
 */
namespace PelreRex.Controls.IPAddressControl
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using static System.String;

    public partial class IPAddressControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The four backing fields start null, and a null part joins as an empty string, so an
        /// entirely unset address builds as "...".
        /// </summary>
        private string ipAddressPart1;

        private string ipAddressPart2;

        private string ipAddressPart3;

        private string ipAddressPart4;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public string IpAddressPart1
        {
            get
            {
                return ipAddressPart1;
            }

            set
            {
                ipAddressPart1 = value;
                // Rebuilds the full address from all four parts; for example, 192, 168, 0 and 1
                // give 192.168.0.1. This re-enters OnIPAddressChanged whenever the joined string
                // differs from the current IpAddress.
                IpAddress = IpAddressPart1 + "." + IpAddressPart2 + "." + IpAddressPart3 + "." + IpAddressPart4;
                OnPropertyChanged("IpAddressPart1");
            }
        }


        public string IpAddressPart2
        {
            get
            {
                return ipAddressPart2;
            }

            set
            {
                ipAddressPart2 = value;
                IpAddress = IpAddressPart1 + "." + IpAddressPart2 + "." + IpAddressPart3 + "." + IpAddressPart4;
                OnPropertyChanged("IpAddressPart2");
            }
        }


        public string IpAddressPart3
        {
            get
            {
                return ipAddressPart3;
            }

            set
            {
                ipAddressPart3 = value;
                IpAddress = IpAddressPart1 + "." + IpAddressPart2 + "." + IpAddressPart3 + "." + IpAddressPart4;
                OnPropertyChanged("IpAddressPart3");
            }
        }


        public string IpAddressPart4
        {
            get
            {
                return ipAddressPart4;
            }

            set
            {
                ipAddressPart4 = value;
                IpAddress = IpAddressPart1 + "." + IpAddressPart2 + "." + IpAddressPart3 + "." + IpAddressPart4;
                OnPropertyChanged("IpAddressPart4");
            }
        }

        /// <summary>
        /// Defaults to an empty string, which OnIPAddressChanged ignores, so the parts stay unset
        /// until a non-empty address arrives.
        /// </summary>
        public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register("IpAddress", typeof(string), typeof(IPAddressControl), new PropertyMetadata(Empty, OnIPAddressChanged));

        public string IpAddress
        {
            get { return (string)GetValue(IpAddressProperty); }
            set { SetValue(IpAddressProperty, value); }
        }

        public IPAddressControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Selects the character at the given index across the four parts
        /// </summary>
        /// <param name="index">
        /// The character index to select
        /// </param>
        public void Select(int index)
        {
            // Each lengthPartN is the last character index belonging to that part, counted across
            // the parts with no dots in between; for 192, 168, 0, 1 they are 2, 5, 6 and 7.
            var lengthPart1 = Part1.Text.Length - 1;
            var lengthPart2 = lengthPart1 + Part2.Text.Length;
            var lengthPart3 = lengthPart2 + Part3.Text.Length;
            var lengthPart4 = lengthPart3 + Part4.Text.Length;

            if (index >= 0 && index <= lengthPart1)
            {
                Part1.Select(index, 1);
            }
            else if (index > lengthPart1 && index <= lengthPart2)
            {
                // With those lengths, index 3 gives 3 - 2 - 1 = 0, the first character of Part2.
                // An empty Part1 makes lengthPart1 equal -1, so index 0 lands here.
                Part2.Select(index - lengthPart1 - 1, 1);
            }
            else if (index > lengthPart2 && index <= lengthPart3)
            {
                Part3.Select(index - lengthPart2 - 1, 1);
            }
            else if (index > lengthPart3 && index <= lengthPart4)
            {
                Part4.Select(index - lengthPart3 - 1, 1);
            }
            else
            {
                // Negative indexes and indexes past the last character fall back to the first
                // character of Part1.
                Part1.Select(0, 1);
            }
        }

        private void Part1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A dot from the main keyboard or the numeric keypad jumps to the next part and is
            // handled, so no dot is typed into Part1.
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                Part2.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Right && Part1.CaretIndex == Part1.Text.Length)
            {
                // Right at the end of the text continues at the start of Part2; handling it keeps
                // the key from also acting in Part1.
                Part2.Focus();
                Part2.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && Part1.CaretIndex == Part1.Text.Length)
            {
                // Delete at the end moves the caret to the start of Part2 but, unlike Right,
                // leaves the key unhandled.
                Part2.Focus();
                Part2.Select(0, 0);
            }
        }

        private void Part2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                Part3.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Left && Part2.CaretIndex == 0 && Part2.SelectionLength == 0)
            {
                // Left at the start with no selection goes to the end of Part1; with a selection,
                // the key stays in Part2 and collapses the selection there.
                Part1.Focus();
                Part1.Select(Part1.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && Part2.CaretIndex == 0 && Part2.SelectionLength == 0)
            {
                // Back at the start also goes to the end of Part1, but the key is left unhandled.
                Part1.Focus();
                Part1.Select(Part1.Text.Length, 0);
            }
            else if (e.Key == Key.Right && Part2.CaretIndex == Part2.Text.Length)
            {
                Part3.Focus();
                Part3.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && Part2.CaretIndex == Part2.Text.Length)
            {
                Part3.Focus();
                Part3.Select(0, 0);
            }
        }

        private void Part3_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // Part3 follows the same rules as Part2, one part further along.
                Part4.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Left && Part3.CaretIndex == 0 && Part3.SelectionLength == 0)
            {
                Part2.Focus();
                Part2.Select(Part2.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && Part3.CaretIndex == 0 && Part3.SelectionLength == 0)
            {
                Part2.Focus();
                Part2.Select(Part2.Text.Length, 0);
            }
            else if (e.Key == Key.Right && Part3.CaretIndex == Part3.Text.Length)
            {
                Part4.Focus();
                Part4.Select(0, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete && Part3.CaretIndex == Part3.Text.Length)
            {
                Part4.Focus();
                Part4.Select(0, 0);
            }
        }

        private void Part4_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Part4 is the last part, so it has no dot, Right or Delete branch; only Left and Back
            // lead back to Part3.
            if (e.Key == Key.Left && Part4.CaretIndex == 0 && Part4.SelectionLength == 0)
            {
                Part3.Focus();
                Part3.Select(Part3.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Back && Part4.CaretIndex == 0 && Part4.SelectionLength == 0)
            {
                Part3.Focus();
                Part3.Select(Part3.Text.Length, 0);
            }
        }

        private void IPTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // [^0-9]+ matches any run of non-digit characters, so input such as a letter or a dot
            // is cancelled while 7 passes.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^0-9]+");
            if (reg.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Part1.Focus();
        }

        public static void OnIPAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IPAddressControl)d;

            var ipAddress = e.NewValue as string;
            // A null or empty address, including the default, returns early and leaves the current
            // parts unchanged.
            if (string.IsNullOrEmpty(ipAddress))
            {
                return;
            }

            // Parts beyond the fourth are ignored and missing parts become empty. For example,
            // "1234.5" gives 123, 5, empty and empty, and the rebuilt IpAddress becomes "123.5..".
            var parts = ipAddress.Split(new char[] { '.' });
            // Each setter here changes IpAddress and re-enters this callback with the partly
            // rebuilt string. The re-entry stops because a dependency property calls back only
            // when its value actually changes.
            control.IpAddressPart1 = parts.Length != 0 ? parts[0].Substring(0, System.Math.Min(parts[0].Length, 3)) : string.Empty;
            control.IpAddressPart2 = parts.Length > 1 ? parts[1].Substring(0, System.Math.Min(parts[1].Length, 3)) : string.Empty;
            control.IpAddressPart3 = parts.Length > 2 ? parts[2].Substring(0, System.Math.Min(parts[2].Length, 3)) : string.Empty;
            control.IpAddressPart4 = parts.Length > 3 ? parts[3].Substring(0, System.Math.Min(parts[3].Length, 3)) : string.Empty;
        }
    }
}
