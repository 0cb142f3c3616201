namespace meltaNix
{
    using System.Windows;
    using System.Windows.Controls;

    internal class ItemStyleSelector : StyleSelector
    {
        public System.Windows.Style InterfaceStyle
        {
            get;
            set;
        }

        public System.Windows.Style DeviceStyle
        {
            get;
            set;
        }

        /// <summary>
        /// InterfaceGEV and InterfaceU3V nodes get InterfaceStyle and every other Node gets
        /// DeviceStyle. Items that are not Nodes fall back to the default selection.
        /// </summary>
        public override System.Windows.Style SelectStyle(
            object item,
            DependencyObject container)
        {
            Node node = item as Node;
            if (node != null)
            {
                if (node.ItemType == ItemType.InterfaceGEV || node.ItemType == ItemType.InterfaceU3V)
                {
                    return InterfaceStyle;
                }
                else
                {
                    return DeviceStyle;
                }
            }

            return base.SelectStyle(item, container);
        }
    }
}
