/*
 * Shows a parameter tree in a two-column tree list, with names on the left and values on the
 * right, and lets the user browse and edit it with mouse and keyboard. Assigning ParameterModel or
 * ParamVisibility expands every node and re-applies the level filter to each node's SolmetorParam.
 * Editing is a per-parameter IsEditing flag: key, mouse and selection handlers switch it on and
 * off, and the key handler chooses its behaviour from it. The two column widths are kept as a
 * ratio of the scroll viewer's viewport and are derived again whenever the viewport or a width
 * changes. Each selection change rebuilds DescriptionDocument from SelectedParam.
 */
using velvaLix;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PelreRex.Controls
{
    /// <summary>
    /// PropertyGridControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PropertyGridControl : UserControl
    {
        #region 상수 / 열거형
        /// <summary>
        /// Subtracted from the scroll viewer's viewport width in ActualViewportWidth to leave a
        /// small gap beside the columns. It is also the value ActualViewportWidth reports before
        /// the scroll viewer has been found.
        /// </summary>
        private const double DefaultMargin = 4.0;
        /// <summary>
        /// Category attribute value shared by the attributed properties below, so they appear
        /// together in one group.
        /// </summary>
        private const string PropertyGridName = "PropertyGrid";
        #endregion // 상수 / 열거형

        #region 변수
        // 주기적으로 속성그리드에 뿌려주는데, 
        // 읽기전용 파라미터의 경우에는 값이 변할 수 있으므로 
        // 컬럼사이즈가 정수형이 되면서 흔들림이 발생해서 예외처리
        private bool _internalColumnWidthUpdate = false;

        //컬럼 너비 조절을 위한 스크롤 뷰어
        private ScrollViewer _scrollViewer = null;

        //컬럼 너비 조절을 위한 스크롤 바
        private ScrollBar _verticalScrollBar = null;
        #endregion //변수

        #region Dependency Properties
        #region DescriptionDocumentPropertyKey
        /// <summary>
        /// Read-only key, so only this class can set DescriptionDocument, through the private
        /// setter that ListViewSelectionChanged uses.
        /// </summary>
        private static readonly DependencyPropertyKey DescriptionDocumentPropertyKey =
            DependencyProperty.RegisterReadOnly("DescriptionDocument",
                                                typeof(FlowDocument),
                                                typeof(PropertyGridControl),
                                                new FrameworkPropertyMetadata(null));
        #endregion
        #region DescriptionDocumentProperty
        /// <summary>
        /// Public read-only side of the key above, so XAML bindings can read the generated
        /// description but can't replace it.
        /// </summary>
        public static readonly DependencyProperty DescriptionDocumentProperty =
            DescriptionDocumentPropertyKey.DependencyProperty;
        #endregion
        #region PropertyColumnRatioPropertyKey
        /// <summary>
        /// Fraction of the usable width given to the property column, kept between 0 and 1 by
        /// CalculatePropertyColumnRatio. The default of 0.5 splits the width evenly. Each change
        /// calls UpdateColumnsWidth, which rewrites both column widths from the new ratio.
        /// </summary>
        private static readonly DependencyPropertyKey PropertyColumnRatioPropertyKey =
            DependencyProperty.RegisterReadOnly("PropertyColumnRatio",
                                                typeof(double),
                                                typeof(PropertyGridControl),
                                                new FrameworkPropertyMetadata(0.5, new PropertyChangedCallback(OnPropertyColumnRatioChanged)));
        #endregion

        #region ValueColumnWidth
        /// <summary>
        /// NaN means "not set", and UserControlLoaded uses that to decide whether a width given
        /// before loading should become the ratio. A change from outside derives the ratio from
        /// what remains of the viewport once this width is taken away.
        /// </summary>
        public static readonly DependencyProperty ValueColumnWidthProperty =
            DependencyProperty.Register("ValueColumnWidth",
                                        typeof(double),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(double.NaN, OnValueColumnWidthChanged));
        #endregion //ValueColumnWidth

        #region PropertyColumnWidth
        /// <summary>
        /// Uses the same NaN convention as ValueColumnWidth. A change from outside turns this width
        /// directly into the ratio.
        /// </summary>
        public static readonly DependencyProperty PropertyColumnWidthProperty =
            DependencyProperty.Register("PropertyColumnWidth",
                                        typeof(double),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(double.NaN, OnPropertyColumnWidthChanged));
        #endregion //PropertyColumnWidth

        #region PropertyColumnRatioProperty
        /// <summary>
        /// Public read-only side of the ratio key, so the ratio can be read or bound but not set
        /// from outside the class.
        /// </summary>
        public static readonly DependencyProperty PropertyColumnRatioProperty =
            PropertyColumnRatioPropertyKey.DependencyProperty;
        #endregion
        #region ParamTreeProperty
        //트리 모델프로퍼티
        public static readonly DependencyProperty ParameterModelProperty =
            DependencyProperty.Register("ParameterModel",
                                        typeof(ParameterModel),
                                        typeof(PropertyGridControl),
                                        new FrameworkPropertyMetadata(OnPropertyChanged));
        #endregion
        #region ErrorDescriptionProperty
        /// <summary>
        /// Its change callback writes the new value straight back through the ErrorDescription
        /// setter.
        /// </summary>
        public static readonly DependencyProperty ErrorDescriptionProperty =
            DependencyProperty.Register("ErrorDescription",
                                        typeof(string),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(string.Empty, OnErrorDescriptionChanged));
        #endregion
        #region ShowDescriptionProperty
        public static readonly DependencyProperty ShowDescriptionProperty =
            DependencyProperty.Register("ShowDescription",
                                        typeof(bool),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(true));
        #endregion
        #region ShowErrorDescriptionProperty
        public static readonly DependencyProperty ShowErrorDescriptionProperty =
            DependencyProperty.Register("ShowErrorDescription",
                                        typeof(bool),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(true));
        #endregion
        #region DescriptionHeightProperty
        /// <summary>
        /// The default is cast to double so that the metadata default has the same type as the
        /// property, which WPF requires when registering it.
        /// </summary>
        public static readonly DependencyProperty DescriptionHeightProperty =
            DependencyProperty.Register("DescriptionHeight",
                                        typeof(double),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata((double)145));
        #endregion
        #region DescriptionTabIndexProperty
        /// <summary>
        /// ListViewItemPreviewMouseLeftButtonDown resets this to 0 on every row click.
        /// </summary>
        public static readonly DependencyProperty DescriptionTabIndexProperty =
            DependencyProperty.Register("DescriptionTabIndex",
                                        typeof(int),
                                        typeof(PropertyGridControl),
                                        new PropertyMetadata(0));
        #endregion
        #region SelectedParamProperty
        /// <summary>
        /// Binds two-way by default, so a binding on it both reads and writes without declaring a
        /// mode. CreateDescriptionDocument, PropertyBorderPreviewMouseLeftButtonDown and
        /// VerticalScrollBarPreviewMouseDown read it.
        /// </summary>
        public static readonly DependencyProperty SelectedParamProperty =
            DependencyProperty.Register("SelectedParam",
                                        typeof(SolmetorParam),
                                        typeof(PropertyGridControl),
                                        new FrameworkPropertyMetadata(null) { BindsTwoWayByDefault = true });
        #endregion
        #region ParamVisibilityProperty        
        /// <summary>
        /// Defaults to Guru, the widest level. A change runs the same static callback as
        /// ParameterModel, which re-expands the tree and filters it again without assigning a new
        /// model.
        /// </summary>
        public static readonly DependencyProperty ParamVisibilityProperty =
                    DependencyProperty.Register("ParamVisibility",
                                                typeof(Visibilitys),
                                                typeof(PropertyGridControl),
                                                new FrameworkPropertyMetadata(Visibilitys.Guru, OnPropertyChanged));

        #endregion
        #endregion //Dependency Properties

        #region Properties
        #region ParameterModel
        /// <summary>
        /// 프로퍼티 그리드에 보여질 VelvaLix Parameter System Tree Object
        /// </summary>
        [Category(PropertyGridName), Description("프로퍼티 그리드 트리 모델")]
        public ParameterModel ParameterModel
        {
            get { return (ParameterModel)GetValue(ParameterModelProperty); }
            set { SetValue(ParameterModelProperty, value); }
        }
        #endregion ParamTree

        #region DescriptionTabIndex
        [Category(PropertyGridName), Description("디스크립션 탭의 인덱스")]
        public int DescriptionTabIndex
        {
            get { return (int)GetValue(DescriptionTabIndexProperty); }
            set { SetValue(DescriptionTabIndexProperty, value); }
        }
        #endregion
        #region ErrorDescription
        [Category(PropertyGridName), Description("오류 디스크립션에 표시되는 오류 문자열")]
        public string ErrorDescription
        {
            get { return (string)GetValue(ErrorDescriptionProperty); }
            set { SetValue(ErrorDescriptionProperty, value); }
        }
        #endregion
        #region ShowDescription
        [Category(PropertyGridName), Description("디스크립션 보이기 여부")]
        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }
        #endregion
        #region ShowErrorDescription
        [Category(PropertyGridName), Description("오류 디스크립션 보이기 여부")]
        public bool ShowErrorDescription
        {
            get { return (bool)GetValue(ShowErrorDescriptionProperty); }
            set { SetValue(ShowErrorDescriptionProperty, value); }
        }
        #endregion
        #region DescriptionHeight
        [Category(PropertyGridName), Description("디스크립션 창의 높이")]
        public double DescriptionHeight
        {
            get { return (double)GetValue(DescriptionHeightProperty); }
            set { SetValue(DescriptionHeightProperty, value); }
        }
        #endregion
        #region PropertyColumnWidth
        [Category(PropertyGridName), Description("Property 열 너비")]
        public double PropertyColumnWidth
        {
            get { return (double)GetValue(PropertyColumnWidthProperty); }
            set { SetValue(PropertyColumnWidthProperty, value); }
        }
        #endregion //PropertyColumnWidth

        #region ValueColumnWidth
        [Category(PropertyGridName), Description("Value 열 너비")]
        public double ValueColumnWidth
        {
            get { return (double)GetValue(ValueColumnWidthProperty); }
            set { SetValue(ValueColumnWidthProperty, value); }
        }
        #endregion // ValueColumnWidth

        #region SelectedParameterSet
        //현재 파라메터 셋
        public SolmetorParam SelectedParam
        {
            get { return (SolmetorParam)GetValue(SelectedParamProperty); }
            set { SetValue(SelectedParamProperty, value); }
        }
        #endregion

        #region ParameterVisibility
        //멘토 상태
        public Visibilitys ParamVisibility
        {
            get { return (Visibilitys)GetValue(ParamVisibilityProperty); }
            set { SetValue(ParamVisibilityProperty, value); }
        }
        #endregion
        #region DescriptionDocument
        /// <summary>
        /// Null while nothing is selected, because CreateDescriptionDocument returns null when
        /// SelectedParam is null.
        /// </summary>
        public FlowDocument DescriptionDocument
        {
            get { return (FlowDocument)GetValue(DescriptionDocumentProperty); }
            private set { SetValue(DescriptionDocumentPropertyKey, value); }
        }
        #endregion
        #region PropertyColumnRatio
        /// <summary>
        /// The setter is private, so the ratio changes only through CalculatePropertyColumnRatio.
        /// </summary>
        public double PropertyColumnRatio
        {
            get { return (double)GetValue(PropertyColumnRatioProperty); }
            private set { SetValue(PropertyColumnRatioPropertyKey, value); }
        }
        #endregion
        #region ActualViewportWidth
        public double ActualViewportWidth
        {
            get
            {
                // For example, a viewport of 404 gives 400. Without a scroll viewer this returns
                // DefaultMargin, so a ratio derived before loading divides by 4: a
                // PropertyColumnWidth of 100 set in markup gives 100 / 4 = 25, which is clamped to
                // a ratio of 1.
                return _scrollViewer == null ? DefaultMargin : _scrollViewer.ViewportWidth - DefaultMargin;
            }
        }
        #endregion
        #endregion //Properties

        #region Constructors
        public PropertyGridControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods / Override Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Keeps each node's visibility in step with its parameter's IsVisible through
            // OnVisibleChanged.
            _tree.TagPropertyChanged += OnVisibleChanged;

            //Grid Columns Template Setting
            var gridView = _tree.View as GridView;

            // Headers are adjusted only for a GridView with at least two columns. Any other view
            // keeps its default margins.
            if (gridView != null)
            {
                GridViewColumnCollection coll = gridView.Columns;
                if (coll != null && coll.Count >= 2)
                {
                    GridViewColumnHeader column1 = coll[0].Header as GridViewColumnHeader;
                    if (column1 != null)
                    {
                        // Pulls the outer edges of the two headers outward by 2 units each, the
                        // first to the left and the second to the right.
                        column1.Margin = new Thickness(-2, 0, 0, 0);
                    }
                    GridViewColumnHeader column2 = coll[1].Header as GridViewColumnHeader;
                    if (column2 != null)
                    {
                        column2.Margin = new Thickness(0, 0, -2, 0);
                    }
                }
            }
        }
        /// <summary>
        ///트리의 모든 노드를 확장하는 메서드
        ///확장하지 않으면 사용자가 직접 하나씩 확장시켜줘야함
        /// </summary>
        public void ExpandAll()
        {
            // Starts from the top-level nodes, and the private overload recurses down from there.
            ExpandAll(_tree.Nodes);
        }

        /// <summary>
        /// 리스트에서 매개변수 전달받은 SolmetorParam 객체를 선택하는 메서드
        /// 선택 후 focus, scroll into view
        /// </summary>
        /// <param name="param">선택할 SolmetorParam 파라미터</param>
        /// <exception cref="Exception">트리에서 파라미터를 찾을 수 없을때</exception>
        public void SelectListViewItem(IParam param)
        {
            // Searches each top-level subtree in order and stops at the first match. On the way,
            // FindNode opens every ancestor on the path to the match.
            TreeNode node = null;

            foreach (TreeNode child in _tree.Nodes)
            {
                node = FindNode(child, param);

                if (node != null)
                {
                    break;
                }
            }

            if (node == null)
            {
                // A parameter that is not in the tree raises a plain Exception whose message
                // carries its ParamPath.
                throw new Exception(param.ParamPath + "을 찾을 수 없습니다.");
            }

            // The row is selected and focused first, then scrolled into view.
            SelectListViewItem(node);
            _tree.ScrollIntoView(node);
        }

        /// <summary>
        /// 매개변수 전달받은 인덱스에 해당하는 트리 아이템을 선택하는 메서드
        /// </summary>
        /// <param name="index">선택할 인덱스</param>
        public void SelectListViewItem(int index)
        {
            // Setting the index moves the selection. Focus follows only when the row's container
            // already exists; otherwise the row is selected but does not take keyboard focus.
            _tree.SelectedIndex = index;

            ListViewItem item = GetListViewItem(_tree.SelectedNode);

            item?.Focus();
        }

        /// <summary>
        /// 트리를 포커싱해주는 메서드
        /// </summary>
        /// <param name="item">포커싱할 트리 노드</param>
        public void SelectListViewItem(TreeNode item)
        {
            // Selects by node instead of by index. Focus follows the same container rule as the
            // index overload.
            _tree.SelectedItem = item;

            ListViewItem itemListView = GetListViewItem(_tree.SelectedNode);
            itemListView?.Focus();
        }
        #endregion

        #region Private Methods
        private void UpdateColumnsWidth()
        {
            // Until UserControlLoaded finds the scroll viewer nothing is written, so widths set in
            // markup stay as given.
            if (_scrollViewer != null)
            {
                // Raised around the two writes so that their change callbacks don't turn these
                // derived widths back into a new ratio.
                _internalColumnWidthUpdate = true;
                // Forces a layout pass so that ViewportWidth is current, for example after the
                // vertical scroll bar has just appeared.
                _scrollViewer.UpdateLayout();

                // Example: a viewport of 504 gives an ActualViewportWidth of 500, and a ratio of
                // 0.3 gives 150 here and 350 for the value column. The two widths therefore always
                // add up to the usable width.
                PropertyColumnWidth = ActualViewportWidth * PropertyColumnRatio;
                ValueColumnWidth = ActualViewportWidth - PropertyColumnWidth;

                _internalColumnWidthUpdate = false;
            }
        }

        /// <summary>
        /// 트리가 갱신될 때 트리의 속성을 설정하는 메서드
        /// </summary>
        /// <param name="name">트리의 이름</param>
        /// <param name="newValue">트리의 값</param>
        private void OnPropertyChanged(string name, object newValue)
        {
            switch (name)
            {
                // 이벤트로 받아온 속성명이 ParameterModel : 샘플에서 계속 보던 ParamModel
                // 멘토등급 변경되면 프로퍼티 적용하는 방식 자체를 나누지 않아도 되긴 한데, 트리구조를 다시 받아와 줘야함
                // 멘토 등급 변경될 때마다 구조를 다시 받아서 트리구조 재설정하는 게 비효율적이라서 이렇게 함
                case "ParameterModel":
                    // Expansion and filtering below work on the tree's nodes, so they run after
                    // the model has been assigned.
                    this._tree.Model = (ParameterModel)newValue;
                    this.ExpandAll();
                    this.SetVisibility();                    
                    break;
                case "ParamVisibility":
                    this.ExpandAll();
                    this.SetVisibility();
                    break;
            }
        }

        /// <summary>
        /// Levels are cumulative. Beginner shows only Beginner parameters, Expert adds Expert
        /// parameters, and Guru shows every parameter whose own IsVisible is true. Nodes whose Tag
        /// is not a SolmetorParam keep their previous visibility.
        /// </summary>
        private void SetVisibility()
        {

            // Any exception stops the pass and is swallowed. Nodes visited before it keep their
            // new visibility and the rest keep their old one.
            try
            {
                // With no model there are no nodes to filter.
                if (_tree.Model == null)
                    return;

                if (this.ParamVisibility == Visibilitys.Beginner)
                {
                    foreach (var child in this._tree.Root.AllChildren)
                    {
                        var param = child.Tag as SolmetorParam;

                        // A parameter is shown only when both its own flag and its level allow it.
                        // For example, an Expert parameter with IsVisible true stays hidden here.
                        if (param != null)
                            child.IsVisible = param.IsVisible && param.Visibility == Visibilitys.Beginner;
                    }
                }
                // 오퍼레이터 + 멘토 상태
                else if (this.ParamVisibility == Visibilitys.Expert)
                {
                    foreach (var child in this._tree.Root.AllChildren)
                    {
                        var param = child.Tag as SolmetorParam;

                        // Beginner and Expert parameters pass this check, while a Guru parameter
                        // stays hidden even when its own IsVisible is true.
                        if (param != null)
                            child.IsVisible = param.IsVisible && (param.Visibility == Visibilitys.Beginner ||
                                                            param.Visibility == Visibilitys.Expert);
                    }
                }
                // 오퍼레이터 + 멘토 + 구루 상태
                else if (this.ParamVisibility == Visibilitys.Guru)
                {
                    foreach (var child in this._tree.Root.AllChildren)
                    {
                        var param = child.Tag as SolmetorParam;

                        if (param != null)
                            child.IsVisible = param.IsVisible;
                    }
                }

                // Second pass: a node that has children but none visible is hidden, so groups
                // emptied by the level filter disappear. It runs after the level pass because it
                // reads the visibility that pass has just set.
                foreach (var child in this._tree.Root.AllChildren)
                {                    
                    if (child.HasChildren && child.VisibleChildrenCount < 1)
                        child.IsVisible = false;
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Opens every node, and recurses only into nodes that report children.
        /// </summary>
        private void ExpandAll(ReadOnlyCollection<TreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                node.IsExpanded = true;

                if (node.HasChildren)
                    ExpandAll(node.Nodes);
            }
        }
        private ListViewItem GetListViewItem(object item)
        {
            // Returns null until the generator has built the containers, for example right after
            // the items changed. Callers then skip focusing.
            if (_tree.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return _tree.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
        }
        /// <summary>
        /// Depth-first search: each child is tested, then its whole subtree, before the next
        /// sibling, so the first match in that order wins. Returns null when there is no match.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                    return (T)child;
                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }
        private TreeNode FindNode(TreeNode node, IParam searchParam)
        {
            // The cast gives null for tags that are not an IParam, and such nodes never match the
            // search through Equals.
            var param = node.Tag as IParam;

            if (searchParam.Equals(param))
            {
                return node;
            }
            else
            {
                if (node.HasChildren == false)
                    return null;

                TreeNode resultNode = null;
                foreach (TreeNode child in node.Nodes)
                {
                    resultNode = FindNode(child, searchParam);

                    if (resultNode != null)
                    {
                        // Opens a node only when it lies on the path to a match, so the found
                        // row's ancestors end up expanded and other branches keep their state.
                        node.IsExpanded = true;
                        break;
                    }
                }

                // Null when no child subtree held the parameter.
                return resultNode;
            }
        }
        #region KeyDown 스위칭 메서드
        /// <summary>
        /// Navigation Mode에서 KeyDown 이벤트 핸들러
        /// </summary>
        /// <param name="selectedNode"></param>
        /// <param name="e"></param>
        private void KeyDownOnNormalMode(TreeNode selectedNode, KeyEventArgs e)
        {
            // Handled by default. Cases that should fall through to the list's own key handling
            // reset the flag.
            e.Handled = true;
            switch (e.Key)
            {
                case Key.Return:
                    // On Return, a group row opens or closes and keeps focus on the same row,
                    // while a parameter row enters editing.
                    if (selectedNode.IsExpandable)
                    {
                        selectedNode.IsExpanded = !selectedNode.IsExpanded;
                        _tree.Focus();
                        // Reselects the current index so that its row container takes focus again.
                        SelectCurrentItem();
                        break;
                    }
                    SetEditingMode(selectedNode);
                    break;
                // From a group row, Tab only moves to the next row. From a parameter row, it moves
                // to the next row and puts that row into editing.
                case Key.Tab:
                    // 선택된 항목이 트리노드인 경우
                    if (selectedNode.IsExpandable)
                    {
                        SelectNextItem();
                        break;
                    }

                    SelectNextItem();
                    SetEditingMode(_tree.SelectedNode);

                    break;
                case Key.Right:
                    // 파라미터가 아닌경우 확장처리                
                    if (selectedNode.IsExpandable)
                    {
                        // Left unhandled so the list's own handling of the Right key applies to
                        // the group row.
                        e.Handled = false;
                        break;
                    }
                    SetEditingMode(selectedNode);
                    break;
                case Key.Down:
                    // Up and Down wrap around at both ends; see SelectNextItem and
                    // SelectPreviousItem.
                    SelectNextItem();
                    break;
                case Key.Up:
                    SelectPreviousItem();
                    break;
                default:
                    // Left and any other key reach the list unhandled.
                    e.Handled = false;
                    break;
            }
        }

        // 편집 모드일 때 (파라미터가 선택된 상태)
        private void KeyDownOnEditingMode(TreeNode selectedNode, KeyEventArgs e)
        {
            // Handled by default, as in normal mode. The arrow-key branch and the default case
            // hand the key back when it doesn't concern the editor.
            e.Handled = true;

            switch (e.Key)
            {
                case Key.Tab:
                case Key.Return:
                    // OriginalSource is the focused element inside the row's editor, and its type
                    // shows which kind of editor is active.
                    var element = e.OriginalSource as UIElement;
                    var param = selectedNode.Tag as SolmetorParam;

                    // enum 타입의 파라미터인 경우
                    if (element is ComboBoxItem)
                    {
                        var cbi = element as ComboBoxItem;
                        
                        // Commits the highlighted combo box entry's EnumValue to the parameter, so
                        // Return or Tab on an open list picks that entry.
                        param.EnumIntValue = (cbi.Content as EnumEntry).EnumValue;
                    }
                    // Action 또는 Command 타입의 파라미터인 경우
                    else if (element is Button)
                    {
                        var button = element as Button;

                        // Raises Click as a mouse click would, so the button's own Click handler
                        // runs.
                        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, button));
                    }
                    // Editing ends in this case whatever the editor kind, after any commit above.
                    param.IsEditing = false;

                    // 누른 키에 따라 포커스 재설정
                    if (e.Key == Key.Return)
                    {
                        // Return stays on the same row. Tab goes on to the next row and starts
                        // editing it, so values can be filled in row after row.
                        SelectCurrentItem();
                    }
                    else
                    {
                        SelectNextItem();
                        SetEditingMode(_tree.SelectedNode);    //다음 아이템으로 편집모드로 진입합니다.
                    }
                    break;

                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    var originalSource = e.OriginalSource as UIElement;
                    // bool 타입의 파라미터인 경우
                    if (originalSource is CheckBox)
                    {
                        // On a checkbox, every arrow key flips the value. Other editors receive
                        // the arrow key unhandled.
                        var boolparam = selectedNode.Tag as IBooleanParam;
                        boolparam.BoolValue = !boolparam.BoolValue;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// 편집모드로 전환하는 메서드
        /// </summary>
        /// <param name="editNode"></param>
        private void SetEditingMode(TreeNode editNode)
        {
            // The row's Tag must be a SolmetorParam. IsEditing is set before the container is
            // looked up.
            var param = editNode.Tag as SolmetorParam;
            param.IsEditing = true;

            // Looks up the row's container so that the editor inside it can be focused.
            var container = GetListViewItem(editNode);
            // 파라미터가 Action이거나 Representation이 Command, Enumeration이면 버튼에 포커스

            if (param.Type == ParamType.Command || param.Type == ParamType.Enum)
            {
                // A command's editor is a button, an enumeration's a combo box.
                ((Control)FindVisualChild<Button>(container) ?? FindVisualChild<ComboBox>(container)).Focus();
            }
        }

        /// <summary>
        /// 현재 선택된 인덱스 선택
        /// </summary>
        private void SelectCurrentItem()
        {
            // Re-runs selection on the same index only so that its container takes focus again.
            SelectListViewItem(_tree.SelectedIndex);
        }

        /// <summary>
        /// 이전 아이템 선택
        /// </summary>
        private void SelectPreviousItem()
        {
            // Example: at index 0 with 7 rows, -1 wraps to index 6, the last row. With nothing
            // selected SelectedIndex is -1, so -2 also wraps to the last row.
            int newIndex = _tree.SelectedIndex - 1;

            if (newIndex < 0)
                newIndex = _tree.Rows.Count - 1;

            SelectListViewItem(newIndex);
        }

        /// <summary>
        /// 다음 아이템 선택
        /// 선택된 인덱스의 행 수로 나누어줌
        /// </summary>
        private void SelectNextItem()
        {
            // Example: at index 6 of 7 rows, (6 + 1) % 7 = 0 wraps to the first row. With nothing
            // selected, -1 + 1 gives 0.
            int newIndex = (_tree.SelectedIndex + 1) % _tree.Rows.Count;

            SelectListViewItem(newIndex);
        }
        private FlowDocument CreateDescriptionDocument()
        {
            // Null when nothing is selected, and DescriptionDocument then holds that null as it
            // is.
            if (SelectedParam == null)
                return null;

            var document = new FlowDocument();
            var param = SelectedParam;
            var paragraph = new Paragraph();
            var run = new Run(param.Name + "\n");

            // The document is one paragraph: the name at size 18, a bold coloured label with the
            // description, then lines for the name, the type and the access mode.
            run.FontSize = 18;

            paragraph.Inlines.Add(run);
            run = new Run("Description : ");
            run.FontSize = 15;
            run.Foreground = new SolidColorBrush(Color.FromRgb(0, 147, 212));
            run.FontWeight = FontWeights.Bold;
            paragraph.Inlines.Add(run);
            run = new Run(param.Description + "\n\n");
            paragraph.Inlines.Add(run);
            run = new Run(" · Property Name : " + param.Name + "\n");
            paragraph.Inlines.Add(run);            
            // The type is written through interpolation, so the line shows the ParamType value's
            // ToString text.
            run = new Run($" · Property Type : {param.Type}\n");
            paragraph.Inlines.Add(run);

            // Access modes other than the three listed leave this empty, so that line ends right
            // after its label.
            string accessMode = string.Empty;
            switch (param.AccessMode)
            {
                case AccessMode.ReadOnly:
                    accessMode = "[RO] Read Only";
                    break;
                case AccessMode.WriteOnly:
                    accessMode = "[WO] Write Only";
                    break;
                case AccessMode.ReadWrite:
                    accessMode = "[RW] Read and Write";
                    break;
            }

            run = new Run(" · Access Mode : " + accessMode);
            paragraph.Inlines.Add(run);

            document.Blocks.Add(paragraph);

            return document;
        }
        private void DisableValueColumnResize()
        {
            // Expects a GridView with at least two columns whose second header is a
            // GridViewColumnHeader. The grip is found by name in that header's template and
            // disabled, so the value column can't be dragged by its own grip and keeps the
            // remainder set by UpdateColumnsWidth.
            var headerValueName = (GridViewColumnHeader)((GridView)_tree.View).Columns[1].Header;
            var thumb = headerValueName.Template.FindName("PART_HeaderGripper", headerValueName) as Thumb;
            if (thumb != null)
                thumb.IsEnabled = false;
        }
        private void CalculatePropertyColumnRatio(double width)
        {
            // Example: a width of 100 with an ActualViewportWidth of 400 gives 0.25. A width of
            // 500 gives 1.25, which is clamped to 1, and a negative width is clamped to 0.
            PropertyColumnRatio = Math.Min(1, Math.Max(0, (width / this.ActualViewportWidth)));
        }
        #endregion

        #region EventListener
        #region Property Changed Event
        /// <summary>
        /// 속성이 변경될 때 호출되는 메서드
        /// </summary>
        // 새 값을 입력받았을 때 파라미터 모델은 _tree에 할당해주고
        // 모두 확장해줌, 속성은 바르게 설정해줌
        public static void OnPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            (dependencyObject as PropertyGridControl).OnPropertyChanged(e.Property.Name, e.NewValue);
        }
        #endregion

        #region UserControl Load / Unload Event
        /// <summary>
        /// UserControlLoaded Event Listener
        /// UserControl이 로드 됐을 때 창 및 트리에 이벤트 핸들러 설정 
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribes to the main window so that any click there can end editing through
            // WindowMouseDown. UserControlUnloaded removes the same handler.
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                window.MouseDown += WindowMouseDown;
            }

            //컬럼 너비 조절을 위한 스크롤 뷰어
            //스크롤바 자릿수가 달라질 때마다 컬럼사이즈 업데이트
            var grid = FindVisualChild<Grid>(_tree);
            // Takes the first Grid inside the tree, then the first ScrollViewer inside that Grid,
            // both found depth-first. Its ScrollChanged event keeps the columns sized when the
            // viewport width changes.
            _scrollViewer = FindVisualChild<ScrollViewer>(grid);
            _scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            // The vertical scroll bar is found by its template part name in the Grid's name scope.
            // Clicking it ends editing.
            _verticalScrollBar = grid.FindName("PART_VerticalScrollBar") as ScrollBar;
            _verticalScrollBar.PreviewMouseDown += VerticalScrollBarPreviewMouseDown;

            DisableValueColumnResize();


            // When neither width is set, the columns are laid out from the current ratio, which is
            // 0.5 unless something has changed it.
            if (double.IsNaN(PropertyColumnWidth) && double.IsNaN(ValueColumnWidth))
            {
                UpdateColumnsWidth();
                return;
            }

            // A width set before loading was turned into a ratio against the fallback width of
            // DefaultMargin, so it is converted again now that the viewport is real. Example: a
            // PropertyColumnWidth of 100 in markup had given a ratio of 1; with a 400 viewport it
            // becomes 0.25, and the ratio callback then rewrites the columns as 100 and 300.
            if (!double.IsNaN(PropertyColumnWidth))
            {
                CalculatePropertyColumnRatio(PropertyColumnWidth);
            }

            // Converts the value width into the matching property-column ratio. When the check
            // above has already changed the ratio, ValueColumnWidth holds the width just derived
            // from it, so this step leaves the ratio as it is.
            if (!double.IsNaN(ValueColumnWidth))
            {
                CalculatePropertyColumnRatio(this.ActualViewportWidth - ValueColumnWidth);
            }
        }

        /// <summary>
        /// 사용자 컨트롤의 크기가 변경됐을 때 호출되는 메서드
        /// 컬럼 리사이즈 기능을 사용하려면 이벤트 핸들러를 연결해줘야 함
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a width change matters here, because the two columns split the width.
            if (e.WidthChanged)
            {
                UpdateColumnsWidth();
            }
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The viewport width can change without the control resizing, for example when the
            // vertical scroll bar appears or disappears, so that case is handled here.
            if (e.ViewportWidthChange != 0)
            {
                UpdateColumnsWidth();
            }
        }

        /// <summary>
        /// UserControlUnloaded Event Listener
        /// UserControl이 Unload 됐을 때 창 및 트리에 이벤트 핸들러를 삭제
        /// </summary>
        private void UserControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handlers that UserControlLoaded added. The null checks cover an unload
            // that happens before those lookups succeeded.
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                window.MouseDown -= WindowMouseDown;
            }
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }
            if (_verticalScrollBar != null)
            {
                _verticalScrollBar.PreviewMouseDown -= VerticalScrollBarPreviewMouseDown;
            }
        }
        #endregion

        #region MouseDown / PreviewvMouseLeftButtonDown Event
        /// <summary>
        /// 트리에서 속성을 선택하거나(선택해제) 마우스를 통해 다른 곳을 클릭했을 때 윈도우에서 실행되는 이벤트 핸들러
        /// </summary>
        public void WindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 현재 선택된 아이템
            TreeNode selectedNode = _tree.SelectedItem as TreeNode;

            if (selectedNode != null)
            {
                var param = selectedNode.Tag as SolmetorParam;

                // This assumes every selected node carries a SolmetorParam. The main-window handler
                // ends editing on any click, including clicks inside this control.
                if (param.IsEditing)
                {
                    param.IsEditing = false;
                }
            }
        }

        /// <summary>
        /// ListView의 빈 곳을 클릭했을 때 실행되는 이벤트 핸들러 
        /// </summary>
        private void ListViewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 현재 선택된 아이템
            TreeNode selectedNode = _tree.SelectedItem as TreeNode;

            // The click is marked handled only when a row is selected, so in that case it goes no
            // further.
            if (selectedNode != null)
            {
                var param = selectedNode.Tag as SolmetorParam;

                if (param.IsEditing)
                {
                    param.IsEditing = false;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// 왼쪽의 속성명 부분을 누르면 동작하는 마우스 왼쪽 버튼 PreviewDown 이벤트 핸들러
        /// </summary>
        private void PropertyBorderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var param = (sender as FrameworkElement)?.Tag as SolmetorParam;

            // Ends editing only when the clicked row's parameter is the selected one and is being
            // edited. Clicks on other rows' name cells change nothing here.
            if (param != null && param.Equals(SelectedParam) && param.IsEditing)
            {
                param.IsEditing = false;
            }
        }

        /// <summary>
        /// 오른쪽의 데이터 부분을 누르면 발생하는 마우스 왼쪽 버튼 PreviewDown 이벤트 핸들러
        /// </summary>
        private void DataBorderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var param = (sender as FrameworkElement)?.Tag as SolmetorParam;

            if (param != null)
            {
                // 편집 상태일 때는 선택 건드리지 않고 종료
                if (param.IsEditing)
                    return;

                // Finds the node whose Tag equals the clicked parameter, selects it, and then
                // starts editing, so one click on a value cell both selects the row and opens its
                // editor. IsEditing is set after selecting because the selection change ends
                // editing on the row being left.
                foreach (TreeNode node in _tree.Items)
                {
                    if ((node.Tag as SolmetorParam).Equals(param))
                    {
                        SelectListViewItem(node);
                        param.IsEditing = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 세로 스크롤바를 눌렀을 때 선택된 파라미터가 편집 상태라면 편집 상태를 해제하는 이벤트 핸들러
        /// </summary>
        private void VerticalScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the vertical scroll bar ends editing of the selected parameter before the
            // list scrolls.
            if (SelectedParam != null && SelectedParam.IsEditing)
            {
                SelectedParam.IsEditing = false;
            }
        }
        #endregion


        /// <summary>
        /// 트리 아이템이 선택됐을 때 발생하는 이벤트 핸들러
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each row leaving the selection stops editing, so an editor doesn't stay open on a
            // row that is no longer selected.
            foreach (var node in e.RemovedItems)
            {
                // 속성이나 데이터창을 눌렀을 때 파라미터의 편집 상태를 취소
                if (node is TreeNode)
                {
                    var param = (node as TreeNode).Tag as SolmetorParam;
                    if (param.IsEditing)
                    {
                        param.IsEditing = false;
                    }
                }
            }
            // Rebuilt on each selection change from SelectedParam, and null when SelectedParam is
            // null.
            DescriptionDocument = CreateDescriptionDocument();
        }
        /// <summary>
        /// Runs the command of the row whose Execute button was clicked.
        /// </summary>
        private void CommandButtonClick(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as ICommandParam)?.Execute();
        }

        /// <summary>
        /// 트리 아이템을 클릭했을 때 발생하는 이벤트 핸들러
        /// </summary>
        private void ListViewItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Switches the description area back to tab index 0 on every row click.
            DescriptionTabIndex = 0;
        }

        #region KeyDown 제어 메서드 (스위칭)
        private void PropertyGridControlKeyDown(object sender, KeyEventArgs e)
        {
            // Only these six keys are steered by the control. Any other key passes through
            // untouched.
            Key[] keys = { Key.Up, Key.Down, Key.Left, Key.Right, Key.Tab, Key.Return };

            if (Array.Exists(keys, key => key == e.Key) == false)
                return;

            // With nothing selected, any of these keys selects the first row instead of acting on
            // it.
            if (_tree.SelectedItem == null)
            {
                e.Handled = true;
                SelectListViewItem(0);
                return;
            }

            // The selected node's Tag must be a SolmetorParam, and its IsEditing flag chooses
            // between the two key handlers.
            var param = _tree.SelectedNode.Tag as SolmetorParam;

            if (!param.IsEditing)
            {
                KeyDownOnNormalMode(_tree.SelectedNode, e);
                return;
            }

            KeyDownOnEditingMode(_tree.SelectedNode, e);
        }
        #endregion
        #region Error Description Changed 메서드
        /// <summary>
        /// Writes the new value back through the ErrorDescription setter as the control's local
        /// value.
        /// </summary>
        public static void OnErrorDescriptionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            (dependencyObject as PropertyGridControl).ErrorDescription = (string)e.NewValue;
        }
        #endregion

        #region Select Tree Item Visible Setting 메서드
        /// <summary>
        /// Copies the parameter's own IsVisible onto its node when that property changes, without
        /// the level check that SetVisibility applies.
        /// </summary>
        private void OnVisibleChanged(object sender, PropertyChangedEventArgs e)
        {
            var node = sender as TreeNode;

            if (node != null)
            {
                var param = node.Tag as SolmetorParam;
                // nameof(param.IsVisible) yields just "IsVisible", which is compared with the name
                // of the changed property.
                if (param != null && e.PropertyName == nameof(param.IsVisible))
                {
                    node.IsVisible = param.IsVisible;
                }
            }
        }
        #endregion

        #region 컬럼 사이즈 조절 관련 메서드
        /// <summary>
        /// Any ratio change, whether from a width or from loading, lays both columns out again from
        /// the new ratio.
        /// </summary>
        private static void OnPropertyColumnRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var propertyGridControl = d as PropertyGridControl;
            if (propertyGridControl != null)
            {
                propertyGridControl.UpdateColumnsWidth();
            }
        }

        private static void OnPropertyColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var propertyGridControl = d as PropertyGridControl;
            if (propertyGridControl != null)
            {
                if (e.NewValue is double newPropertyColumnWidth)
                {
                    // Widths written by UpdateColumnsWidth stop here, so a derived width doesn't
                    // feed back into the ratio it came from.
                    if (propertyGridControl._internalColumnWidthUpdate)
                        return;
                    propertyGridControl.CalculatePropertyColumnRatio(newPropertyColumnWidth);
                }
            }
        }

        private static void OnValueColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var propertyGridControl = d as PropertyGridControl;
            if (propertyGridControl != null)
            {
                if (e.NewValue is double newValueColumnWidth)
                {
                    if (propertyGridControl._internalColumnWidthUpdate)
                        return;
                    // Example: a value width of 100 in a 400 viewport gives a ratio of (400 - 100)
                    // / 400 = 0.75, so the property column becomes 300.
                    propertyGridControl.CalculatePropertyColumnRatio(propertyGridControl.ActualViewportWidth - newValueColumnWidth);
                }
            }
        }
        #endregion
        #endregion
    }
}
