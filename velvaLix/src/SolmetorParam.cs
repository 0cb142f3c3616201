/*
 * Represents one node in a tree of typed device parameters. A node's value is read from and
 * written to an ISolmetorPort, or, for a struct entry, packed into a slice of its parent Struct
 * node's byte array. Each typed accessor (IntValue, EnumStrValue, ArrayValue and so on) checks the
 * node's ParamType and access mode and then goes through the private Value property. Value's
 * getter refreshes the cached _value, and its setter writes the value back and invokes
 * ParameterChanged. Recursive helpers search the tree, clone it with visibility filtering, copy
 * values between matching trees and bind ports by name. View flags raise PropertyChanged so bound
 * views re-read values, and Refresh triggers that re-read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace velvaLix
{
    /// <summary>
    /// One class implements every typed parameter interface, so which accessors are legal is
    /// decided at run time by Type. A getter or setter for a different type throws
    /// InvalidOperationException instead of failing to compile.
    /// </summary>
    public class SolmetorParam : IParam, ICloneable, IIntParam,
                            IEnumParam, IBooleanParam, IFloatParam, IStringParam, ICommandParam,
                            IByteParam, IShortParam, IByteArrayParam, INotifyPropertyChanged
    {
        /// <summary>
        /// Children are kept in insertion order. AddChild sets each child's Parent, and ApplyParam
        /// relies on this order matching between two trees.
        /// </summary>
        private readonly List<IParam> children = new List<IParam>();
        /// <summary>
        /// This list is passed unchanged to ParameterChanged on each write through Value, so a
        /// handler learns which related parameters may need re-reading.
        /// </summary>
        private readonly List<IParam> dependencyParams = new List<IParam>();
        /// <summary>
        /// Change this only through IsEditing, which refuses true while the node is locked or
        /// read-only.
        /// </summary>
        private bool isEditing = false;
        private bool isLocked = false;
        /// <summary>
        /// When false, CanAccessPort skips port reads and writes, and the enum string getters
        /// return an empty string.
        /// </summary>
        private bool isAvailable = true;
        private bool isVisible = true;

        /// <summary>
        /// The cached value. Its boxed runtime type (long, double, int, string, byte[] and so on)
        /// comes from the constructor's conversion, and the enum accessors branch on whether it is
        /// an int or a string.
        /// </summary>
        private object _value;
        /// <summary>
        /// The long, double and byte range properties share min and max, and each getter unboxes to
        /// its own type. Reading MinF on a node whose min holds a boxed long throws
        /// InvalidCastException, and reading any of them before it is set throws
        /// NullReferenceException.
        /// </summary>
        private object min;
        private object max;
        private object inc;

        #region 멤버변수
        private object Value
        {
            get
            {
                // A struct entry takes its value from a slice of the parent's bytes, and other
                // nodes poll the port. Either way the result lands in _value. When no refresh
                // happens (no port, unavailable, WriteOnly), the old _value is returned.
                if (IsStructEntry)
                {
                    GetStructEntryProperty();
                }
                else
                {
                    GetProperty();
                }
                return _value;
            }

            set
            {
                // _value is stored first. For a Command struct entry, SetStructEntryProperty
                // returns early, so this assignment is what keeps the value.
                _value = value;
                if (IsStructEntry)
                {
                    SetStructEntryProperty(_value);
                }
                else
                {
                    SetProperty(_value);
                }

                // This runs after each write, including the constructor's own assignment, where
                // the delegate has not been assigned yet and nothing fires.
                ParameterChanged?.Invoke(this, DependencyParams);
            }
        }
        #endregion

        #region Interface IParam 구현
        /// <summary>
        /// AddChild assigns Parent. GetPath, GetRootParam and struct entries use it, the last to
        /// reach the byte array they live in.
        /// </summary>
        public IParam Parent { get; set; }
        public List<IParam> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// Node 이름, 초기화할때만 입력 가능
        /// </summary>
        public string Name { get; private set; }
        public ParamType Type { get; private set; }
        public AccessMode AccessMode { get; set; }
        public string Description { get; set; }
        public Visibilitys Visibility { get; set; }
        public string DisplayName { get; set; }
        public ParamRepresentation Representation { get; set; }
        public string ParamPath
        {
            // The path is rebuilt on each access by walking the Parent links, and every exception
            // message in this class uses it.
            get
            {
                return GetPath();
            }
        }
        public string PortName { get; set; }
        /// <summary>
        /// Set directly or by BindingPort. While it is null, reads and writes touch only _value.
        /// </summary>
        public ISolmetorPort Port { get; set; }
        /// <summary>
        /// Passed to the port on each get and set. CanAccessPort throws if a port is bound but this
        /// is null, and GetValue uses its CacheData to decide whether to poll.
        /// </summary>
        public CommParamInfo CommParamInfo { get; set; }
        public List<IParam> DependencyParams
        {
            get
            {
                return dependencyParams;
            }
        }

        /// <summary>
        /// This is a delegate property, not an event, so assigning it with = replaces any earlier
        /// handler.
        /// </summary>
        public ParameterChangedCallBack ParameterChanged { get; set; }

        /// <summary>
        /// StructEntry Node 여부
        /// </summary>
        public bool IsStructEntry
        {
            get
            {
                // Whether StructEntryInfo is present is the only thing that decides whether Value
                // uses the parent's bytes instead of the port.
                if (StructEntryInfo == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// StructEntry 정보
        /// </summary>
        public StructEntryInfo StructEntryInfo { get; set; }
        #endregion

        #region 사용자 함수
        /// <summary>
        /// 지정한 파라미터 데이터 타입과 일치하는지 확인
        /// </summary>
        protected void EnsureIntegerType()
        {
            // Each Ensure helper compares Type exactly, with no widening, so an Integer node
            // rejects ShortValue and a Short node rejects IntValue.
            if (Type != ParamType.Integer)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Integer 형식이 아닙니다.");
            }
        }

        protected void EnsureEnumType()
        {
            if (Type != ParamType.Enum)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Enum 형식이 아닙니다.");
            }
        }

        protected void EnsureWritable()
        {
            // Only ReadOnly is rejected, so WriteOnly nodes can be set. Setters call this before
            // touching Value, so a refused write leaves _value and the port unchanged.
            if (AccessMode == AccessMode.ReadOnly)
            {
                throw new InvalidOperationException(ParamPath + "는 AccessMode.ReadOnly 입니다.");
            }
        }

        protected void EnsureBooleanType()
        {
            if (Type != ParamType.Boolean)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Boolean 형식이 아닙니다.");
            }
        }

        protected void EnsureFloatType()
        {
            if (Type != ParamType.Float)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Float 형식이 아닙니다.");
            }
        }

        protected void EnsureStringType()
        {
            if (Type != ParamType.String)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.String 형식이 아닙니다.");
            }
        }

        protected void EnsureCommandType()
        {
            if (Type != ParamType.Command)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Command 형식이 아닙니다.");
            }
        }

        protected void EnsureByteType()
        {
            if (Type != ParamType.Byte)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Byte 형식이 아닙니다.");
            }
        }

        protected void EnsureShortType()
        {
            if (Type != ParamType.Short)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.Short 형식이 아닙니다.");
            }
        }

        protected void EnsureArrayType()
        {
            // Struct nodes also expose their raw bytes through ArrayValue. Struct entries rewrite
            // their parent through it.
            if (Type != ParamType.ByteArray && Type != ParamType.Struct)
            {
                throw new InvalidOperationException(ParamPath + "는 ParamType.ByteArray 또는 ParamType.Struct 형식이 아닙니다.");
            }
        }

        public long IntValue
        {
            get
            {
                EnsureIntegerType();
                // Reading Value may query the port. Convert.ToInt64 accepts any boxed integral
                // type, for example an int returned by a port.
                return Convert.ToInt64(Value);
            }

            set
            {
                // The order is writability check, then the Value write (port write and
                // ParameterChanged), then PropertyChanged for bindings.
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("IntValue");
            }
        }

        public long Min
        {
            get
            {
                return (long)min;
            }

            set
            {
                min = value;
                NotifyPropertyChanged("Min");
            }
        }

        public long Max
        {
            get
            {
                return (long)max;
            }

            set
            {
                max = value;
                NotifyPropertyChanged("Max");
            }
        }

        public long Inc
        {
            get
            {
                return (long)inc;
            }

            set
            {
                inc = value;
                NotifyPropertyChanged("Inc");
            }
        }

        public int EnumIntValue
        {
            get
            {
                EnsureEnumType();
                // This tests _value before Value refreshes it, so the form the constructor stored
                // decides the branch. A string is mapped to its entry's EnumValue; for example, a
                // stored "Continuous" whose entry has EnumValue 1 returns 1.
                if (_value is int)
                {
                    return (int)Value;
                }
                else
                {
                    return GetEnumEntryIntValue((string)Value);
                }
            }

            set
            {
                EnsureWritable();
                // A write keeps the stored form. An int node stores the number. A string node
                // stores the FeatureName of the entry whose EnumValue matches, and throws if no
                // entry matches.
                if (_value is int)
                {
                    Value = value;
                }
                else
                {
                    Value = GetEnumEntryStrValue(value);
                }

                // All three enum views derive from one stored value, so each enum write announces
                // all three.
                NotifyPropertyChanged("EnumIntValue");
                NotifyPropertyChanged("EnumStrValue");
                NotifyPropertyChanged("EnumDisplayName");
            }
        }

        public string EnumStrValue
        {
            get
            {
                EnsureEnumType();
                // An unavailable enum node shows an empty string without reading the port or
                // looking up entries.
                if (!isAvailable)
                {
                    return string.Empty;
                }
                if (_value is int)
                {
                    return GetEnumEntryStrValue((int)Value);
                }
                else
                {
                    return (string)Value;
                }
            }

            set
            {
                EnsureWritable();
                // A string node stores the given name without checking EnumEntries. An int node
                // converts it through an entry lookup, which throws for an unknown FeatureName.
                if (_value is string)
                {
                    Value = value;
                }
                else
                {
                    Value = GetEnumEntryIntValue(value);
                }

                NotifyPropertyChanged("EnumIntValue");
                NotifyPropertyChanged("EnumStrValue");
                NotifyPropertyChanged("EnumDisplayName");
            }
        }

        public string EnumDisplayName
        {
            get
            {
                EnsureEnumType();
                if (!isAvailable)
                {
                    return string.Empty;
                }
                // Display names are always resolved through EnumEntries, by EnumValue or by
                // FeatureName depending on the stored form.
                if (_value is int)
                {
                    return GetEnumEntryDisplayValue((int)Value);
                }
                else
                {
                    return GetEnumEntryDisplayValue((string)Value);
                }
            }

            set
            {
                EnsureWritable();
                // The display name is turned into its entry's FeatureName and stored as that
                // string, whichever form _value held before.
                Value = GetEnumEntryStrValueByDisplayName(value);
                NotifyPropertyChanged("EnumIntValue");
                NotifyPropertyChanged("EnumStrValue");
                NotifyPropertyChanged("EnumDisplayName");
            }
        }

        /// <summary>
        /// EnumEntries에서 조건을 만족하는 EnumEntry를 찾음
        /// </summary>
        private EnumEntry FindEnumEntry(Func<EnumEntry, bool> predicate, string notFoundMessage)
        {
            // This throws instead of returning null, both when no entries are registered and when
            // nothing matches. When several entries match, the first in list order wins.
            if (EnumEntries == null)
            {
                throw new InvalidOperationException(ParamPath + "에 등록된 EnumEntries가 없습니다.");
            }
            return EnumEntries.FirstOrDefault(predicate) ??
                throw new InvalidOperationException($"{ParamPath}에서 {notFoundMessage}에 해당하는 EnumEntry를 찾을 수 없습니다.");
        }

        private int GetEnumEntryIntValue(string featureName)
        {
            // The five lookups here differ only in the key compared and the field returned. All of
            // them use exact, case-sensitive equality.
            return FindEnumEntry(e => e.FeatureName == featureName,
                $"FeatureName '{featureName}'").EnumValue;
        }

        private string GetEnumEntryStrValue(int value)
        {
            return FindEnumEntry(e => e.EnumValue == value,
                $"EnumValue '{value}'").FeatureName;
        }

        private string GetEnumEntryStrValueByDisplayName(string displayName)
        {
            return FindEnumEntry(e => e.DisplayName == displayName,
                $"DisplayName '{displayName}'").FeatureName;
        }

        private string GetEnumEntryDisplayValue(int value)
        {
            return FindEnumEntry(e => e.EnumValue == value,
                $"EnumValue '{value}'").DisplayName;
        }

        private string GetEnumEntryDisplayValue(string featureName)
        {
            return FindEnumEntry(e => e.FeatureName == featureName,
                $"FeatureName '{featureName}'").DisplayName;
        }

        /// <summary>
        /// Needed for any conversion between int, FeatureName and DisplayName. Without it, only the
        /// stored form can be read.
        /// </summary>
        public IList<EnumEntry> EnumEntries { get; set; }

        public bool BoolValue
        {
            get
            {
                EnsureBooleanType();
                // This unboxes directly, so Value must hold a boxed bool; any other runtime type
                // throws InvalidCastException.
                return (bool)Value;
            }

            set
            {
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("BoolValue");
            }
        }

        public double FloatValue
        {
            get
            {
                EnsureFloatType();
                return (double)Value;
            }

            set
            {
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("FloatValue");
            }
        }

        public double MinF
        {
            get
            {
                return (double)min;
            }

            set
            {
                min = value;
                NotifyPropertyChanged("MinF");
            }
        }

        public double MaxF
        {
            get
            {
                return (double)max;
            }

            set
            {
                max = value;
                NotifyPropertyChanged("MaxF");
            }
        }

        public string StrValue
        {
            get
            {
                EnsureStringType();
                return (string)Value;
            }

            set
            {
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("StrValue");
            }
        }

        public void Execute()
        {
            // Re-sends the current command value through the Value setter, so the port gets a
            // write (if bound and available) and ParameterChanged fires. This method checks
            // neither Type nor AccessMode.
            Value = _value;
        }

        public int CommandValue
        {
            get
            {
                EnsureCommandType();
                // This reads the cache field directly rather than the port-refreshing Value, so it
                // reports the last value stored locally.
                return (int)_value;
            }
        }

        public byte ByteValue
        {
            get
            {
                EnsureByteType();
                // Convert.ToByte accepts other boxed integral types but throws OverflowException
                // outside 0 to 255.
                return Convert.ToByte(Value);
            }

            set
            {
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("ByteValue");
            }
        }

        public byte MinB
        {
            get
            {
                return (byte)min;
            }

            set
            {
                min = value;
                NotifyPropertyChanged("MinB");
            }
        }

        public byte MaxB
        {
            get
            {
                return (byte)max;
            }

            set
            {
                max = value;
                NotifyPropertyChanged("MaxB");
            }
        }

        public short ShortValue
        {
            get
            {
                EnsureShortType();
                // This unboxes directly, so the stored object must be a boxed short.
                return (short)Value;
            }

            set
            {
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("ShortValue");
            }
        }

        public byte[] ArrayValue
        {
            get
            {
                EnsureArrayType();
                // This returns the cached array object itself, not a copy. SetStructEntryProperty
                // clones the parent's bytes before editing them.
                return (byte[])Value;
            }

            set
            {
                // Type is checked before writability, so a node of the wrong type reports the type
                // error first.
                EnsureArrayType();
                EnsureWritable();
                Value = value;
                NotifyPropertyChanged("ArrayValue");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            // Handlers run synchronously on the calling thread before this returns.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region 생성자
        /// <summary>
        /// 데이터 구조의 Node 생성자
        /// </summary>
        /// <param name="Name">Node의 이름</param>
        /// <param name="Type">Node의 Type</param>
        public SolmetorParam(string Name, ParamType Type)
        {
            // This constructor leaves AccessMode, DisplayName and Description at their defaults.
            // Value = null goes through the setter, which with no Port and no StructEntryInfo only
            // clears _value.
            this.Name = Name;
            this.Type = Type;
            Value = null;
        }

        /// <summary>
        /// 데이터 구조의 Node 생성자
        /// </summary>
        /// <param name="Name">Node의 이름</param>
        /// <param name="Type">Node의 Type</param>
        /// <param name="Value">Node의 값</param>
        /// <param name="AccessMode">AccessMode</param>
        public SolmetorParam(string Name, ParamType Type, object Value, AccessMode AccessMode = velvaLix.AccessMode.ReadWrite)
        {
            // Only Category nodes may be created without an initial value. Every other type
            // rejects null before any field is set.
            if (Type != ParamType.Category)
            {
                if (Value == null)
                {
                    throw new Exception("Data 초기값을 입력해야 합니다.");
                }
            }

            // The defaults are display name equal to Name, an empty description and a plain value
            // representation. Callers override these after construction.
            this.Name = Name;
            DisplayName = Name;
            this.Type = Type;
            this.AccessMode = AccessMode;
            Description = string.Empty;
            Representation = ParamRepresentation.PureValue;

            try
            {
                // Here this.Value is the property and bare Value is the constructor argument. Each
                // case converts to the boxed type the getters unbox. For example, Integer with int
                // 5 stores a boxed long 5 and sets the range long.MinValue..long.MaxValue with Inc
                // 1.
                switch (this.Type)
                {
                    case ParamType.Category:
                        this.Value = null;
                        break;
                    case ParamType.Integer:
                        this.Value = Convert.ToInt64(Value);
                        Min = long.MinValue;
                        Max = long.MaxValue;
                        Inc = 1;
                        break;
                    case ParamType.Float:
                        this.Value = Convert.ToDouble(Value);
                        MinF = double.MinValue;
                        MaxF = double.MaxValue;
                        break;
                    case ParamType.String:
                        this.Value = Value.ToString();
                        break;
                    case ParamType.Command:
                        this.Value = Convert.ToInt32(Value);
                        break;
                    case ParamType.Enum:
                        // The argument is kept as is, so its runtime type (int or string) fixes
                        // which form the enum accessors use afterwards.
                        this.Value = Value;
                        break;
                    case ParamType.Boolean:
                        this.Value = Convert.ToBoolean(Value);
                        break;
                    case ParamType.Byte:
                        this.Value = Convert.ToByte(Value);
                        MinB = byte.MinValue;
                        MaxB = byte.MaxValue;
                        break;
                    case ParamType.Short:
                        this.Value = Convert.ToInt16(Value);
                        break;
                    case ParamType.ByteArray:
                        // The cast stores the caller's array by reference, so later changes to
                        // that array are visible here.
                        this.Value = (byte[])Value;
                        break;
                    case ParamType.Struct:
                        this.Value = (byte[])Value;
                        break;
                }
            }
            catch (Exception)
            {
                // Any conversion failure, such as FormatException, InvalidCastException or
                // OverflowException, is rethrown as a plain Exception naming the ParamType and the
                // argument's runtime type. The original exception is not attached.
                throw new Exception($"Data 초기값을 형식이 맞지 않습니다. [ParamType:{Type}][DataType:{Value.GetType()}]");
            }
        }
        #endregion

        #region 함수들
        public void AddChild(IParam param)
        {
            if (Type.Equals(ParamType.Struct))
            {
                // A Struct node's children must be struct entries, because their values live in
                // this node's bytes.
                if (!(param as SolmetorParam).IsStructEntry)
                {
                    throw new Exception("Struct파라미터의 Child는 StructMask를 설정해야 합니다.");
                }
            }

            // Parent is assigned before the child is added, so the child's ParamPath and struct
            // access resolve through this node at once.
            param.Parent = this;
            Children.Add(param);
        }

        public bool HasChildren()
        {
            if (Children.Count > 0)
                return true;

            return false;
        }

        public override string ToString()
        {
            return Name;
        }

        public List<IParam> GetContainsParamNodes(string paramName)
        {
            List<IParam> results = new List<IParam>();
            // This node is tested first, then its descendants in depth-first pre-order.
            AddContainsParamNode(this, paramName, results);

            return results;
        }

        public List<IParam> GetParamNodes(string ParamName)
        {
            List<IParam> results = new List<IParam>();
            AddParamNode(this, ParamName, results);

            return results;
        }

        public IParam GetParamNode(string ParamName)
        {
            // Returns the first node, this one included, whose Name equals ParamName exactly in
            // depth-first pre-order, or null.
            return FindParam(this, ParamName);
        }

        public List<IParam> GetValueParams()
        {
            List<IParam> results = new List<IParam>();
            // Collects this node and its descendants in pre-order. Category nodes are left out,
            // but the walk still descends into them.
            AddParamNodeExceptCategory(this, results);

            return results;
        }

        public IParam GetRootParam()
        {
            return GetRootParam(this);
        }

        public void BindingPort(ISolmetorPort Port, string PortName)
        {
            // Assigns Port to this node and every descendant whose PortName matches. Nodes with
            // another or a null PortName keep their current Port.
            Connect(this, Port, PortName);
        }

        public void ApplyParameterAllFromIParam(IParam SrcRoot)
        {
            // Copies values from a source tree with the same structure onto this tree.
            ApplyParam(SrcRoot, this);
        }

        /// <summary>
        /// 카메라에서 파라미터 값을 가지고 와서 다시 말랑하게 만들어줌
        /// </summary>
        public void Refresh()
        {
            // A WriteOnly node cannot be read back, so nothing is announced.
            if (AccessMode.Equals(AccessMode.WriteOnly))
            {
                return;
            }
            // PropertyChanged makes bound views call the typed getter again, and that getter
            // fetches from the port. Struct nodes instead pull their bytes at once with
            // GetProperty. Category and Command nodes raise nothing.
            switch (Type)
            {
                case ParamType.Boolean:
                    NotifyPropertyChanged("BoolValue");
                    break;
                case ParamType.Byte:
                    NotifyPropertyChanged("ByteValue");
                    break;
                case ParamType.ByteArray:
                    NotifyPropertyChanged("ArrayValue");
                    break;
                case ParamType.Enum:
                    NotifyPropertyChanged("EnumIntValue");
                    NotifyPropertyChanged("EnumStrValue");
                    NotifyPropertyChanged("EnumDisplayName");
                    break;
                case ParamType.Integer:
                    NotifyPropertyChanged("IntValue");
                    break;
                case ParamType.String:
                    NotifyPropertyChanged("StrValue");
                    break;
                case ParamType.Short:
                    NotifyPropertyChanged("ShortValue");
                    break;
                case ParamType.Float:
                    NotifyPropertyChanged("FloatValue");
                    break;
                case ParamType.Struct:
                    GetProperty();
                    break;
            }
        }

        /// <summary>
        /// 파라미터 데이터를 가져옴
        /// </summary>
        /// <returns>ParamType에 따른 object형식의 데이터를 리턴</returns>
        public object GetValue()
        {
            // Unlike the Value getter, this polls only when a port is bound and
            // CommParamInfo.CacheData is null, and otherwise returns the cached _value. Struct
            // entries read their parent's bytes through this method.
            if (Port != null)
            {
                // 캐시 데이터가 갱신되지 않은 경우일 경우 캐시데이터 갱신
                if (CommParamInfo != null && CommParamInfo.CacheData == null)
                {
                    GetProperty();
                }
            }
            return _value;
        }
        public object Clone()
        {
            // 순수 Clone은 모든 하위 파라미터를 포함한다.
            return CloneInternal(null);
        }
        public object Clone(Visibilitys childrenVisibilitys)
        {
            // Clone된 객체에 레벨에 맞지 않는 Child는 제외하고 Clone한다.
            return CloneInternal(childrenVisibilitys);
        }
        private object CloneInternal(Visibilitys? childrenVisibilitys)
        {
            // Each child is cloned completely, StructEntryInfo included, before AddChild sees it,
            // so a parent's struct check passes on the clone.
            SolmetorParam clone = CreateTypeSpecificClone();
            CopyCommonProperties(clone);
            CopyStructInfo(clone);
            CopyCommParamInfo(clone);
            CopyChildren(clone, childrenVisibilitys);
            return clone;
        }
        private SolmetorParam CreateTypeSpecificClone()
        {
            // Values are read through the typed getters, so cloning can query the port. Types not
            // listed here, Struct among them, throw NotSupportedException.
            switch (Type)
            {
                case ParamType.Category:
                    return new SolmetorParam(Name, Type, null, AccessMode);
                case ParamType.Integer:
                    return CreateIntegerClone();
                case ParamType.Float:
                    return CreateFloatClone();
                case ParamType.String:
                    return new SolmetorParam(Name, Type, StrValue, AccessMode);
                case ParamType.Command:
                    return new SolmetorParam(Name, Type, (int)Value, AccessMode);
                case ParamType.Enum:
                    return CreateEnumClone();
                case ParamType.Boolean:
                    return new SolmetorParam(Name, Type, BoolValue, AccessMode);
                case ParamType.Byte:
                    return CreateByteClone();
                case ParamType.Short:
                    return new SolmetorParam(Name, Type, ShortValue, AccessMode);
                case ParamType.ByteArray:
                    return new SolmetorParam(Name, Type, (byte[])ArrayValue.Clone(), AccessMode);
                default:
                    throw new NotSupportedException("지원하지 않는 ParamType: " + Type);
            }
        }
        private static T? TryGet<T>(Func<T> getter) where T : struct
        {
            try
            {
                // Any exception from the getter becomes null instead of propagating.
                return getter();
            }
            catch
            {
                return null;
            }
        }
        private SolmetorParam CreateIntegerClone()
        {
            // A long? boxes as either null or a plain long, so the constructor receives the same
            // kind of object IntValue returns.
            long? value = TryGet(() => IntValue);
            return new SolmetorParam(Name, Type, value, AccessMode)
            {
                Min = Min,
                Max = Max,
                Inc = Inc
            };
        }
        private SolmetorParam CreateFloatClone()
        {
            double? value = TryGet(() => FloatValue);
            return new SolmetorParam(Name, Type, value, AccessMode)
            {
                MinF = MinF,
                MaxF = MaxF
            };
        }
        private SolmetorParam CreateEnumClone()
        {
            // Keeps the stored form: a string value is cloned as its FeatureName and an int as its
            // number.
            object enumValue = Value is string ? EnumStrValue : EnumIntValue;
            SolmetorParam clone = new SolmetorParam(Name, Type, enumValue, AccessMode);
            if (EnumEntries != null)
            {
                List<EnumEntry> newEntries = new List<EnumEntry>();
                // Entries are rebuilt one by one, so the clone's list and entries are separate
                // objects from the source's.
                foreach (var e in EnumEntries)
                {
                    newEntries.Add(new EnumEntry(
                        e.EnumValue,
                        e.DisplayName,
                        e.FeatureName,
                        e.Description,
                        e.Visibility));
                }
                clone.EnumEntries = newEntries;
            }
            return clone;
        }
        private SolmetorParam CreateByteClone()
        {
            return new SolmetorParam(Name, Type, ByteValue, AccessMode)
            {
                MinB = MinB,
                MaxB = MaxB
            };
        }
        /// <summary>
        /// Port is assigned by reference, so the clone and the source talk to the same port.
        /// IsLocked is set before any children exist, and each child clone carries its own lock
        /// state.
        /// </summary>
        private void CopyCommonProperties(SolmetorParam clone)
        {
            clone.DisplayName = DisplayName;
            clone.Visibility = Visibility;
            clone.Description = Description;
            clone.Representation = Representation;
            clone.IsLocked = IsLocked;
            clone.IsAvailable = IsAvailable;
            clone.PortName = PortName;
            clone.Port = Port;
        }
        private void CopyStructInfo(SolmetorParam clone)
        {
            if (StructEntryInfo == null)
            {
                return;
            }
            // Only one bit layout is copied; when MBit is present it takes precedence over SBit.
            // New bit objects are created, so the clone shares none with the source.
            MultiBit? mbit = null;
            SingleBit? sbit = null;
            if (StructEntryInfo.MBit != null)
            {
                mbit = new MultiBit(
                    StructEntryInfo.MBit.LSB,
                    StructEntryInfo.MBit.MSB);
            }
            else if (StructEntryInfo.SBit != null)
            {
                sbit = new SingleBit(
                    StructEntryInfo.SBit.Bit);
            }
            clone.StructEntryInfo = new StructEntryInfo(
                StructEntryInfo.StartIndex,
                StructEntryInfo.Length,
                mbit,
                sbit);
        }
        private void CopyCommParamInfo(SolmetorParam clone)
        {
            if (CommParamInfo == null)
            {
                return;
            }
            MultiBit? mbit = null;
            SingleBit? sbit = null;
            if (CommParamInfo.MBit != null)
            {
                mbit = new MultiBit(
                    CommParamInfo.MBit.LSB,
                    CommParamInfo.MBit.MSB);
            }
            else if (CommParamInfo.SBit != null)
            {
                sbit = new SingleBit(
                    CommParamInfo.SBit.Bit);
            }
            clone.CommParamInfo = new CommParamInfo(
                CommParamInfo.Name,
                CommParamInfo.Type,
                CommParamInfo.Address,
                CommParamInfo.Length,
                mbit,
                sbit);
        }
        private void CopyChildren(SolmetorParam clone, Visibilitys? visibility)
        {
            // With no filter, every direct child is kept, but each is cloned with its own
            // Visibility as the filter, which trims deeper levels to that child's level. With a
            // filter, the same level applies at every depth.
            Children
                .Cast<SolmetorParam>()
                .Where(child =>
                    !visibility.HasValue ||
                    ShouldCloneChild(child, visibility.Value))
                .ToList()
                .ForEach(child =>
                    clone.AddChild(
                        child.Clone(
                            visibility ?? child.Visibility
                        ) as IParam
                    )
                );
        }
        private static bool ShouldCloneChild(
            SolmetorParam child,
            Visibilitys visibility)
        {
            // Beginner keeps only Beginner children and Expert keeps Beginner and Expert children;
            // any other level keeps all children. For example, filter Expert drops a child whose
            // Visibility is neither Beginner nor Expert.
            if (visibility == Visibilitys.Beginner)
            {
                return child.Visibility ==
                       Visibilitys.Beginner;
            }

            return visibility != Visibilitys.Expert ||
                   (child.Visibility == Visibilitys.Beginner ||
                    child.Visibility == Visibilitys.Expert);
        }
        /// <summary>
        /// Port 접근 가능 여부 확인
        /// </summary>
        /// <param name="allowWriteOnly">WriteOnly 허용 여부</param>
        /// <returns>Port 접근 가능 시 true</returns>
        /// <exception cref="InvalidOperationException">CommParamInfo가 없을 경우</exception>
        private bool CanAccessPort(bool allowWriteOnly)
        {
            // The checks run in this order: availability, WriteOnly (reads only), port presence,
            // then CommParamInfo. An unavailable or unbound node therefore never throws for a
            // missing CommParamInfo.
            if (!IsAvailable)
            {
                return false;
            }
            if (!allowWriteOnly && AccessMode == AccessMode.WriteOnly)
            {
                return false;
            }
            if (Port == null)
            {
                return false;
            }
            if (CommParamInfo == null)
            {
                throw new InvalidOperationException(
                    ParamPath + "의 CommParamInfo가 없습니다.");
            }
            return true;
        }
        private void SetProperty(object value)
        {
            // Writes are allowed for WriteOnly nodes. _value is updated whether or not the port
            // was reached, so an unbound node still keeps the new value locally.
            if (CanAccessPort(allowWriteOnly: true))
            {
                Port.SetValue(CommParamInfo, value);
            }
            _value = value;
        }

        private void GetProperty()
        {
            // When access is refused, the previous _value stays in place and is what Value
            // returns.
            if (!CanAccessPort(allowWriteOnly: false))
            {
                return;
            }
            _value = Port.GetValue(CommParamInfo);
        }

        /// <summary>
        /// 구조체 파라미터에서 사용할 마스크 바이트 배열 생성
        /// </summary>
        /// <param name="length">필드 바이트 길이</param>
        /// <param name="mask">비트 마스크 값</param>
        /// <returns>마스크 바이트 배열</returns>
        private static byte[] CreateMaskArray(int length, ulong mask)
        {
            // BitConverter emits machine byte order. On a little-endian machine, length 2 with
            // mask 0x0FF0 gives {0xF0, 0x0F}, lining up with field bytes where field[0] is the
            // lowest. The cast keeps only the low bits of the mask, and lengths other than 1, 2, 4
            // or 8 throw.
            return length switch
            {
                1 => BitConverter.GetBytes((byte)mask),
                2 => BitConverter.GetBytes((ushort)mask),
                4 => BitConverter.GetBytes((uint)mask),
                8 => BitConverter.GetBytes(mask),
                _ => throw new InvalidOperationException("지원하지 않는 StructEntry 길이입니다.")
            };
        }

        /// <summary>
        /// StructEntry에서 지원하는 타입인지 확인
        /// </summary>
        private void ValidateStructEntryType()
        {
            // Category and Struct have no byte encoding of their own, so they cannot be entries.
            if (Type == ParamType.Category || Type == ParamType.Struct)
            {
                throw new InvalidOperationException(
                    $"StructEntry의 Type은 {Type}를 지원하지 않습니다.");
            }
        }
        private void GetStructEntryProperty()
        {
            ValidateStructEntryType();
            // Reads the parent's bytes through GetValue, which may refresh the parent from its
            // port, then copies Length bytes from StartIndex. Array.Copy throws ArgumentException
            // if that slice runs past the end.
            byte[] struct_data = (byte[])(Parent as SolmetorParam).GetValue();
            byte[] field = new byte[StructEntryInfo.Length];
            Array.Copy(struct_data, StructEntryInfo.StartIndex, field, 0, field.Length);

            if (Type == ParamType.Float || Type == ParamType.String || Type == ParamType.ByteArray)
            {
                // ByteArray entries return the raw slice. Float and String entries are converted
                // by SolmetorParamUtil and are never masked.
                _value = Type == ParamType.ByteArray ? field : SolmetorParamUtil.ByteArrayToValue(field, Type);
            }
            else if (Type == ParamType.Command)
            {
                // Command entries have no stored field, so _value stays as last set.
                return;
            }
            else
            {
                // Mask가 있을 경우 마스킹
                if (StructEntryInfo.Mask != null)
                {
                    // Masking clears the bits outside the entry before shifting, so neighbouring
                    // bitfields in the same bytes do not leak into the value. For example, byte
                    // 0xEF with mask 0x30 becomes 0x20.
                    byte[] mask = CreateMaskArray(field.Length, Convert.ToUInt64(StructEntryInfo.Mask));

                    for (int i = 0; i < field.Length; i++)
                    {
                        field[i] = (byte)(field[i] & mask[i]);
                    }
                }
                _value = ConvertFieldToValue(field);
            }
        }
        private object ConvertFieldToValue(byte[] field)
        {
            // BitShift moves the masked bits down to bit 0.
            int bitShift = StructEntryInfo.BitShift;
            switch (Type)
            {
                case ParamType.Integer:
                case ParamType.Enum:
                    long int_val = 0;
                    // Bytes are assembled little-endian, with field[0] lowest. Example: field
                    // {0x34, 0x12} with BitShift 4 gives 0x1234 >> 4 = 0x123. The long holds
                    // 8-byte fields, and a 4-byte field keeps the sign of the int the writer
                    // stores. Integer is stored as a long and Enum as an int, as their getters
                    // expect.
                    for (int i = field.Length - 1; i >= 0; i--)
                    {
                        int_val |= (long)field[i] << (i * 8);
                    }
                    if (field.Length == 4)
                        int_val = (int)int_val;
                    return Type == ParamType.Enum ? (object)(int)(int_val >> bitShift) : int_val >> bitShift;
                case ParamType.Boolean:
                    // Only a single bit of the first byte is read. With BitShift 5, byte 0x20
                    // gives true.
                    return ((field[0] >> bitShift) & 1) != 0;
                case ParamType.Byte:
                    return (byte)(field[0] >> bitShift);
                case ParamType.Short:
                    short short_val = 0;
                    for (int i = field.Length - 1; i >= 0; i--)
                    {
                        // Same assembly as Integer for a 1- or 2-byte field. The result is a
                        // signed 16-bit value, so the right shift keeps its sign bit.
                        short_val |= (short)(field[i] << (i * 8));
                    }
                    return (short)(short_val >> bitShift);
                default:
                    throw new InvalidOperationException(
                        $"{Type}는 StructMask를 지원하지 않는 데이터 타입입니다.");
            }
        }

        private void SetStructEntryProperty(object value)
        {
            ValidateStructEntryType();
            // Works on a clone of the parent's bytes and writes the whole array back through the
            // parent's ArrayValue setter. The parent therefore checks its own type and
            // writability, writes to its port and fires its own notifications.
            byte[] struct_data = (byte[])((byte[])(Parent as SolmetorParam).GetValue()).Clone();

            if (Type == ParamType.Float || Type == ParamType.String || Type == ParamType.ByteArray)
            {
                // Float, String and ByteArray values are serialised by SolmetorParamUtil, and
                // exactly Length bytes are copied in without masking.
                Array.Copy(SolmetorParamUtil.ValueToByteArray(value, Type), 0, struct_data, StructEntryInfo.StartIndex, StructEntryInfo.Length);
                (Parent as SolmetorParam).ArrayValue = struct_data;
                _value = value;
            }
            else if (Type == ParamType.Command)
            {
                // A Command entry writes nothing to the parent.
                return;
            }
            else
            {
                // The current field bytes are extracted first, so bits outside the mask survive
                // the merge.
                byte[] field = new byte[StructEntryInfo.Length];
                // 해당 필드의 바이트 배열
                Array.Copy(struct_data, StructEntryInfo.StartIndex, field, 0, field.Length);

                // 필드값 변환
                ApplyValueToField(field, value);

                Array.Copy(field, 0, struct_data, StructEntryInfo.StartIndex, field.Length);

                (Parent as SolmetorParam).ArrayValue = struct_data;
                _value = value;
            }
        }
        /// <summary>
        /// 필드 데이터에 값 적용
        /// </summary>
        /// <param name="field">수정할 필드 바이트 배열</param>
        /// <param name="value">적용할 값</param>
        private void ApplyValueToField(byte[] field, object value)
        {
            // With a mask, the value (1 or 0 for a bool, otherwise Convert.ToInt64) is shifted
            // into place. Example: 1-byte field 0xFF, mask 0x30, BitShift 4, value 2 gives int_val
            // 0x20; clearing yields 0xCF and the OR yields 0xEF.
            if (StructEntryInfo.Mask != null)
            {
                long int_val;
                if (Type == ParamType.Boolean)
                {
                    int_val = ((bool)value) ? 1 : 0;
                }
                else
                {
                    int_val = Convert.ToInt64(value);
                }

                // 값을 비트 마스크 위치로 시프트
                int_val <<= StructEntryInfo.BitShift;
                // GetBytes(long) gives 8 bytes in machine order. Only the first field.Length bytes
                // are used, matching the mask bytes from CreateMaskArray.
                byte[] field_data = BitConverter.GetBytes(int_val);

                byte[] mask_data = CreateMaskArray(field.Length, Convert.ToUInt64(StructEntryInfo.Mask));

                // 해당 필드의 바이트 배열의 마스킹해야하는 비트 CLEAR
                for (int i = 0; i < field.Length; i++)
                {
                    // Clearing the masked bits first stops previous bits inside the mask from
                    // surviving the OR.
                    field[i] = (byte)(field[i] & ~mask_data[i]);
                }
                // 해당 필드의 바이트 배열을 값이 할당된 바이트 배열로 OR연산
                for (int i = 0; i < field.Length; i++)
                {
                    // ANDing with the mask drops value bits beyond the bitfield, so a value too
                    // large for it is cut off instead of spilling into neighbouring bits.
                    field[i] |= (byte)(field_data[i] & mask_data[i]);
                }
            }
            else
            {
                // Without a mask, the field is replaced by the first field.Length bytes of the
                // serialised value. Array.Copy throws if the serialised array is shorter.
                byte[] converted = SolmetorParamUtil.ValueToByteArray(value, Type);
                Array.Copy(converted, field, field.Length);
            }
        }

        static private void ApplyParam(IParam SrcParam, IParam DestParam)
        {
            // Names, types and child counts are checked node by node as the recursion proceeds, so
            // a mismatch deep in the tree leaves earlier nodes already updated.
            if (!SrcParam.Name.Equals(DestParam.Name))
            {
                throw new InvalidOperationException("파라미터 이름이 같지 않습니다. (SrcParam:" + SrcParam.Name + ", DestParam:" + DestParam.Name + ")");
            }

            if (!SrcParam.Type.Equals(DestParam.Type))
            {
                throw new InvalidOperationException(string.Format("파라미터 타입이 같지 않습니다. ({0}:{1}, {2}:{3})", SrcParam.Name, SrcParam.Type, DestParam.Name, DestParam.Type));
            }

            if (SrcParam.Children.Count != DestParam.Children.Count)
            {
                throw new InvalidOperationException(string.Format("하위 파라미터 구성이 같지 않습니다. ({0}:{1}, {2}:{3})", SrcParam.Name, SrcParam.Children.Count, DestParam.Name, DestParam.Children.Count));
            }

            // Read-only sources are skipped, but their children are still visited. The
            // destination's setters enforce its own writability and throw for a ReadOnly
            // destination. Struct bytes are not copied directly; their entries are copied one
            // field at a time.
            if (!SrcParam.AccessMode.Equals(AccessMode.ReadOnly))
            {
                switch (SrcParam.Type)
                {
                    case ParamType.Category:
                        break;
                    case ParamType.Integer:
                        (DestParam as IIntParam).IntValue = (SrcParam as IIntParam).IntValue;
                        break;
                    case ParamType.Float:
                        (DestParam as IFloatParam).FloatValue = (SrcParam as IFloatParam).FloatValue;
                        break;
                    case ParamType.String:
                        (DestParam as IStringParam).StrValue = (SrcParam as IStringParam).StrValue;
                        break;
                    case ParamType.Enum:
                        (DestParam as IEnumParam).EnumIntValue = (SrcParam as IEnumParam).EnumIntValue;
                        break;
                    case ParamType.Boolean:
                        (DestParam as IBooleanParam).BoolValue = (SrcParam as IBooleanParam).BoolValue;
                        break;
                    case ParamType.Byte:
                        (DestParam as IByteParam).ByteValue = (SrcParam as IByteParam).ByteValue;
                        break;
                    case ParamType.Short:
                        (DestParam as IShortParam).ShortValue = (SrcParam as IShortParam).ShortValue;
                        break;
                    case ParamType.ByteArray:
                        (DestParam as IByteArrayParam).ArrayValue = (SrcParam as IByteArrayParam).ArrayValue;
                        break;
                    case ParamType.Struct:
                        break;
                }
            }

            // Children are paired by index, not by name, so both trees must list children in the
            // same order; the name check at the next level catches a mismatch.
            for (int i = 0; i < SrcParam.Children.Count; i++)
            {
                ApplyParam(SrcParam.Children[i], DestParam.Children[i]);
            }
        }

        private void AddContainsParamNode(IParam param, string paramName, List<IParam> results)
        {
            // Case-insensitive substring match through ToUpper, in pre-order. For example, "gain"
            // matches "AnalogGain".
            if (param.Name.ToUpper().Contains(paramName.ToUpper()))
                results.Add(param);

            foreach (IParam p in param.Children)
            {
                AddContainsParamNode(p, paramName, results);
            }
        }

        private void AddParamNode(IParam Param, string ParamName, List<IParam> Results)
        {
            // Exact, case-sensitive match, collecting every hit in pre-order.
            if (Param.Name.Equals(ParamName))
                Results.Add(Param);

            foreach (IParam p in Param.Children)
            {
                AddParamNode(p, ParamName, Results);
            }
        }

        private string GetPath()
        {
            string path = string.Empty;
            // For example, a node "Gain" under "Analog" under root "Camera" gets
            // "Camera.Analog.Gain".
            if (Parent != null)
            {
                path = Parent.ParamPath + "." + Name;
            }
            else
            {
                path = Name;
            }
            return path;
        }

        private IParam FindParam(IParam Param, string ParamName)
        {
            if (Param.Name.Equals(ParamName))
                return Param;

            IParam result = null;
            foreach (IParam p in Param.Children)
            {
                // Stops at the first hit, so later siblings and their subtrees are not searched.
                result= FindParam(p, ParamName);
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        private void AddParamNodeExceptCategory(IParam Param, List<IParam> Results)
        {
            if (Param.Type != ParamType.Category)
                Results.Add(Param);

            foreach (IParam p in Param.Children)
            {
                AddParamNodeExceptCategory(p, Results);
            }
        }

        private IParam GetRootParam(IParam Param)
        {
            // Follows Parent links upward and returns this node when it has no parent.
            if (Param.Parent == null)
                return Param;

            return GetRootParam(Param.Parent);
        }

        private void Connect(SolmetorParam Param, ISolmetorPort Port, string PortName)
        {
            // The recursion continues whether or not this node matched, so a matching descendant
            // is bound even under a non-matching parent.
            if (Param.PortName != null && Param.PortName.Equals(PortName))
            {
                Param.Port = Port;
            }

            foreach (IParam p in Param.Children)
            {
                Connect(p as SolmetorParam, Port, PortName);
            }
        }

        #endregion

        #region View 바인딩을 위한 프로퍼티
        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                // Entering edit mode is ignored without notification while locked or ReadOnly.
                // Leaving edit mode is always allowed and notifies.
                if (value == true)
                {
                    if (isLocked == true || AccessMode == AccessMode.ReadOnly)
                    {
                        return;
                    }
                }

                isEditing = value;
                NotifyPropertyChanged("IsEditing");
            }
        }

        public bool IsCategory
        {
            get { return Type == ParamType.Category; }
        }

        public bool IsStruct
        {
            get { return Type == ParamType.Struct; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                NotifyPropertyChanged("IsLocked");
                // The lock cascades to every descendant through each child's setter, and each
                // raises its own IsLocked change. Unlocking cascades the same way and overrides
                // any lock set on a child separately.
                foreach (SolmetorParam child in Children.Cast<SolmetorParam>())
                {
                    child.IsLocked = this.isLocked;
                }
            }
        }

        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            set
            {
                // Only this node changes; children keep their own availability, and the enum views
                // are not re-announced.
                isAvailable = value;
                NotifyPropertyChanged("IsAvailable");
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // Notifies only on a real change, unlike IsAvailable and IsLocked, which notify on
                // every assignment.
                if (isVisible != value)
                {
                    isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }
        #endregion
    }
}
