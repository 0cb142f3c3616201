/*
 * A dialog that edits a SetupData object supplied by the caller, leaving it untouched until OK is
 * pressed. The constructor copies role, destination, address and port into a private working copy,
 * and the radio Checked handlers write the user's choices into that copy. Address and port live in
 * two notifying properties on the window, exposed for binding by making the window its own
 * DataContext. On OK, the role and destination from the copy and the address and port from the
 * window are written back to the caller's object; Cancel, a failed OK or closing the window leave
 * it unchanged.
 */
namespace meltaNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Interaction logic for SetupWindow.xaml
    /// </summary>
    public partial class SetupWindow : Window, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Backing fields change only through SetProperty, so PropertyChanged fires only on a real
        /// change.
        /// </summary>
        private UInt32 _port;

        public UInt32 Port
        {
            get { return _port; }
            set { SetProperty(ref _port, value); }
        }

        private string _ipAddress;

        public string IpAddress
        {
            get { return _ipAddress; }
            set { SetProperty(ref _ipAddress, value); }
        }

        /// <summary>
        /// The caller's object, kept by reference and written only in OKButtonClick.
        /// </summary>
        public SetupData SetupData { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// setupData is dereferenced immediately, so a null argument throws here.
        /// </summary>
        public SetupWindow(SetupData setupData)
        {
            InitializeComponent();
            SetupData = setupData;

            // Replaces the instance made by the field initializer, so any Checked handler run
            // while InitializeComponent loaded the markup wrote into an instance that is discarded
            // here.
            this._tempSetupData = new SetupData();
            this._tempSetupData.Role = setupData.Role;
            this._tempSetupData.StreamDestination = setupData.StreamDestination;
            this._tempSetupData.IpAddress = setupData.IpAddress;
            this._tempSetupData.Port = setupData.Port;

            // Making the window its own DataContext lets markup bindings reach IpAddress and Port.
            DataContext = this;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Shows the caller's saved state in the radios and in the IP and port panels. Checking a
        /// radio here can also run its Checked handler, which writes the same value into the
        /// working copy. Enum values outside the listed cases leave the radios as the markup set
        /// them.
        /// </summary>
        private void SetupWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The constructor always sets SetupData, but the public setter can replace it with
                // null afterwards.
                if (this.SetupData == null)
                {
                    return;
                }

                switch (this.SetupData.Role)
                {
                    case Role.Both:
                        this._bothRoleRadio.IsChecked = true;
                        break;

                    case Role.Controller:
                        this._controllerRoleRadio.IsChecked = true;
                        break;

                    case Role.DataReceiver:
                        this._dataReceiverRoleRadio.IsChecked = true;
                        break;

                    default:
                        break;
                }

                switch(this.SetupData.StreamDestination)
                {
                    // Automatic unicast takes no address or port, so both panels are disabled;
                    // multicast enables them.
                    case StreamDestination.UnicastAutomatic:
                        this._unicastAutomaticDestinationRadio.IsChecked = true;
                        this._ipPanel.IsEnabled = false;
                        this._portPanel.IsEnabled = false;
                        break;

                    case StreamDestination.Multicast:
                        this._multicastDestinationRadio.IsChecked = true;
                        this._ipPanel.IsEnabled = true;
                        this._portPanel.IsEnabled = true;
                        break;

                    default:
                        break;
                }

                // Read from the caller's object rather than the working copy; both hold the same
                // values at this point.
                this.IpAddress = this.SetupData.IpAddress;
                this.Port = this.SetupData.Port;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void BothRoleRadioChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tempSetupData == null)
                {
                    return;
                }

                // Only the working copy changes; the caller's object waits for OK.
                this._tempSetupData.Role = Role.Both;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void ControllerRoleRadioChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tempSetupData == null)
                {
                    return;
                }

                this._tempSetupData.Role = Role.Controller;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void DataReceiverRoleRadioChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tempSetupData == null)
                {
                    return;
                }

                this._tempSetupData.Role = Role.DataReceiver;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void UnicastAutomaticDestinationRadioChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tempSetupData == null)
                {
                    return;
                }

                // Keeps the panels in step with the choice, matching what the Loaded handler does
                // for the saved value.
                this._tempSetupData.StreamDestination = StreamDestination.UnicastAutomatic;
                this._ipPanel.IsEnabled = false;
                this._portPanel.IsEnabled = false;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void MulticastDestinationRadioChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_tempSetupData == null)
                {
                    return;
                }

                this._tempSetupData.StreamDestination = StreamDestination.Multicast;
                this._ipPanel.IsEnabled = true;
                this._portPanel.IsEnabled = true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Takes role and destination from the working copy but address and port from this window's
        /// properties, because those two are edited there rather than in the copy. DialogResult
        /// reports the outcome to the caller of ShowDialog, and the finally block closes the window
        /// whether copying succeeded or threw.
        /// </summary>
        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if(this.SetupData == null || this._tempSetupData == null)
                {
                    // A missing object ends up in the catch below as a message box and a false
                    // result.
                    throw new Exception("Error");
                }

                this.SetupData.Role = this._tempSetupData.Role;
                this.SetupData.StreamDestination = this._tempSetupData.StreamDestination;
                this.SetupData.IpAddress = this.IpAddress;
                this.SetupData.Port = this.Port;

                this.DialogResult = true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                this.DialogResult = false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// The caller's SetupData is left as it was; this handler only sets DialogResult and
        /// closes.
        /// </summary>
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Close();
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChaged event to notify subscribers that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property causing the change</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null-conditional call: with no subscriber, nothing is raised.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the value of a member and raises the PropertyChange event as necessary.
        /// </summary>
        /// <typeparam name="T">Field value type</typeparam>
        /// <param name="member">Reference to the member to change</param>
        /// <param name="value">Value to assign</param>
        /// <param name="propertyName">Name of the property representing the member</param>
        /// <returns>True if the member value has changed; False if the current value is the same as that provided.</returns>
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so setting Port from 1042 to 1042 returns false
            // and raises nothing; strings compare by content.
            if (EqualityComparer<T>.Default.Equals(member, value))
            {
                return false;
            }

            // The field is written before the event, so handlers that read the property see the
            // new value; propertyName defaults to the calling property's name, such as "Port".
            member = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }
        #endregion

        #region Members
        /// <summary>
        /// Initialized here so the field is non-null even before the constructor body runs.
        /// </summary>
        private SetupData _tempSetupData = new SetupData();
        #endregion
    }
}
