namespace UI.RibbonMenu.Models
{
    /// <summary>
    /// One PDF manual listed in the ribbon's manual menu.
    /// </summary>
    public class ManualModel
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public string FilePath { get; set; }
    }
}
