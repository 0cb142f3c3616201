using System.Collections;
using System.Collections.Generic;

namespace PelreRex.Controls
{
    public interface ITreeModel
    {
        /// <summary>
        /// Lists the items under parent; HasChildren decides whether it is expandable.
        /// </summary>
        IEnumerable GetChildren(object parent);
        ///<summary>
        /// Returns true if the given item has any children and therefore should be expandable
        ///</summary>
        bool HasChildren(object parent);
    }
}
