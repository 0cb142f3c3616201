/*
 * Turns the second left click of a click sequence into a bubbling routed event, since a plain
 * StackPanel only reports mouse-down with a click count. The override lets the base class handle
 * the press first, then reads ClickCount and raises the event on the panel itself. Listeners
 * attach through the CLR event wrapper or through the static routed-event field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace meltaNix
{
    /// <summary>
    /// A stack panel that raises a double-click event
    /// </summary>
    public class DoubleClickableStackPanel : System.Windows.Controls.StackPanel
    {
        static DoubleClickableStackPanel()
        {
            // Points the default style lookup at this type, so an implicit style keyed by
            // DoubleClickableStackPanel applies instead of one keyed by StackPanel.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleClickableStackPanel), new FrameworkPropertyMetadata(typeof(DoubleClickableStackPanel)));
        }

        /// <summary>
        /// Raises the double-click event on an item 
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Only a count of exactly 2 fires: a triple click reports 1, 2 and 3 in turn and
            // raises the event once.
            if (e.ClickCount == 2)
            {
                this.RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent));
            }
          
        }

        /// <summary>
        /// Registered under the name "StackPanelDoubleClick" with this class as owner; Bubble
        /// routing lets ancestors handle it.
        /// </summary>
        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("StackPanelDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DoubleClickableStackPanel));

        public event RoutedEventHandler MouseDoubleClick
        {
            add { this.AddHandler(MouseDoubleClickEvent, value); }
            remove { this.RemoveHandler(MouseDoubleClickEvent, value); }
        }
    }
}
