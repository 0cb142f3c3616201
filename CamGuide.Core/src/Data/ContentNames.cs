/*
 * Holds string constants for view contents and dialog contents, and each value matches its field
 * name. Code that refers to these constants shares one spelling of each name.
 */
namespace CamGuide.Core.Data
{
public class ContentNames
    {
        /// <summary>
        /// Renaming a field does not change its string value, so the two can drift apart unless
        /// both are edited.
        /// </summary>
        public const string DockContent = "DockContent";
        public const string RibbonMenuBarContent = "RibbonMenuBarContent";
        public const string DeviceViewContent = "DeviceViewContent";
        public const string DisplayViewContent = "DisplayViewContent";
        public const string DisplaySplitViewContent = "DisplaySplitViewContent";
        public const string DeviceFeatureViewContent = "DeviceFeatureViewContent";
        public const string StreamFeatureViewContent = "StreamFeatureViewContent";
        public const string DescriptionViewContent = "DescriptionViewContent";
        public const string LogViewContent = "LogViewContent";

        // Dialog Content
        public const string ForceIPDeviceDialogContent = "ForceIPDeviceDialogContent";
        public const string AboutDialogContent = "AboutDialogContent";
    }
}
