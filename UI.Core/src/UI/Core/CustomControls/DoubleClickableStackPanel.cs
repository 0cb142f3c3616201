/*
 * A StackPanel that turns a second left-button press into its own bubbling routed event,
 * registered as StackPanelDoubleClick and exposed through the MouseDoubleClick wrapper. The static
 * constructor makes the default style lookup use this type's key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UI.Core.CustomControls
{
    public class DoubleClickableStackPanel : StackPanel
    {
        public static readonly RoutedEvent MouseDoubleClickEvent =
           EventManager.RegisterRoutedEvent("StackPanelDoubleClick",
           RoutingStrategy.Bubble, typeof(RoutedEventHandler),
           typeof(DoubleClickableStackPanel));

        public event RoutedEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }


        static DoubleClickableStackPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleClickableStackPanel), new FrameworkPropertyMetadata(typeof(DoubleClickableStackPanel)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // ClickCount is 2 only on the second press inside the system double-click time; a
            // third quick press reports 3 and raises nothing.
            if (e.ClickCount == 2)
            {
                RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent));
            }
        }
    }
}
