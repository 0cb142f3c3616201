/*
 * Drives RibbonMenuBarViewModel only through the Prism event aggregator and its ICommand
 * properties, as the shell would. A test selects a document by publishing
 * SelectLayoutDocumentEvent with a DeviceNode whose Data holds the flags and settings the ribbon
 * reads. It then looks up a command by property name, checks CanExecute or runs Execute, and
 * observes the result as CommandData captured from RibbonCommandEvent. Closing a document goes
 * through ClosedLayoutDocumentEvent, and dialogs are seen through RecordingDialogs. xUnit builds a
 * new instance per test, so each test starts with a fresh aggregator, an empty published list and
 * no selection.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CamGuide.Core.Data;
using CamGuide.Core.Data.Types;
using Prism.Events;
using UI.Core.Events;
using UI.RibbonMenu.ViewModels;
using velvaLix;
using Xunit;

namespace Program.Tests.CamGuide
{
    public class RibbonMenuBarViewModelTests
    {
        /// <summary>
        /// The two document names used as node names and expected as CommandTarget; the
        /// polarization tests expect only Polar to enable and publish the polarization commands.
        /// </summary>
        private const string Colour = "VCA-050GC_EV0001";
        private const string Polar = "VCU-050PM_EV0002";

        /// <summary>
        /// A real aggregator, so Publish and Subscribe run through Prism exactly as they do for the
        /// ribbon itself.
        /// </summary>
        private readonly EventAggregator events = new EventAggregator();
        private readonly RecordingDialogs dialogs = new RecordingDialogs();
        /// <summary>
        /// Every CommandData the ribbon publishes, in order; Assert.Single on it checks that
        /// exactly one publication happened.
        /// </summary>
        private readonly List<CommandData> published = new List<CommandData>();
        private readonly RibbonMenuBarViewModel ribbon;

        public RibbonMenuBarViewModelTests()
        {
            // The ribbon is built before any Select, because Prism events are not replayed to
            // later subscribers.
            ribbon = new RibbonMenuBarViewModel(events, new RecordingLog(), dialogs);
            // Prism holds subscribers weakly by default, but the delegate's target is this field's
            // list, which the test keeps alive.
            events.GetEvent<RibbonCommandEvent>().Subscribe(published.Add);
        }

        /// <summary>Selects a document for the node, as the shell does, after setting the given Data flags.</summary>
        private DeviceNode Select(string name, params (string Key, object Value)[] data)
        {
            // The node's name is what the ribbon publishes as CommandTarget, and what a
            // ClosedLayoutDocumentEvent must carry to clear the selection.
            var node = new DeviceNode(DeviceNodeType.U3VDev, name);
            // Flags are written before publishing, because the ribbon copies settings from Data
            // when the document is selected (see SelectingADocumentShowsItsSettings).
            foreach (var (key, value) in data) node.Data[key] = value;
            events.GetEvent<SelectLayoutDocumentEvent>().Publish(node);
            return node;
        }

        /// <summary>
        /// GetProperty returns null for an unknown name, so a renamed command property fails here
        /// with a NullReferenceException, not at compile time.
        /// </summary>
        private ICommand Command(string name) => (ICommand)typeof(RibbonMenuBarViewModel).GetProperty(name).GetValue(ribbon);

        [Fact]
        public void GrabPublishesAContinuousGrabForTheSelectedDocument()
        {
            Select(Colour);

            // Execute is called without checking CanExecute, so this shows only what the handler
            // publishes.
            Command("GrabClickCommand").Execute(null);

            var data = Assert.Single(published);
            Assert.Equal(CommandType.ContinuousGrab, data.CommandType);
            Assert.Equal(Colour, data.CommandTarget);
        }

        /// <summary>
        /// Each row gives a flag combination under which the command is enabled: for example,
        /// SWGrab and NoDisplay need GrabIsEnable true, while zoom, save, rotate and the overlays
        /// need ImageIsEnable true.
        /// </summary>
        [Theory]
        [InlineData("SWGrabClickCommand", CommandType.SoftwareGrab, true, false)]
        [InlineData("GrabStopClickCommand", CommandType.GrabStop, false, false)]
        [InlineData("ZoomInClickCommand", CommandType.ZoomIn, false, true)]
        [InlineData("ZoomFitClickCommand", CommandType.ZoomFit, false, true)]
        [InlineData("DisplaySaveClickCommand", CommandType.DisplaySave, false, true)]
        [InlineData("ReceiveSaveClickCommand", CommandType.ReceiveSave, false, true)]
        [InlineData("RightRotateClickCommand", CommandType.RightRotate, false, true)]
        [InlineData("GridOverlayCheckCommand", CommandType.GridControl, false, true)]
        [InlineData("BrightnessOverlayCheckCommand", CommandType.BrightnessControl, false, true)]
        [InlineData("RecordStartClickCommand", CommandType.RecordStart, false, false)]
        [InlineData("NoDisplayClickCommand", CommandType.NoDisplay, true, false)]
        public void EnabledCommandsPublishTheirCommandType(string command, CommandType expected, bool grabIsEnable, bool imageIsEnable)
        {
            // Both flags are set in every row, so each row fully fixes the state that CanExecute
            // reads.
            Select(Colour, ("GrabIsEnable", grabIsEnable), ("ImageIsEnable", imageIsEnable));

            Assert.True(Command(command).CanExecute(null));
            Command(command).Execute(null);

            Assert.Equal(expected, Assert.Single(published).CommandType);
        }

        /// <summary>
        /// The rows show that GrabIsEnable true means a grab may start: Grab follows the flag,
        /// while GrabStop is disabled when it is true.
        /// </summary>
        [Theory]
        [InlineData("GrabClickCommand", "GrabIsEnable", true, true)]
        [InlineData("GrabClickCommand", "GrabIsEnable", false, false)]
        [InlineData("GrabStopClickCommand", "GrabIsEnable", true, false)]
        [InlineData("ZoomOutClickCommand", "ImageIsEnable", false, false)]
        [InlineData("GridOverlayRowChangedCommand", "IsDegreeMode", true, false)]
        [InlineData("NoDisplayClickCommand", "IsDegreeMode", true, false)]
        [InlineData("RecordStartClickCommand", "RecordIsEnable", false, false)]
        [InlineData("RecordStopClickCommand", "RecordIsEnable", false, true)]
        [InlineData("RecordFPSChangedCommand", "RecordIsEnable", false, false)]
        [InlineData("BufferCountChangedCommand", "GrabIsEnable", false, false)]
        public void CanExecuteFollowsTheDocumentsData(string command, string key, bool value, bool expected)
        {
            // A grabbing, displaying document: only the flag under test differs.
            var node = Select(Colour, ("GrabIsEnable", false), ("ImageIsEnable", true));
            // Only one key is overwritten. For example, the row (RecordStopClickCommand,
            // RecordIsEnable, false, true) keeps GrabIsEnable false and ImageIsEnable true and
            // expects Stop enabled, while RecordStart under the same value is disabled.
            node.Data[key] = value;

            Assert.Equal(expected, Command(command).CanExecute(null));
        }

        [Theory]
        [InlineData(Polar, "PolarizationDegreeClickCommand", true, true)]
        [InlineData(Polar, "PolarizationAopClickCommand", false, false)]
        [InlineData(Polar, "PolarizationStopClickCommand", false, true)]
        [InlineData(Colour, "PolarizationDegreeClickCommand", true, false)]
        [InlineData(Colour, "PolarizationStopClickCommand", false, false)]
        [InlineData("VCU", "PolarizationDolpClickCommand", true, false)]
        public void PolarizationNeedsAPolarizationCamera(string name, string command, bool grabIsEnable, bool expected)
        {
            // Only GrabIsEnable is set. Degree is enabled on Polar while a grab may start, and
            // Stop while it may not; Colour and the bare "VCU" name are refused either way.
            Select(name, ("GrabIsEnable", grabIsEnable));

            Assert.Equal(expected, Command(command).CanExecute(null));
            // The handler itself publishes for a polarization camera only.
            Command(command).Execute(null);
            // The Polar Aop row has CanExecute false but still counts 1, so the handler's own
            // check is on the camera, not on the grab flag.
            Assert.Equal(name == Polar ? 1 : 0, published.Count);
        }

        [Fact]
        public void NoDocumentDisablesEveryDeviceCommandButNotLayoutReset()
        {
            // No SelectLayoutDocumentEvent has been published yet, so the ribbon holds no
            // DeviceNode.
            Assert.False(Command("GrabClickCommand").CanExecute(null));
            Assert.False(Command("NoDisplayClickCommand").CanExecute(null));
            Assert.False(Command("RecordStartClickCommand").CanExecute(null));

            // LayoutReset is run with no selection and still publishes, so it does not depend on a
            // document.
            Command("LayoutResetClickCommand").Execute(null);
            Assert.Equal(CommandType.LayoutReset, Assert.Single(published).CommandType);
        }

        [Fact]
        public void ClosingTheSelectedDocumentClearsTheSelection()
        {
            Select(Colour);
            // A close for a different name leaves the selection in place, so Grab stays enabled.
            events.GetEvent<ClosedLayoutDocumentEvent>().Publish("another");
            Assert.True(Command("GrabClickCommand").CanExecute(null));

            // A close carrying the selected node's name clears DeviceNode, after which the device
            // commands report disabled.
            events.GetEvent<ClosedLayoutDocumentEvent>().Publish(Colour);
            Assert.Null(ribbon.DeviceNode);
            Assert.False(Command("GrabClickCommand").CanExecute(null));
        }

        [Fact]
        public void SelectingADocumentShowsItsSettings()
        {
            // No Bayer key is put in Data, so the Bayer assertion checks the value the ribbon uses
            // when Data has none.
            Select(Colour, ("GridOverlayRow", 3d), ("RecordPath", "/videos"), ("BufferCount", 8));

            Assert.Equal(3d, ribbon.GridOverlayRow);
            Assert.Equal("/videos", ribbon.RecordPath);
            Assert.Equal(8, ribbon.BufferCount);
            // A new document's Bayer default is the bilinear (3x3) interpolation.
            Assert.Equal(BayerInterpolation.Filter3X3, ribbon.SelectedBayerInterpolation);
        }

        /// <summary>
        /// The changed value is cut back so that offset plus size does not exceed 30. For example,
        /// offset 25 and size 10 give offset 20 for an offset change and size 5 for a size change,
        /// while 12 plus 10, which is 22, is left alone.
        /// </summary>
        [Theory]
        [InlineData("BrightnessOverlayOffsetChangedCommand", 25, 10, 20, 10)]
        [InlineData("BrightnessOverlaySizeChangedCommand", 25, 10, 25, 5)]
        [InlineData("BrightnessOverlayOffsetChangedCommand", 12, 10, 12, 10)]
        public void BrightnessOffsetAndSizeAreCappedTogetherAtThirty(string command, double offset, double size, double expectedOffset, double expectedSize)
        {
            var node = Select(Colour, ("ImageIsEnable", true));
            ribbon.BrightnessOverlayOffset = offset;
            ribbon.BrightnessOverlaySize = size;

            Command(command).Execute(null);

            Assert.Equal(expectedOffset, ribbon.BrightnessOverlayOffset);
            Assert.Equal(expectedSize, ribbon.BrightnessOverlaySize);
            // Only the value named by the command is checked in Data: offset commands store
            // BrightnessOverlayOffset, size commands BrightnessOverlaySize.
            Assert.Equal(command.Contains("Offset") ? expectedOffset : expectedSize,
                node.Data[command.Contains("Offset") ? "BrightnessOverlayOffset" : "BrightnessOverlaySize"]);
            // A capped change still publishes exactly one BrightnessControl.
            Assert.Equal(CommandType.BrightnessControl, Assert.Single(published).CommandType);
        }

        [Fact]
        public void SettingsAreStoredInTheDocumentsData()
        {
            var node = Select(Colour, ("ImageIsEnable", true));
            // Each property is set before its Changed command runs, the order a bound control
            // produces, and Data is read only after both.
            ribbon.GridOverlayRow = 4;
            ribbon.BufferCount = 16;
            ribbon.RecordFPS = 12.5;

            Command("GridOverlayRowChangedCommand").Execute(null);
            Command("BufferCountChangedCommand").Execute(null);
            Command("RecordFPSChangedCommand").Execute(null);

            // Data holds objects, so Assert.Equal compares boxed values: 4d matches only if
            // GridOverlayRow was stored as a double, and 16 only if BufferCount was stored as an
            // int.
            Assert.Equal(4d, node.Data["GridOverlayRow"]);
            Assert.Equal(16, node.Data["BufferCount"]);
            Assert.Equal(12.5, node.Data["RecordFPS"]);
            // Only the grid change is announced; buffer count and FPS are read when used.
            Assert.Equal(CommandType.GridControl, Assert.Single(published).CommandType);
        }

        [Fact]
        public void InfoOpensTheAboutDialog()
        {
            Command("InfoClickCommand").Execute(null);

            // The About dialog is requested exactly once, by its ContentNames name.
            Assert.Equal(new[] { ContentNames.AboutDialogContent }, dialogs.Shown);
        }
    }
}
