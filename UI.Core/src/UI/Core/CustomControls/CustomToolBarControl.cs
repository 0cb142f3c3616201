/*
 * Restyles a WPF ToolBar. It takes a default style keyed by its own type and, once the template is
 * applied, blends the toolbar and its overflow parts into the surrounding tray's background.
 */
namespace UI.Core.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class CustomToolBarControl : ToolBar
    {
        static CustomToolBarControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomToolBarControl), new FrameworkPropertyMetadata(typeof(CustomToolBarControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a toolbar whose logical parent is a ToolBarTray takes the tray's background;
            // otherwise it keeps its own.
            var toolBarTray = this.Parent as ToolBarTray;
            if (toolBarTray != null)
            {
                this.Background = toolBarTray.Background;
            }

            // Template parts are looked up by name and skipped when the template lacks them.
            if (this.Template.FindName("OverflowButton", this) is System.Windows.Controls.Primitives.ToggleButton button)
            {
                button.Background = Brushes.Transparent;
            }

            if (this.Template.FindName("OverflowGrid", this) is Grid grid)
            {
                grid.Background = Brushes.Transparent;
            }

            if (this.Template.FindName("ToolBarSubMenuBorder", this) is Border border)
            {
                // This runs after the tray copy, so the overflow menu border shows the tray colour
                // when there is a tray.
                border.Background = this.Background;
            }
        }
    }
}
