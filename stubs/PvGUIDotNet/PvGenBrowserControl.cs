// Stand-in for PvGUIDotNet.PvGenBrowserControl, the camera SDK's Windows Forms parameter
// browser: only the members meltaNix's DeviceWindows uses.
using System;
using System.Globalization;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Lists the parameters of GenParameterArray up to the chosen Visibility, with their values.
    /// A value edited in the grid is written back to the parameter; a parameter update re-reads it.
    /// </summary>
    public class PvGenBrowserControl : UserControl
    {
        private readonly DataGridView _grid = new DataGridView();
        private PvGenParameterArray _array;
        private PvGenVisibility _visibility = PvGenVisibility.Beginner;
        private bool _filling;

        public PvGenBrowserControl()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.Columns.Add("Name", "Name");
            _grid.Columns.Add("Value", "Value");
            _grid.Columns[0].ReadOnly = true;
            _grid.CellValueChanged += OnCellValueChanged;
            Controls.Add(_grid);
        }

        public PvGenParameterArray GenParameterArray
        {
            get { return _array; }
            set { _array = value; Fill(); }
        }

        public PvGenVisibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; Fill(); }
        }

        private void Fill()
        {
            _filling = true;
            foreach (DataGridViewRow old in _grid.Rows)
            {
                ((PvGenParameter)old.Tag).OnParameterUpdate -= OnParameterUpdate;
            }
            _grid.Rows.Clear();
            if (_array != null)
            {
                for (uint i = 0; i < _array.Count; i++)
                {
                    PvGenParameter parameter = _array.Get(i);
                    if (parameter == null || !parameter.IsVisible(_visibility) || !parameter.IsAvailable)
                    {
                        continue;
                    }
                    int row = _grid.Rows.Add(parameter.DisplayName, ReadValue(parameter));
                    _grid.Rows[row].Tag = parameter;
                    _grid.Rows[row].Cells[1].ReadOnly = !parameter.IsWritable || parameter.Type == PvGenType.Command;
                    parameter.OnParameterUpdate += OnParameterUpdate;
                }
            }
            _filling = false;
        }

        private static string ReadValue(PvGenParameter parameter)
        {
            if (!parameter.IsReadable)
            {
                return "";
            }
            switch (parameter.Type)
            {
                case PvGenType.Integer: return ((PvGenInteger)parameter).Value.ToString(CultureInfo.InvariantCulture);
                case PvGenType.Float: return ((PvGenFloat)parameter).Value.ToString(CultureInfo.InvariantCulture);
                case PvGenType.Boolean: return ((PvGenBoolean)parameter).Value.ToString();
                case PvGenType.Enum: return ((PvGenEnum)parameter).ValueString;
                case PvGenType.String: return ((PvGenString)parameter).Value;
                default: return "";
            }
        }

        private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_filling || e.RowIndex < 0)
            {
                return;
            }
            var parameter = (PvGenParameter)_grid.Rows[e.RowIndex].Tag;
            string text = Convert.ToString(_grid.Rows[e.RowIndex].Cells[1].Value);
            try
            {
                switch (parameter.Type)
                {
                    case PvGenType.Integer: _array.SetIntegerValue(parameter.Name, long.Parse(text, CultureInfo.InvariantCulture)); break;
                    case PvGenType.Float: _array.SetFloatValue(parameter.Name, double.Parse(text, CultureInfo.InvariantCulture)); break;
                    case PvGenType.Boolean: _array.SetBooleanValue(parameter.Name, bool.Parse(text)); break;
                    case PvGenType.Enum: _array.SetEnumValue(parameter.Name, text); break;
                    case PvGenType.String: _array.SetStringValue(parameter.Name, text); break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is PvException)
            {
                MessageBox.Show(ex.Message, parameter.DisplayName);
            }
            ShowValue(e.RowIndex);
        }

        private void OnParameterUpdate(PvGenParameter aParameter)
        {
            if (IsHandleCreated)
            {
                BeginInvoke((Action)(() =>
                {
                    for (int row = 0; row < _grid.Rows.Count; row++)
                    {
                        if (_grid.Rows[row].Tag == aParameter) ShowValue(row);
                    }
                }));
            }
        }

        private void ShowValue(int row)
        {
            _filling = true;
            _grid.Rows[row].Cells[1].Value = ReadValue((PvGenParameter)_grid.Rows[row].Tag);
            _filling = false;
        }
    }
}
