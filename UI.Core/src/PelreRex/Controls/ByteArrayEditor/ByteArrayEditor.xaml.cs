/*
 * Edits the elements of a bound array through a one-column DataTable, with handlers for a DataGrid
 * and a popup resize thumb. Reading DataTable builds a table from ArraySource, one row per
 * element, and hooks that table's RowChanged. An edited row is written back into the same array by
 * index, and ArraySource is then re-set through SetCurrentValue. An outside change of ArraySource
 * raises PropertyChanged for DataTable so a binding reads a fresh table;
 * isInsideArraySourceChanged suppresses that during the control's own write-back.
 */
namespace PelreRex.Controls.ByteArrayEditor
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Math = System.Math;

    public partial class ByteArrayEditor : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used for DataTable, which has no dependency property to announce its changes.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ByteArrayEditor), new PropertyMetadata(false));

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ByteArrayEditor), new PropertyMetadata(string.Empty));

        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty ArraySourceProperty = DependencyProperty.Register("ArraySource", typeof(IEnumerable), typeof(ByteArrayEditor), new PropertyMetadata(null, ArraySourceChanged));

        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat", typeof(DisplayFormat), typeof(ByteArrayEditor), new PropertyMetadata(DisplayFormat.Decimal));

        /// <summary>
        /// True only while DataTableRowChanged writes an edit back, so ArraySourceChanged does not
        /// ask bindings to rebuild the table being edited.
        /// </summary>
        private bool isInsideArraySourceChanged = false;

        public IEnumerable ArraySource
        {
            get { return (IEnumerable)GetValue(ArraySourceProperty); }
            // Bindings and SetValue skip this setter; ArraySourceChanged re-raises DataTable.
            set { SetValue(ArraySourceProperty, value); }
        }

        private static void ArraySourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ByteArrayEditor)d;
            if (!editor.isInsideArraySourceChanged)
            {
                editor.OnPropertyChanged("DataTable");
            }
        }

        public DisplayFormat DisplayFormat
        {
            get { return (DisplayFormat)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        /// <summary>
        /// Every read builds a new table. For byte[] {1, 2, 3} it has one Value column of type Byte
        /// and rows 1, 2 and 3 in array order, so each row index equals its array index. A null
        /// source throws ArgumentNullException, and a non-array IEnumerable such as a
        /// List&lt;byte&gt; reaches the final throw.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                if (ArraySource == null)
                {
                    throw new ArgumentNullException("ArraySource");
                }

                var sourceType = ArraySource.GetType();
                if (sourceType != null)
                {
                    if (sourceType.IsArray)
                    {
                        var elementType = sourceType.GetElementType();
                        var dataTable = new DataTable();
                        dataTable.Columns.Add("Value", elementType);

                        foreach (var item in ArraySource as Array)
                        {
                            dataTable.Rows.Add(new[] { item });
                        }

                        dataTable.RowChanged += DataTableRowChanged;
                        return dataTable;
                    }
                }

                throw new Exception("ArraySource is not array.");
            }
        }

        public ByteArrayEditor()
        {
            this.InitializeComponent();
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The thumb must sit directly in a Grid that is itself the popup's direct child; any
            // other layout ignores the drag.
            var grid = (sender as Thumb).Parent as Grid;
            if (grid != null)
            {
                var popup = grid.Parent as Popup;
                if (popup != null)
                {
                    // Adds the drag delta to the popup size, clamped below by its minimum. For
                    // example, Height 200 dragged by -250 gives Math.Max(MinHeight, -50), which is
                    // MinHeight.
                    popup.Height = Math.Max(popup.MinHeight, popup.Height + e.VerticalChange);
                    popup.Width = Math.Max(popup.MinWidth, popup.Width + e.HorizontalChange);
                }
            }
        }

        private void DataGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // The header is zero-based, so row 0 is labelled 0 and matches the index of the array
            // element it edits.
            e.Row.Header = e.Row.GetIndex();
        }

        private void DataTableRowChanged(object sender, DataRowChangeEventArgs e)
        {
            // The row's position in the sending table equals the element index because the table
            // was filled in array order; -1 means the row is no longer in the table.
            var index = (sender as DataTable).Rows.IndexOf(e.Row);
            if (index != -1)
            {
                dynamic byteSource = ArraySource;
                // Stores the edited cell into the array element at that index, changing the bound
                // array in place.
                byteSource[index] = e.Row["Value"];
                isInsideArraySourceChanged = true;
                // SetCurrentValue keeps a binding on ArraySource, which a local value would clear.
                SetCurrentValue(ArraySourceProperty, byteSource);
                isInsideArraySourceChanged = false;
            }
        }

        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Requests focus traversal onward from the grid, then selects row 0.
                dataGrid.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                dataGrid.SelectedIndex = 0;
            }
        }
    }
}
