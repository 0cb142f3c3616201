/*
 * Checks the feature panels and the description pane against a CameraService that has discovered
 * every camera but opened only EV0003. The panels and the service share one event aggregator.
 * Select publishes SelectLayoutDocumentEvent with a DeviceNode built from the service's
 * CameraInfos, so EV0001 gives a known camera that is not open. Rows compares only the top-level
 * parameter names a panel's ParameterModel shows. An empty RecordingLog after an action shows that
 * the view models logged nothing while handling it.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CamGuide.Core.Data;
using CamGuide.Core.Data.Types;
using CamGuide.Core.Events;
using CamGuide.ViewModels;
using PelreRex.Controls;
using Prism.Events;
using Prism.Regions;
using Program.Tests.CamGuide;
using Service.Camera.Implementations;
using UI.Core.Events;
using UI.FeatureView.ViewModels;
using velvaLix;
using Xunit;

namespace Program.Tests.Features
{
    /// <summary>
    /// The feature panels and the description pane over the camera stand-in's EV0003 (GigE), opened
    /// through CameraService as a document opens it.
    /// </summary>
    [Collection("Cameras")]
    public class FeatureViewTests : IDisposable
    {
        /// <summary>
        /// The same aggregator goes to CameraService and to every view model, so the selection,
        /// close and exit events reach all of them.
        /// </summary>
        private readonly EventAggregator _events = new EventAggregator();
        private readonly RecordingLog _log = new RecordingLog();
        private readonly CameraService _cameras;
        private readonly SolmetorDevice _device;

        public FeatureViewTests()
        {
            // CameraDiscovery comes before CameraOpen, which then finds the camera by its serial.
            _cameras = new CameraService(_events);
            _cameras.CameraDiscovery();
            _cameras.CameraOpen("EV0003");
            _device = _cameras.SolmetorDevices["EV0003"];
        }

        /// <summary>
        /// xUnit disposes each test class instance, so ExitApplicationEvent is published on the
        /// service's aggregator after every test.
        /// </summary>
        public void Dispose() => _events.GetEvent<ExitApplicationEvent>().Publish();

        /// <summary>Selects the document of the camera as the explorer builds its node.</summary>
        private DeviceNode Select(string serial)
        {
            // Single fails if discovery did not list the serial exactly once; the node carries
            // both the info and a SerialNumber entry in Data.
            var node = new DeviceNode(DeviceNodeType.GigEDev, serial, _cameras.CameraInfos.Single(i => i.SerialNumber == serial));
            node.Data["SerialNumber"] = serial;
            _events.GetEvent<SelectLayoutDocumentEvent>().Publish(node);
            return node;
        }

        /// <summary>
        /// A null parent gives the top-level rows, compared by name and in order.
        /// </summary>
        private static string[] Rows(ParameterModel model) =>
            model.GetChildren(null).Cast<IParam>().Select(p => p.Name).ToArray();

        /// <summary>Types into a panel's search box (the box's TextChanged runs the command) and gives the rows shown.</summary>
        private static Func<string, string[]> SearchBox(Action<string> type, ICommand changed, Func<ParameterModel> model) =>
            text => { type(text); changed.Execute(null); return Rows(model()); };

        [Fact]
        public void DevicePanelFollowsTheSelectedDocumentAndEmptiesWhenItCloses()
        {
            var panel = new DeviceFeatureViewControlViewModel(_events, _cameras, _log);

            Select("EV0003");

            Assert.Empty(_log.Messages);
            Assert.True(panel.ToolBarIsEnabled && panel.SearchBoxIsEnabled);
            // The device panel opens at Guru visibility; the stream panel opens at Beginner (see
            // the stream search test).
            Assert.Equal(Visibilitys.Guru, panel.ParamVisibility);
            Assert.Equal(_device.Parameters.Children.Select(c => c.Name), Rows(panel.ParamterModel));

            // The close carries the serial, the same name the node was selected under.
            _events.GetEvent<ClosedLayoutDocumentEvent>().Publish("EV0003");

            Assert.Null(panel.ParamterModel);
            Assert.False(panel.ToolBarIsEnabled || panel.SearchBoxIsEnabled);
        }

        [Fact]
        public void APanelStaysDisabledForADocumentWhoseCameraIsNotOpen()
        {
            var device = new DeviceFeatureViewControlViewModel(_events, _cameras, _log);
            var stream = new StreamFeatureViewControlViewModel(_events, _cameras, _log);

            // EV0001 was discovered but never opened, so there are no parameters for either panel
            // to show.
            Select("EV0001");

            Assert.Null(device.ParamterModel);
            Assert.Null(stream.ParamterModel);
            Assert.False(device.ToolBarIsEnabled || stream.ToolBarIsEnabled);
        }

        [Fact]
        public void PanelsSwitchBetweenAnOpenCameraAndADocumentWhoseCameraIsNotOpen()
        {
            var device = new DeviceFeatureViewControlViewModel(_events, _cameras, _log);
            var stream = new StreamFeatureViewControlViewModel(_events, _cameras, _log);

            Select("EV0001");
            Select("EV0003");

            Assert.Equal(_device.StreamParameters.Children.Select(c => c.Name), Rows(stream.ParamterModel));
            Assert.True(device.ToolBarIsEnabled && stream.ToolBarIsEnabled);

            // Switching back from an open camera must also clear both panels, and the empty log
            // shows this is not treated as an error.
            Select("EV0001");

            Assert.Null(device.ParamterModel);
            Assert.Null(stream.ParamterModel);
            Assert.False(device.ToolBarIsEnabled || stream.ToolBarIsEnabled);
            Assert.Empty(_log.Messages);
        }

        /// <summary>
        /// The Stream button's view is built after the document was selected and learns the device
        /// from the navigation, as FeatureMainViewModel hands it over (that view model and the region
        /// manager need WPF, which Mono lacks, so the test navigates as they do).
        /// </summary>
        [Fact]
        public void StreamPanelBuiltAfterTheSelectionTakesTheNodeItIsNavigatedWith()
        {
            var node = Select("EV0003");
            // The panel is built after the selection event, so it missed that event and gets the
            // node only through navigation.
            var panel = new StreamFeatureViewControlViewModel(_events, _cameras, _log);

            // The node travels under the "DeviceNode" key of the navigation parameters.
            panel.OnNavigatedTo(new NavigationContext(new NavigationParameters { { "DeviceNode", node } }));

            // True for any context, so a region would reuse this view rather than build another.
            Assert.True(panel.IsNavigationTarget(null));
            Assert.True(panel.ToolBarIsEnabled);
            Assert.Equal(_device.StreamParameters.Children.Select(c => c.Name), Rows(panel.ParamterModel));
            Assert.Empty(_log.Messages);
        }

        [Fact]
        public void DeviceSearchListsMatchesButNoCommandsAndEmptyTextRestoresTheTree()
        {
            var panel = new DeviceFeatureViewControlViewModel(_events, _cameras, _log);
            Select("EV0003");
            var Search = SearchBox(text => panel.SearchText = text, panel.SearchTextChangedCommand, () => panel.ParamterModel);

            // GainUpdateFeature is a command; a matching category comes with its parameters.
            Assert.Equal(new[] { "GainAuto", "GainRaw", "GainAbs" }, Search("gain"));
            // Only the category name is a top-level row; the parameters it brings are its
            // children, which Rows does not read.
            Assert.Equal(new[] { "Analog Control" }, Search("analog"));
            Assert.Empty(Search("NoSuchFeature"));
            // Empty text restores the full tree, the same names as the device's top-level
            // children.
            Assert.Equal(_device.Parameters.Children.Select(c => c.Name), Search(""));
            Assert.Empty(_log.Messages);
        }

        [Fact]
        public void StreamSearchListsMatchingParametersWithoutCategories()
        {
            var panel = new StreamFeatureViewControlViewModel(_events, _cameras, _log);
            Select("EV0003");
            var Search = SearchBox(text => panel.SearchText = text, panel.SearchTextChangedCommand, () => panel.ParamterModel);

            Assert.Equal(Visibilitys.Beginner, panel.ParamVisibility);
            // Matching ignores case: "count" finds BlockCount and ErrorCount, as "gain" found
            // GainAuto in the device search.
            Assert.Equal(new[] { "BlockCount", "ErrorCount" }, Search("count"));
            Assert.Empty(Search("statistics"));
            Assert.Equal(_device.StreamParameters.Children.Select(c => c.Name), Search(""));
            Assert.Empty(_log.Messages);
        }

        [Theory]
        [InlineData("GainRaw", "Integer", "0 ~ 480 (step 1)")]
        [InlineData("GainAbs", "Float", "0 ~ 24")]
        [InlineData("GainAuto", "Enum", "Off, Once, Continuous")]
        [InlineData("DeviceModelName", "String", null)]
        public void DescriptionShowsTheSelectedParameterWithTheRangeOfItsType(string name, string type, string range)
        {
            var description = new DescriptionViewModel(_events);
            // The pane receives the device's own parameter node, looked up by name.
            var param = (SolmetorParam)_device.Parameters.GetParamNode(name);

            // Range text depends on the parameter type: an Integer shows min ~ max with its step,
            // a Float min ~ max with no step, an Enum its entries separated by commas, and a
            // String none.
            _events.GetEvent<SelectFeatureEvent>().Publish(param);

            Assert.Same(param, description.Param);
            Assert.Equal(type, description.Param.Type.ToString());
            Assert.Equal(range, description.Range);

            // Publishing null clears both the parameter and its range.
            _events.GetEvent<SelectFeatureEvent>().Publish(null);

            Assert.Null(description.Param);
            Assert.Null(description.Range);
        }
    }
}
