/*
 * Lists cameras in a WPF window and writes definitions for the selected ones, as C# or C++
 * depending on a radio button. The window owns a single DefinitionGenerator for its lifetime: it
 * asks it for camera information on start and on Refresh, passes it the selected PvDeviceInfo
 * items on Generate, and disposes it when the window closes. Failures from the generator are
 * caught in each handler and shown in a message box rather than ending the app. The small data
 * classes hold feature, category and enum-entry names with their define strings.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using Microsoft.CSharp;
using PvDotNet;

namespace talviZo
{
    // Feature 정보 클래스
    public class FeatureInfo
    {
        public string FeatureName { get; set; }
        public string FeatureDefine { get; set; }
        public PvGenType FeatureType { get; set; }
    }

    // Category 정보 클래스
    public class CategoryData
    {
        public string CategoryName { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add features without a null check.
        /// </summary>
        public List<FeatureInfo> Features { get; set; } = new List<FeatureInfo>();
    }

    // Enum 항목 정보 클래스
    public class EnumEntryInfo
    {
        public string EnumName { get; set; }
        public string EnumDefine { get; set; }
    }

    // Enum 항목 전체 정보 클래스
    public class EnumEntryData
    {
        public string FeatureName { get; set; }
        public List<EnumEntryInfo> EnumList { get; set; } = new List<EnumEntryInfo>();
    }

    // Main window: lists the cameras and writes the definitions of the chosen ones
    public partial class MainWindow : Window
    {
        private readonly DefinitionGenerator _generator = new DefinitionGenerator();

        public MainWindow()
        {
            InitializeComponent();
            _folderTextBox.Text = Environment.CurrentDirectory;
            // The first fill reuses the Refresh handler; its arguments are unused, so null event
            // args are fine.
            RefreshButtonClick(this, null);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Disposed before base close handling, since the generator is not reused after the
            // window goes away.
            _generator.Dispose();
            base.OnClosed(e);
        }

        private void ShowMessage(string text, MessageBoxImage image)
        {
            MessageBox.Show(this, text, Title, MessageBoxButton.OK, image);
        }

        private void RefreshButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _cameraListBox.ItemsSource = _generator.GetAvailableCameraInformation();
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous items.
                ShowMessage(ex.Message, MessageBoxImage.Error);
            }
        }

        private void GenerateButtonClick(object sender, RoutedEventArgs e)
        {
            var deviceInfos = new List<PvDeviceInfo>();
            // SelectedItems is untyped, so each item is cast; the loop keeps the selection order.
            foreach (PvDeviceInfo deviceInfo in _cameraListBox.SelectedItems)
                deviceInfos.Add(deviceInfo);
            if (deviceInfos.Count == 0)
            {
                ShowMessage("Choose one or more cameras.", MessageBoxImage.Warning);
                return;
            }

            try
            {
                if (_csharpRadio.IsChecked == true)
                {
                    // The namespace may be dotted; each part and the class name must be C# identifiers
                    CodeDomProvider provider = new CSharpCodeProvider();
                    // Splitting on '.' checks each namespace part: "Cam.Defs" passes, while
                    // "Cam..Defs" gives an empty part and "Cam.1Defs" a part starting with a
                    // digit, and both fail.
                    if (!Array.TrueForAll(_namespaceTextBox.Text.Split('.'), provider.IsValidIdentifier) || !provider.IsValidIdentifier(_classNameTextBox.Text))
                    {
                        ShowMessage("The namespace or class name is not a valid C# identifier.", MessageBoxImage.Warning);
                        return;
                    }
                    _generator.GeneratorCSharp(_fileNameTextBox.Text, _folderTextBox.Text, _namespaceTextBox.Text, _classNameTextBox.Text, deviceInfos.ToArray());
                }
                else
                {
                    _generator.GeneratorCPP(_fileNameTextBox.Text, _folderTextBox.Text, deviceInfos.ToArray());
                }
                // Reached only when generation threw nothing; the path shown is the folder and
                // file name combined as typed.
                ShowMessage("Generated " + System.IO.Path.Combine(_folderTextBox.Text, _fileNameTextBox.Text), MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, MessageBoxImage.Error);
            }
        }
    }
}
