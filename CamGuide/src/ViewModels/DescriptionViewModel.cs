using Prism.Events;
using Prism.Mvvm;
using System.Linq;
using UI.Core.Events;
using velvaLix;

namespace CamGuide.ViewModels
{
    /// <summary>
    /// The description pane: the parameter that a feature view selected (SelectFeatureEvent), with
    /// the range of its type: minimum to maximum for numbers, the entries of an enumeration.
    /// </summary>
    public class DescriptionViewModel : BindableBase
    {
        private SolmetorParam _param;
        private string _range;

        public SolmetorParam Param
        {
            get { return _param; }
            set { SetProperty(ref _param, value); }
        }

        public string Range
        {
            get { return _range; }
            set { SetProperty(ref _range, value); }
        }

        public DescriptionViewModel(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<SelectFeatureEvent>().Subscribe(Show);
        }

        /// <summary>A cleared selection (null) empties the pane.</summary>
        private void Show(SolmetorParam param)
        {
            Param = param;
            switch (param?.Type)
            {
                case ParamType.Integer:
                    Range = $"{param.Min} ~ {param.Max} (step {param.Inc})";
                    break;
                case ParamType.Float:
                    Range = $"{param.MinF} ~ {param.MaxF}";
                    break;
                case ParamType.Enum:
                    Range = string.Join(", ", param.EnumEntries.Select(e => e.DisplayName));
                    break;
                default:
                    Range = null;
                    break;
            }
        }
    }
}
