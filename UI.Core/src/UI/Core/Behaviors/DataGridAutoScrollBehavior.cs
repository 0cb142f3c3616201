/*
 * Keeps a DataGrid scrolled to its newest row as rows are added, but only while the view already
 * sits at the bottom. OnAttached subscribes to the grid's item collection change notifications and
 * OnDetaching removes that subscription, so the handler runs only while the behavior is attached.
 */
using Microsoft.Xaml.Behaviors;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media;

namespace UI.Core.Behaviors
{
    public class DataGridAutoScrollBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject.Items is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged += OnCollectionChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // 이벤트 핸들러 제거
            if (AssociatedObject.Items is INotifyCollectionChanged notifyCollectionChanged)
            {
                notifyCollectionChanged.CollectionChanged -= OnCollectionChanged;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions can scroll; removals, moves and resets leave the position alone.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // The grid's first visual child must be a Decorator holding the ScrollViewer, or
                // nothing happens. At the bottom means offset 80 plus viewport 20 reaches extent
                // 100; a user scrolled up to offset 50 keeps their place.
                if (AssociatedObject.Items.IsEmpty == false &&
                    VisualTreeHelper.GetChildrenCount(AssociatedObject) > 0 &&
                    VisualTreeHelper.GetChild(AssociatedObject, 0) is Decorator border &&
                    border.Child is ScrollViewer scrollViewer &&
                    scrollViewer.VerticalOffset + scrollViewer.ViewportHeight >= scrollViewer.ExtentHeight)
                {
                    scrollViewer.ScrollToEnd();
                }
            }
        }
    }
}
