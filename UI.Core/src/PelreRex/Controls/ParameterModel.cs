using System.Collections;
using velvaLix;

namespace PelreRex.Controls
{
    /// <summary>
    /// A parameter tree as an ITreeModel. A null parent stands for the root, so the root's
    /// children are the top-level rows.
    /// </summary>
    public class ParameterModel : ITreeModel
    {
        private readonly IParam _root;

        public ParameterModel(IParam root)
        {
            _root = root;
        }

        public IEnumerable GetChildren(object parent) => ((parent as IParam) ?? _root).Children;

        public bool HasChildren(object parent) => ((parent as IParam) ?? _root).HasChildren();
    }
}
