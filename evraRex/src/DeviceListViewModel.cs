using System.Collections;
using evraRex.TreeListview;

namespace evraRex
{
    /// <summary>
    /// The scanned tree: adapters are the children of Root (which is not shown), cameras the
    /// children of their adapter.
    /// </summary>
    public class DeviceListViewModel : ITreeModel
    {
        public DeviceListView Root { get; } = new DeviceListView();

        public IEnumerable GetChildren(object parent)
        {
            return ((parent as DeviceListView) ?? Root).Children;
        }
    }
}
