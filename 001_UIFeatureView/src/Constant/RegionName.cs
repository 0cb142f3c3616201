namespace UI.Constant.RegionName
{
    /// <summary>
    /// The view FeatureViewRegion returns to when its device's document closes.
    /// </summary>
    public static class FeatureMenu
    {
        public const string DefaultView = "FeatureMainView";
    }
}
