using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CamGuide.Core.Data;
using CamGuide.Core.Utils;
using PelreRex.Controls;
using velvaLix;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Service.Core.Interfaces.Log;
using Service.Core.Types.Log;
using UI.Core.Events;

namespace UI.FeatureView.ViewModels
{
    using Visibilitys = velvaLix.Visibilitys;
    /// <summary>
    /// The panel's JSON import and export of the open device's stream parameters (the rest is in
    /// StreamFeatureViewControlViewModel.cs). The stream's parameter tree is written whole by
    /// JsonParser and read back onto the live tree node for node, so a file from a camera with
    /// other stream parameters is refused.
    /// </summary>
    internal partial class StreamFeatureViewControlViewModel : BindableBase
    {
        public ICommand ImportJsonClickCommand
        {
            get
            {
                return new DelegateCommand(OnImportJsonClick);
            }
        }
        public ICommand ExportJsonClickCommand
        {
            get
            {
                return new DelegateCommand(OnExportJsonClick);
            }
        }

        private void OnImportJsonClick()
        {
            try
            {
                if (_solmetorDevice == null) { return; }

                string selectedFile = FileDialog.OpenFileDialog("Json file (*.json)|*.json");
                // A null or empty path ends here without touching the stream.
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                (_solmetorDevice.StreamParameters as SolmetorParam).ApplyParameterAllFromIParam(JsonParser.LoadParam(selectedFile));
            }
            catch (Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }

        private void OnExportJsonClick()
        {
            try
            {
                if (_solmetorDevice == null) { return; }

                string selectedFile = FileDialog.SaveFileDialog("Json file (*.json)|*.json");
                if (string.IsNullOrEmpty(selectedFile)) { return; }

                // No visibility argument is passed here, whereas the device panel passes Guru.
                JsonParser.SaveParam(_solmetorDevice.StreamParameters, selectedFile);
            }
            catch(Exception ex)
            {
                _logService.Write(LogType.Error, $"[{_deviceNode?.Name}]", ex);
            }
        }
    }
}
