// Stand-in for the camera SDK's GenICam feature access (PvDotNet.dll: PvGenParameterArray,
// PvGenParameter and its typed kinds, PvGenEnumEntry, PvGenCategory), written from the calls made
// by velvaLix, meltaNix, talviZo and evraRex. Features are built from the simulation's JSON;
// limits, increments and access are enforced with PvException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PvDotNet
{
    public enum PvGenType { Integer, Float, Enum, Boolean, String, Command, Register, Unknown }

    public enum PvGenVisibility { Beginner, Expert, Guru, Invisible, Undefined = 999 }

    public enum PvGenRepresentation { Linear, Logarithmic, Boolean, PureNumber, HexNumber, IPV4Address, MACAddress, Undefined }

    public delegate void OnParameterUpdateHandler(PvGenParameter aParameter);

    public class PvGenCategory
    {
        internal PvGenCategory(string aName, string aDisplayName)
        {
            Name = aName;
            DisplayName = aDisplayName;
        }

        public string Name { get; }
        public string DisplayName { get; }
    }

    public class PvGenParameter
    {
        private readonly string _access;
        private readonly bool _available;
        private readonly bool _streamLocked;

        internal PvGenParameter(JObject aSpec, string aCategory)
        {
            Name = (string)aSpec["name"];
            DisplayName = (string)aSpec["displayName"] ?? Name;
            Description = (string)aSpec["description"] ?? "";
            Category = aCategory;
            Type = (PvGenType)Enum.Parse(typeof(PvGenType), (string)aSpec["type"]);
            Visibility = (PvGenVisibility)Enum.Parse(typeof(PvGenVisibility), (string)aSpec["visibility"] ?? "Beginner");
            _access = (string)aSpec["access"] ?? (Type == PvGenType.Command ? "WO" : "RW");
            _available = (bool?)aSpec["available"] ?? true;
            _streamLocked = (bool?)aSpec["streamLocked"] ?? false;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public string Category { get; }
        public PvGenType Type { get; }
        public PvGenVisibility Visibility { get; }
        /// <summary>
        /// Fixed at true in this stub, unlike GenICam, where a feature can be present in the array
        /// yet not implemented on the device.
        /// </summary>
        public bool IsImplemented => true;
        public bool IsAvailable => _available;
        public bool IsReadable => _available && _access.Contains("R");
        public bool IsWritable => _available && _access.Contains("W") && !(_streamLocked && (IsStreaming?.Invoke() ?? false));
        public bool IsVisible(PvGenVisibility aVisibility) => Visibility <= aVisibility;

        public event OnParameterUpdateHandler OnParameterUpdate;

        /// <summary>The stored value: long, double, bool, string (enum entry name), or null for commands.</summary>
        internal object Stored;
        /// <summary>Set by the simulation for values that follow the camera's state rather than a stored value.</summary>
        internal Func<object> Compute;
        /// <summary>Set by the simulation to act on a write or a command.</summary>
        internal Action<PvGenParameter> Changed;
        internal Func<bool> IsStreaming;

        internal object Read()
        {
            if (!IsReadable)
                throw new PvException(PvResultCode.ACCESS_DENIED, Name + " is not readable.");
            return Compute != null ? Compute() : Stored;
        }

        internal void Write(object aValue)
        {
            if (!IsWritable)
                throw new PvException(PvResultCode.ACCESS_DENIED, Name + " is not writable.");
            Stored = aValue;
            Changed?.Invoke(this);
            RaiseUpdate();
        }

        internal void RaiseUpdate() => OnParameterUpdate?.Invoke(this);

        public override string ToString() => Name;
    }

    public class PvGenInteger : PvGenParameter
    {
        internal PvGenInteger(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
            Stored = (long?)aSpec["value"] ?? 0L;
            Min = (long?)aSpec["min"] ?? long.MinValue;
            Max = (long?)aSpec["max"] ?? long.MaxValue;
            Increment = (long?)aSpec["inc"] ?? 1;
            Representation = (PvGenRepresentation)Enum.Parse(typeof(PvGenRepresentation), (string)aSpec["representation"] ?? "Linear");
        }

        public long Value { get => Convert.ToInt64(Read()); set => SetValue(value); }
        public long Min { get; }
        public long Max { get; }
        public long Increment { get; }
        public PvGenRepresentation Representation { get; }

        public void SetValue(long aValue)
        {
            if (aValue < Min || aValue > Max || (aValue - Min) % Increment != 0)
                throw new PvException(PvResultCode.INVALID_PARAMETER,
                    $"{Name}: {aValue} is outside [{Min}, {Max}] or not a multiple of {Increment} from {Min}.");
            Write(aValue);
        }
    }

    public class PvGenFloat : PvGenParameter
    {
        internal PvGenFloat(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
            Stored = (double?)aSpec["value"] ?? 0.0;
            Min = (double?)aSpec["min"] ?? double.MinValue;
            Max = (double?)aSpec["max"] ?? double.MaxValue;
            Representation = (PvGenRepresentation)Enum.Parse(typeof(PvGenRepresentation), (string)aSpec["representation"] ?? "Linear");
        }

        public double Value { get => Convert.ToDouble(Read()); set => SetValue(value); }
        public double Min { get; }
        public double Max { get; }
        public PvGenRepresentation Representation { get; }

        public void SetValue(double aValue)
        {
            if (double.IsNaN(aValue) || aValue < Min || aValue > Max)
                throw new PvException(PvResultCode.INVALID_PARAMETER, $"{Name}: {aValue} is outside [{Min}, {Max}].");
            Write(aValue);
        }
    }

    public class PvGenBoolean : PvGenParameter
    {
        internal PvGenBoolean(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
            Stored = (bool?)aSpec["value"] ?? false;
        }

        public bool Value { get => (bool)Read(); set => SetValue(value); }
        public void SetValue(bool aValue) => Write(aValue);
    }

    public class PvGenString : PvGenParameter
    {
        internal PvGenString(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
            Stored = (string)aSpec["value"] ?? "";
            MaxLength = (long?)aSpec["max"] ?? 64;
        }

        public string Value { get => (string)Read(); set => SetValue(value); }
        public long MaxLength { get; }

        public void SetValue(string aValue)
        {
            if (aValue == null || aValue.Length > MaxLength)
                throw new PvException(PvResultCode.INVALID_PARAMETER, $"{Name}: the string is null or longer than {MaxLength}.");
            Write(aValue);
        }
    }

    public class PvGenCommand : PvGenParameter
    {
        internal PvGenCommand(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
        }

        /// <summary>Commands complete at once here, so a command is always done.</summary>
        public bool IsDone => true;

        public void Execute() => Write(null);
    }

    public class PvGenEnumEntry
    {
        internal PvGenEnumEntry(JToken aSpec, int aIndex)
        {
            var o = aSpec as JObject ?? new JObject { ["name"] = aSpec };
            ValueString = (string)o["name"];
            // Without a value in the JSON, an entry takes the PvPixelType number its name matches,
            // or else its position in the list. In the real SDK, each entry's integer comes from
            // the device's GenICam description.
            ValueInt = (long?)o["value"]
                ?? (Enum.TryParse(ValueString, out PvPixelType pixel) ? (long)pixel : aIndex);
            DisplayName = (string)o["displayName"] ?? ValueString;
            Description = (string)o["description"] ?? "";
            IsAvailable = (bool?)o["available"] ?? true;
            Visibility = (PvGenVisibility)Enum.Parse(typeof(PvGenVisibility), (string)o["visibility"] ?? "Beginner");
        }

        public string ValueString { get; }
        public long ValueInt { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public bool IsAvailable { get; }
        public PvGenVisibility Visibility { get; }
    }

    public class PvGenEnum : PvGenParameter, IEnumerable<PvGenEnumEntry>
    {
        private readonly List<PvGenEnumEntry> _entries;

        internal PvGenEnum(JObject aSpec, string aCategory) : base(aSpec, aCategory)
        {
            _entries = ((JArray)aSpec["entries"]).Select((e, i) => new PvGenEnumEntry(e, i)).ToList();
            Stored = (string)aSpec["value"] ?? _entries[0].ValueString;
        }

        public string ValueString { get => (string)Read(); set => SetValue(value); }
        public long EntriesCount => _entries.Count;

        public PvGenEnumEntry GetEntryByIndex(long aIndex) => _entries[(int)aIndex];
        public PvGenEnumEntry GetEntryByName(string aName) => _entries.FirstOrDefault(e => e.ValueString == aName);

        public void SetValue(string aValue)
        {
            var entry = GetEntryByName(aValue);
            if (entry == null || !entry.IsAvailable)
                throw new PvException(PvResultCode.INVALID_PARAMETER, $"{Name}: '{aValue}' is not an available entry.");
            Write(entry.ValueString);
        }

        public IEnumerator<PvGenEnumEntry> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PvGenParameterArray : IEnumerable<PvGenParameter>
    {
        private readonly List<PvGenParameter> _parameters = new List<PvGenParameter>();
        private readonly List<PvGenCategory> _categories = new List<PvGenCategory>();

        /// <summary>
        /// Builds the features from the simulation's JSON: an array of categories, each with its
        /// name, display name and features, listed in category order.
        /// </summary>
        internal PvGenParameterArray(JArray aCategories)
        {
            foreach (JObject category in aCategories)
            {
                var name = (string)category["name"];
                _categories.Add(new PvGenCategory(name, (string)category["displayName"] ?? name));
                foreach (JObject spec in category["features"])
                    _parameters.Add(Create(spec, "Root\\" + name));
            }
        }

        private static PvGenParameter Create(JObject aSpec, string aCategory)
        {
            switch ((string)aSpec["type"])
            {
                case "Integer": return new PvGenInteger(aSpec, aCategory);
                case "Float": return new PvGenFloat(aSpec, aCategory);
                case "Boolean": return new PvGenBoolean(aSpec, aCategory);
                case "String": return new PvGenString(aSpec, aCategory);
                case "Enum": return new PvGenEnum(aSpec, aCategory);
                case "Command": return new PvGenCommand(aSpec, aCategory);
                // Register features, and any other type not listed, throw here in this stub, while
                // the real parameter array also holds register features.
                default: throw new PvException(PvResultCode.NOT_SUPPORTED, $"Feature type {(string)aSpec["type"]} is not simulated.");
            }
        }

        public uint Count => (uint)_parameters.Count;
        public uint CategoryCount => (uint)_categories.Count;

        public PvGenParameter Get(uint aIndex) => aIndex < _parameters.Count ? _parameters[(int)aIndex] : null;
        public PvGenParameter Get(string aName) => _parameters.FirstOrDefault(p => p.Name == aName);
        public PvGenCategory GetCategory(uint aIndex) => aIndex < _categories.Count ? _categories[(int)aIndex] : null;

        public PvGenInteger GetInteger(string aName) => Get(aName) as PvGenInteger;
        public PvGenFloat GetFloat(string aName) => Get(aName) as PvGenFloat;
        public PvGenEnum GetEnum(string aName) => Get(aName) as PvGenEnum;
        public PvGenBoolean GetBoolean(string aName) => Get(aName) as PvGenBoolean;
        public PvGenString GetString(string aName) => Get(aName) as PvGenString;
        public PvGenCommand GetCommand(string aName) => Get(aName) as PvGenCommand;

        private T Find<T>(string aName) where T : PvGenParameter =>
            Get(aName) as T ?? throw new PvException(PvResultCode.NOT_FOUND, $"No {typeof(T).Name.Substring(5).ToLower()} feature named {aName}.");

        public long GetIntegerValue(string aName) => Find<PvGenInteger>(aName).Value;
        public double GetFloatValue(string aName) => Find<PvGenFloat>(aName).Value;
        public string GetStringValue(string aName) => Find<PvGenString>(aName).Value;
        public string GetEnumValueAsString(string aName) => Find<PvGenEnum>(aName).ValueString;

        public void SetIntegerValue(string aName, long aValue) => Find<PvGenInteger>(aName).SetValue(aValue);
        public void SetFloatValue(string aName, double aValue) => Find<PvGenFloat>(aName).SetValue(aValue);
        public void SetBooleanValue(string aName, bool aValue) => Find<PvGenBoolean>(aName).SetValue(aValue);
        public void SetStringValue(string aName, string aValue) => Find<PvGenString>(aName).SetValue(aValue);
        public void SetEnumValue(string aName, string aValue) => Find<PvGenEnum>(aName).SetValue(aValue);
        public void ExecuteCommand(string aName) => Find<PvGenCommand>(aName).Execute();

        /// <summary>Nothing is cached here: every read goes to the camera, so this only tells the listeners to read again.</summary>
        public PvResult InvalidateCache()
        {
            foreach (var p in _parameters)
                p.RaiseUpdate();
            return new PvResult(PvResultCode.OK);
        }

        public IEnumerator<PvGenParameter> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
