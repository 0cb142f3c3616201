namespace UI.Constant.RegionName
{
    /// <summary>
    /// The view FeatureViewRegion shows at start and returns to when its device's document closes:
    /// the device parameters, which stay empty until a document is selected.
    /// </summary>
    public static class FeatureMenu
    {
        public const string DefaultView = "DeviceFeatureViewContent";
    }
}
