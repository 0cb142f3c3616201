/*
 * Holds string constants that name UI regions, and each value matches its field name. A general
 * FeatureViewRegion is listed beside separate device and stream feature regions.
 */
namespace CamGuide.Core.Data
{
public class RegionNames
    {
        public const string MainRegion = "MainRegion";
        public const string RibbonMenuRegion = "RibbonMenuRegion";
        public const string DeviceViewRegion = "DeviceViewRegion";
        public const string FeatureViewRegion = "FeatureViewRegion";
        public const string DeviceFeatureViewRegion = "DeviceFeatureViewRegion";
        public const string StreamFeatureViewRegion = "StreamFeatureViewRegion";
        public const string DescriptionViewRegion = "DescriptionViewRegion";
        public const string LogViewRegion = "LogViewRegion";
    }
}
