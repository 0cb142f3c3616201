// talviZo: DefinitionGenerator on the PvDotNet stand-in's simulated cameras (its default
// JSON: one CREVIS camera, MG-A500M, beside cameras of other vendors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PvDotNet;
using talviZo;
using Xunit;

namespace Program.Tests.TalviZo
{
    [Collection("Cameras")]
    public class DefinitionGeneratorTests : IDisposable
    {
        /// <summary>
        /// These are the expected line formats. {0} is the define name, built from the display
        /// name; {1} is the feature name; {2} is the feature's type. Enum entries have no type
        /// comment. Generate trims only the ends of each line, so the inner tabs must match
        /// exactly.
        /// </summary>
        private const string CppFeature = "#define {0}\t\t (char*)\"{1}\"\t\t //{2}", CppEntry = "#define {0}\t\t (char*)\"{1}\"";
        private const string CsFeature = "public const string {0} = \"{1}\"; // {2}", CsEntry = "public const string {0} = \"{1}\";";

        /// <summary>
        /// The folder is not created here, so WritesNothingWithoutCameras can check that generating
        /// with no cameras never creates it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "talviZo-" + Guid.NewGuid().ToString("N"));
        private readonly DefinitionGenerator _generator = new DefinitionGenerator();

        public void Dispose()
        {
            // Dispose releases the generator and then removes the folder if a test created it.
            _generator.Dispose();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private static List<PvDeviceInfo> AllCameras()
        {
            using (var system = new PvSystem())
            {
                system.Find();
                // This flattens the device lists of everything the system found, across all
                // vendors, and builds the list before the system is disposed.
                return system.SelectMany(i => i).ToList();
            }
        }

        /// <summary>Generates into a fresh folder and returns the file's lines, trimmed.</summary>
        private List<string> Generate(string aExtension, PvDeviceInfo[] aCameras)
        {
            var fileName = "Features." + aExtension;
            // The "h" extension selects the C++ generator. Any other extension selects the C#
            // generator with a fixed namespace and class name.
            if (aExtension == "h")
                _generator.GeneratorCPP(fileName, _folder, aCameras);
            else
                _generator.GeneratorCSharp(fileName, _folder, "Camera.Definitions", "Features", aCameras);
            return File.ReadAllLines(Path.Combine(_folder, fileName)).Select(l => l.Trim()).ToList();
        }

        /// <summary>The lines after a section title, up to the next title.</summary>
        private static List<string> Section(List<string> aLines, string aTitle) =>
            aLines.Skip(aLines.FindIndex(l => l.Contains(aTitle)) + 1).TakeWhile(l => !l.StartsWith("// ---")).ToList();

        [Fact]
        public void ListsOnlyTheCamerasOfItsVendor()
        {
            var listed = _generator.GetAvailableCameraInformation();

            Assert.Equal(new[] { "MG-A500M" }, listed.Select(d => d.ModelName));
            // Vendor matching is case-insensitive on "crevis", and the listed serials come in the
            // same order as the full discovery.
            Assert.Equal(AllCameras().Where(d => d.VendorName.ToLower().Contains("crevis")).Select(d => d.SerialNumber), listed.Select(d => d.SerialNumber));
            // At least one camera from another vendor exists, so the filter above has something to
            // leave out.
            Assert.Contains(AllCameras(), d => !d.VendorName.ToLower().Contains("crevis"));
        }

        [Theory]
        [InlineData("h", CppFeature, CppEntry, "/*--- Features for : MG-A500M ---*/")]
        [InlineData("cs", CsFeature, CsEntry, "// --- Features for : MG-A500M ---")]
        public void WritesTheFeaturesAndEnumEntriesOfOneCamera(string aExtension, string aFeature, string aEntry, string aTitle)
        {
            var camera = _generator.GetAvailableCameraInformation().ToArray();
            Generate(aExtension, camera);
            // A second run replaces the file rather than appending to it
            var lines = Generate(aExtension, camera);

            // The second Generate call must replace the file. Assert.Single on the title would
            // fail if the camera's section had been appended again.
            Assert.Single(lines, aTitle);
            Assert.Contains("// ImageFormatControl", lines);
            Assert.Contains(string.Format(aFeature, "WIDTH", "Width", "Integer"), lines);
            // The define comes from the display name, the string is the feature name
            Assert.Contains(string.Format(aFeature, "GAIN", "GainAbs", "Float"), lines);
            // A multi-word display name becomes an upper-case define with underscores between the
            // words, as in DEVICE_RESET.
            Assert.Contains(string.Format(aFeature, "DEVICE_RESET", "DeviceReset", "Command"), lines);
            Assert.Contains("// Pixel Format", lines);
            // An enum entry's define is the feature's define, then '_', then the entry name in
            // upper case.
            Assert.Contains(string.Format(aEntry, "PIXEL_FORMAT_MONO10PACKED", "Mono10Packed"), lines);
            Assert.Contains(string.Format(aEntry, "TRIGGER_SOURCE_LINE1", "Line1"), lines);
            // String features are not enums, so they add no entries
            Assert.DoesNotContain(lines, l => l.Contains("VENDOR_NAME_"));
        }

        [Fact]
        public void WrapsTheCSharpDefinitionsInTheNamedClass()
        {
            var lines = Generate("cs", _generator.GetAvailableCameraInformation().ToArray());

            // The C# file opens with the namespace and then the static class, each followed by its
            // own brace. The class is closed by the last two lines.
            Assert.Equal(new[] { "namespace Camera.Definitions", "{", "public static class Features", "{" }, lines.Take(4));
            Assert.Equal(new[] { "}", "}" }, lines.Skip(lines.Count - 2));
        }

        [Theory]
        [InlineData("h", CppFeature, CppEntry)]
        [InlineData("cs", CsFeature, CsEntry)]
        public void GroupsTwoModelsByTheModelsThatHaveEachDefinition(string aExtension, string aFeature, string aEntry)
        {
            // The camera set is the one vendor camera plus every discovered VCA-050GC. The
            // generator sorts their definitions into a common section and one section for each
            // model.
            var cameras = _generator.GetAvailableCameraInformation().Concat(AllCameras().Where(d => d.ModelName == "VCA-050GC")).ToArray();
            var lines = Generate(aExtension, cameras);
            var titles = lines.Where(l => l.StartsWith("// ---")).ToList();
            var common = Section(lines, "Common Features in Models: MG-A500M, VCA-050GC");
            var crevisOnly = Section(lines, "Unique Features for Model: MG-A500M");
            var colorOnly = Section(lines, "Unique Features for Model: VCA-050GC");

            // Only these three titles appear, in this order: the common section first, then each
            // model's own section.
            Assert.Equal(new[] { "// --- Common Features in Models: MG-A500M, VCA-050GC ---", "// --- Unique Features for Model: MG-A500M ---",
                "// --- Unique Features for Model: VCA-050GC ---" }, titles);
            Assert.Contains(string.Format(aFeature, "WIDTH", "Width", "Integer"), common);
            Assert.Contains(string.Format(aFeature, "PIXEL_FORMAT", "PixelFormat", "Enum"), common);
            Assert.Contains(string.Format(aEntry, "PIXEL_FORMAT_MONO8", "Mono8"), common);
            // Entries only one model has are written under that model alone
            Assert.Contains(string.Format(aEntry, "PIXEL_FORMAT_MONO10", "Mono10"), crevisOnly);
            // The MG-A500M section is required to have no line starting "// Feature Definitions".
            Assert.DoesNotContain(crevisOnly, l => l.StartsWith("// Feature Definitions"));
            Assert.Contains("// ColorControl", colorOnly);
            Assert.Contains(string.Format(aFeature, "BALANCE_WHITE_AUTO", "BalanceWhiteAuto", "Enum"), colorOnly);
            Assert.Contains(string.Format(aEntry, "PIXEL_FORMAT_BAYERRG8", "BayerRG8"), colorOnly);
            // WIDTH is shared by both models, so it is written once in the common section and not
            // repeated in either model's section.
            Assert.Single(lines, string.Format(aFeature, "WIDTH", "Width", "Integer"));
        }

        [Fact]
        public void WritesNothingWithoutCameras()
        {
            // With no camera array given, neither generator writes a file or creates the folder.
            _generator.GeneratorCPP("Features.h", _folder);
            _generator.GeneratorCSharp("Features.cs", _folder, "Camera.Definitions", "Features");

            Assert.False(Directory.Exists(_folder));
        }

        [Fact]
        public void FailsWhenTheCameraIsInUse()
        {
            var camera = _generator.GetAvailableCameraInformation().ToArray();
            // Connecting first holds the camera, so the generator's own connection fails with
            // PvException.
            var controller = PvDevice.CreateAndConnect(camera[0]);
            try
            {
                Assert.Throws<PvException>(() => _generator.GeneratorCPP("Features.h", _folder, camera));
            }
            finally
            {
                // Disconnecting in finally frees the camera for the later tests in the "Cameras"
                // collection.
                controller.Disconnect();
            }
        }
    }
}
