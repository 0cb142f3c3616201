/*
 * Defines parameter access modes, bit-position holders and enum entries, plus JSON save and load
 * for SolmetorParam trees. JsonParser checks arguments and does the file I/O, and
 * SolmetorParamConverter walks the tree recursively. Writing adds the common properties, then the
 * type-specific value fields, then a Children array. Reading parses Name, Type and AccessMode,
 * builds the node for its type, and then applies Description and Representation, CommParamInfo,
 * StructMask and children, in that order. Enum values travel as their member names.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#region Param
namespace velvaLix
{
    /// <summary>
    /// 파라미터의 읽기/쓰기 권한을 정의하는 열거형입니다.
    /// </summary>
    public enum AccessMode
    {
        /// <summary>
        /// These members are stored in JSON by name and read back with Enum.Parse, so renaming one
        /// makes existing files fail to load.
        /// </summary>
        ReadOnly,
        WriteOnly,
        ReadWrite,
        NotImplemented
    }

    /// <summary>
    /// 다중 비트 마스크를 위한 LSB(Least Significant Bit)와 MSB(Most Significant Bit) 정보를 포함합니다.
    /// </summary>
    public class MultiBit
    {
        /// <summary>
        /// 가장 낮은 비트의 위치를 나타냅니다. (0부터 시작)
        /// </summary>
        public int LSB { get; set; }

        /// <summary>
        /// 가장 높은 비트의 위치를 나타냅니다. (0부터 시작)
        /// </summary>
        public int MSB { get; set; }

        /// <summary>
        /// No checks happen here; the LSB of at least 0, MSB of at least LSB and MSB within the
        /// byte length rules are enforced only when CreateMask builds a mask from this object.
        /// </summary>
        public MultiBit(int LSB, int MSB)
        {
            this.LSB = LSB;
            this.MSB = MSB;
        }
    }

    /// <summary>
    /// 단일 비트 마스크를 위한 비트 위치 정보를 포함합니다.
    /// </summary>
    public class SingleBit
    {
        /// <summary>
        /// 마스크적용 비트 (0부터 시작)
        /// </summary>
        public int Bit { get; set; }
        
        /// <summary>
        /// The bit's range is checked only later, by CreateMask, against the byte length it is used
        /// with.
        /// </summary>
        public SingleBit(int Bit)
        {
            this.Bit = Bit;
        }
    }

    /// <summary>
    /// Enum 타입 파라미터의 각 항목을 나타내는 클래스입니다.
    /// </summary>
    public class EnumEntry
    {
        public int EnumValue { get; set; }
        public string DisplayName { get; set; }
        public string FeatureName { get; set; }
        public string Description { get; set; }
        public Visibilitys Visibility { get; set; }
        /// <summary>
        /// FeatureName falls back to DisplayName when null or empty; for example, EnumEntry(3,
        /// "Auto") gets FeatureName "Auto", an empty Description and Visibility Guru.
        /// </summary>
        public EnumEntry(int Value, string DisplayName, string FeatureName = "", string Description = "", Visibilitys Visibility = Visibilitys.Guru)
        {
            EnumValue   = Value;

            this.DisplayName = DisplayName;
            this.FeatureName = string.IsNullOrEmpty(FeatureName)? DisplayName:FeatureName;

            this.Description = Description;            
            this.Visibility = Visibility;
        }
    }

    #region Json
    /// <summary>
    /// SolmetorParam 객체를 JSON으로 변환하는 유틸리티 클래스입니다.
    /// </summary>
    public static class JsonParser
    {
        /// <summary>
        /// IParam을 JSON 파일로 저장합니다.
        /// </summary>
        public static void SaveParam(IParam param, string filePath)
        {
            // Only SolmetorParam can be written, because the converter reads its concrete
            // properties.
            var solmetorParam = param as SolmetorParam;
            if (solmetorParam == null)
                throw new ArgumentException("SaveParam: Param must be of type SolmetorParam", nameof(param));

            // The converter builds the whole JObject tree in memory before anything is written, so
            // a bad child throws before the file is touched.
            var converter = new SolmetorParamConverter();
            var jParam = converter.SolmetorParamToJobject(solmetorParam);
            // WriteAllText replaces any existing file at filePath.
            System.IO.File.WriteAllText(filePath, jParam.ToString(Formatting.Indented));
        }

        /// <summary>
        /// JSON 파일을 읽어서 IParam으로 변환합니다.
        /// </summary>
        public static IParam LoadParam(string filePath)
        {
            // The path is checked before opening so the caller gets ArgumentException or
            // FileNotFoundException rather than an I/O error from OpenText.
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException("LoadParam: filePath is null or empty", nameof(filePath));
                
            if (!System.IO.File.Exists(filePath))
                throw new System.IO.FileNotFoundException("LoadParam: File does not exist", filePath);
                
            using (var file = System.IO.File.OpenText(filePath))
            using (var reader = new JsonTextReader(file) { DateParseHandling = DateParseHandling.None })
            {
                // The cast throws InvalidCastException when the file's root is an array or a
                // single value rather than an object.
                var jParam = (JObject)JToken.ReadFrom(reader);
                var converter = new SolmetorParamConverter();
                return converter.JobjectToSolmetorParam(jParam);
            }
        }
    }
    
    /// <summary>
    /// SolmetorParam 객체와 JSON 간의 변환을 담당하는 내부 클래스입니다.
    /// </summary>
    class SolmetorParamConverter
    {
        /// <summary>
        /// Writer and reader share these key names; changing one makes files written earlier
        /// unreadable.
        /// </summary>
        private const string JsonValueKey = "Value";
        private const string JsonAccessModeKey = "AccessMode";
        private const string JsonDescriptionKey = "Description";
        private const string JsonRepresentationKey = "Representation";
        private const string JsonNameKey = "Name";
        private const string JsonTypeKey = "Type";
        private const string JsonAddressKey = "Address";
        private const string JsonLengthKey = "Length";
        private const string JsonStartIndexKey = "StartIndex";

        /// <summary>
        /// SolmetorParam 객체를 JSON 객체로 변환합니다.
        /// </summary>
        public JObject SolmetorParamToJobject(SolmetorParam param)
        {
            if (param == null)
                throw new ArgumentNullException(nameof(param));
                
            var jParam = new JObject();
            
            // JObject.Add throws on a duplicate key, so the common and type-specific helpers must
            // never write the same key.
            AddCommonPropertiesToJObject(param, jParam);
            AddTypePropertiesToJObject(param, jParam);
            
            var jChildren = new JArray();
            // Children is always written, as an empty array when there are none. Each child must
            // itself be a SolmetorParam.
            if (param.Children != null)
            {
                foreach (var child in param.Children)
                {
                    var solmetorChild = child as SolmetorParam;
                    if (solmetorChild == null)
                        throw new System.IO.InvalidDataException("SolmetorParamToJobject: Child is not a SolmetorParam");
                    // Recursion follows the tree depth, with each nested object written inside its
                    // parent's Children array.
                    jChildren.Add(SolmetorParamToJobject(solmetorChild));
                }
            }
            jParam.Add("Children", jChildren);
            
            return jParam;
        }

        /// <summary>
        /// JSON 객체를 SolmetorParam 객체로 변환합니다.
        /// </summary>
        public SolmetorParam JobjectToSolmetorParam(JObject jParam)
        {
            if (jParam == null)
                throw new ArgumentNullException(nameof(jParam));

            // A missing key returns null from the indexer, so Name, Type, AccessMode, Description
            // and Representation are all required and throw NullReferenceException when absent.
            var name = jParam[JsonNameKey].ToString();
            var type = ParseEnum<ParamType>(jParam, JsonTypeKey);
            var accessMode = ParseEnum<AccessMode>(jParam, JsonAccessModeKey);

            // The node is created first because its constructor takes the typed value; the Apply
            // steps then only set properties on it.
            var param = CreateParamByType(jParam, name, type, accessMode);

            ApplyCommonProperties(jParam, param);
            ApplyCommParamInfo(jParam, param);
            ApplyStructMask(jParam, param);
            // Children are read last, each through this same method, so a child's full subtree is
            // built before it is added to its parent.
            ApplyChildren(jParam, param);

            return param;
        }

        private static SolmetorParam CreateParamByType(JObject jParam, string name, ParamType type, AccessMode accessMode)
        {
            switch (type)
            {
                case ParamType.Category:
                    // Category nodes carry no value; the writer stores null under Value for them.
                    return new SolmetorParam(name, type, null, accessMode);

                case ParamType.Integer:
                    return CreateIntegerParam(jParam, name, accessMode);

                case ParamType.Float:
                    return CreateFloatParam(jParam, name, accessMode);

                case ParamType.String:
                    return new SolmetorParam(name, type, jParam[JsonValueKey].ToString(), accessMode);

                case ParamType.Command:
                    // Command values are read as int from Value.
                    return new SolmetorParam(name, type, ParseInt(jParam, JsonValueKey), accessMode);

                case ParamType.Enum:
                    return CreateEnumParam(jParam, name, accessMode);

                case ParamType.Boolean:
                    // bool.Parse accepts the token text "True" or "False" in any case.
                    return new SolmetorParam(name, type, bool.Parse(jParam[JsonValueKey].ToString()), accessMode);

                case ParamType.Byte:
                    return new SolmetorParam(name, type, byte.Parse(jParam[JsonValueKey].ToString()), accessMode);

                case ParamType.Short:
                    return new SolmetorParam(name, type, short.Parse(jParam[JsonValueKey].ToString()), accessMode);

                case ParamType.ByteArray:
                case ParamType.Struct:
                    // ByteArray and Struct share one reader, because the writer stores both as a
                    // JSON array of numbers.
                    return CreateByteArrayParam(jParam, name, type, accessMode);

                default:
                    // The switch has no case for any other ParamType, so loading such a file stops
                    // here.
                    throw new System.IO.InvalidDataException("Unsupported ParamType");
            }
        }

        private static SolmetorParam CreateIntegerParam(JObject jParam, string name, AccessMode accessMode)
        {
            // Value, Min, Max and Inc are all required and parsed as long in invariant culture.
            var param = new SolmetorParam(name, ParamType.Integer, ParseLong(jParam, JsonValueKey), accessMode);
            param.Min = ParseLong(jParam, "Min");
            param.Max = ParseLong(jParam, "Max");
            param.Inc = ParseLong(jParam, "Inc");
            return param;
        }

        private static SolmetorParam CreateFloatParam(JObject jParam, string name, AccessMode accessMode)
        {
            var param = new SolmetorParam(name, ParamType.Float, ParseDouble(jParam, JsonValueKey), accessMode);
            // Missing-bound sentinels are double.MinValue and double.MaxValue. When the stored
            // text equals the sentinel's own ToString text, the sentinel is returned exactly,
            // without going through number parsing.
            param.MinF = ParseDoubleWithInfinity(jParam, "MinF", double.MinValue);
            param.MaxF = ParseDoubleWithInfinity(jParam, "MaxF", double.MaxValue);
            return param;
        }

        private static SolmetorParam CreateEnumParam(JObject jParam, string name, AccessMode accessMode)
        {
            var param = new SolmetorParam(name, ParamType.Enum, ParseInt(jParam, JsonValueKey), accessMode);

            // An Enum node must carry an EnumEntries array, even an empty one.
            var jEnumEntries = jParam["EnumEntries"] as JArray;
            if (jEnumEntries == null)
                throw new System.IO.InvalidDataException("CreateEnumParam: EnumEntries is missing or invalid");
            
            var enumEntries = new List<EnumEntry>();
            foreach (var item in jEnumEntries)
            {
                var entry = item as JObject;
                if (entry == null)
                    throw new System.IO.InvalidDataException("CreateEnumParam: Enum entry is not a JObject");
                
                // Only EnumValue and DisplayName are stored. On load FeatureName becomes
                // DisplayName, Description is empty and Visibility is Guru, whatever they were
                // when saved.
                enumEntries.Add(new EnumEntry(
                    ParseInt(entry, "EnumValue"),
                    entry["DisplayName"].ToString(),
                    "",
                    "",
                    Visibilitys.Guru
                ));
            }
            param.EnumEntries = enumEntries;
            return param;
        }

        private static SolmetorParam CreateByteArrayParam(JObject jParam, string name, ParamType type, AccessMode accessMode)
        {
            // Value must be a JSON array here. An empty array gives a zero-length byte array, and
            // byte.Parse throws OverflowException for any element outside 0–255.
            var jArray = jParam[JsonValueKey] as JArray;
            var values = new byte[jArray.Count];
            for (int i = 0; i < jArray.Count; i++)
            {
                values[i] = byte.Parse(jArray[i].ToString());
            }
            return new SolmetorParam(name, type, values, accessMode);
        }

        private static void ApplyCommonProperties(JObject jParam, SolmetorParam param)
        {
            param.Description = jParam[JsonDescriptionKey].ToString();
            param.Representation = ParseEnum<ParamRepresentation>(jParam, JsonRepresentationKey);

            // PortName is optional; when the key is absent the node's PortName is left as the
            // constructor set it.
            if (jParam["PortName"] != null)
            {
                param.PortName = jParam["PortName"].ToString();
            }
        }

        private static void ApplyCommParamInfo(JObject jParam, SolmetorParam param)
        {
            var jCommParam = jParam["CommParamInfo"] as JObject;
            // The whole CommParamInfo block is optional, and nodes without it keep no
            // communication description.
            if (jCommParam == null)
                return;

            var name = jCommParam[JsonNameKey].ToString();
            var type = ParseEnum<ParamType>(jCommParam, JsonTypeKey);
            var address = ParseInt(jCommParam, JsonAddressKey);
            var length = ParseInt(jCommParam, JsonLengthKey);

            MultiBit mBit = null;
            SingleBit sBit = null;
            // MBit is checked first and SBit only when MBit is absent, which matches the writer,
            // which emits at most one of them.
            var jMBit = jCommParam["MBit"] as JObject;
            if (jMBit != null)
            {
                mBit = CreateMultiBit(jMBit);
            }
            else
            {
                var jSBit = jCommParam["SBit"] as JObject;
                if (jSBit != null)
                {
                    sBit = CreateSingleBit(jSBit);
                }
            }

            // The CommParamInfo constructor builds the mask, so a Length outside 1, 2, 4 or 8 or
            // out-of-range bits throw while the file is loading.
            param.CommParamInfo = new CommParamInfo(name, type, address, length, mBit, sBit);
        }

        private static void ApplyStructMask(JObject jParam, SolmetorParam param)
        {
            // The JSON key is StructMask while the property is StructEntryInfo; the writer uses
            // the same key.
            var jStructMask = jParam["StructMask"] as JObject;
            if (jStructMask == null)
                return;

            var startIndex = ParseInt(jStructMask, JsonStartIndexKey);
            var length = ParseInt(jStructMask, JsonLengthKey);

            MultiBit mBit = null;
            SingleBit sBit = null;
            var jMBit = jStructMask["MBit"] as JObject;
            if (jMBit != null)
            {
                mBit = CreateMultiBit(jMBit);
            }
            else
            {
                var jSBit = jStructMask["SBit"] as JObject;
                if (jSBit != null)
                {
                    sBit = CreateSingleBit(jSBit);
                }
            }

            // As with CommParamInfo, the mask is built and validated here, so bad StructMask data
            // fails the load.
            param.StructEntryInfo = new StructEntryInfo(startIndex, length, mBit, sBit);
        }

        private static MultiBit CreateMultiBit(JObject jMBit)
        {
            var lsb = ParseInt(jMBit, "LSB");
            var msb = ParseInt(jMBit, "MSB");
            return new MultiBit(lsb, msb);
        }

        private static SingleBit CreateSingleBit(JObject jSBit)
        {
            var bit = ParseInt(jSBit, "Bit");
            return new SingleBit(bit);
        }

        /// <summary>
        /// This method is an instance method because it recurses through JobjectToSolmetorParam. A
        /// missing or non-array Children value just leaves the node without children.
        /// </summary>
        private void ApplyChildren(JObject jParam, SolmetorParam param)
        {
            var jChildren = jParam["Children"] as JArray;
            if (jChildren == null)
                return;
                
            foreach (var child in jChildren)
            {
                var childParam = child as JObject;
                if (childParam == null)
                    throw new System.IO.InvalidDataException("ApplyChildren: Child element is not a JObject");
                // AddChild is used rather than adding to Children directly, so each child is
                // attached through the node's own logic.
                param.AddChild(JobjectToSolmetorParam(childParam));
            }
        }

        private static int ParseInt(JObject obj, string key)
        {
            // Invariant culture keeps the parse independent of the machine's regional settings; a
            // missing key throws NullReferenceException.
            return int.Parse(obj[key].ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static long ParseLong(JObject obj, string key)
        {
            return long.Parse(obj[key].ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private static double ParseDouble(JObject obj, string key)
        {
            // The token's own number is taken; its text would follow the machine's culture, where
            // 1.5 may read 1,5.
            return (double)obj[key];
        }

        private static double ParseDoubleWithInfinity(JObject obj, string key, double infinity)
        {
            // The sentinel's text comes from ToString with the current culture and is compared as
            // an exact string. Any other text falls through to an ordinary numeric read.
            if (infinity.ToString().Equals(obj[key].ToString()))
                return infinity;
            return ParseDouble(obj, key);
        }

        private static T ParseEnum<T>(JObject obj, string key)
        {
            // Enum.Parse is case-sensitive here and also accepts numeric text such as "2".
            return (T)Enum.Parse(typeof(T), obj[key].ToString());
        }
        /// <summary>
        /// SolmetorParam의 공통 속성들을 JObject에 추가합니다.
        /// </summary>
        /// <param name="Src">원본 SolmetorParam</param>
        /// <param name="Dest">대상 JObject</param>
        private static void AddCommonPropertiesToJObject(SolmetorParam Src, JObject Dest)
        {
            // Key order in the output is Name, Type, AccessMode, Description and Representation,
            // then any optional blocks, then the type fields and Children.
            Dest.Add(JsonNameKey, Src.Name);
            Dest.Add(JsonTypeKey, Src.Type.ToString());
            Dest.Add(JsonAccessModeKey, Src.AccessMode.ToString());
            Dest.Add(JsonDescriptionKey, Src.Description);
            Dest.Add(JsonRepresentationKey, Src.Representation.ToString());

            // PortName is written only when set, which is why the reader treats it as optional.
            if (Src.PortName != null)
            {
                Dest.Add("PortName", Src.PortName);
            }

            if (Src.CommParamInfo != null)
            {
                var commParam = new JObject
                {
                    { JsonNameKey, Src.CommParamInfo.Name },
                    { JsonTypeKey, Src.CommParamInfo.Type.ToString() },
                    { JsonAddressKey, Src.CommParamInfo.Address },
                    { JsonLengthKey, Src.CommParamInfo.Length }
                };

                // When both bit descriptions are set, only MBit is written.
                if (Src.CommParamInfo.MBit != null)
                {
                    var mBit = new JObject
                    {
                        { "LSB", Src.CommParamInfo.MBit.LSB },
                        { "MSB", Src.CommParamInfo.MBit.MSB }
                    };
                    commParam.Add("MBit", mBit);
                }
                else if (Src.CommParamInfo.SBit != null)
                {
                    var sBit = new JObject
                    {
                        { "Bit", Src.CommParamInfo.SBit.Bit }
                    };
                    commParam.Add("SBit", sBit);
                }

                Dest.Add("CommParamInfo", commParam);
            }

            // Struct field layout is written under StructMask, using the same MBit/SBit choice as
            // CommParamInfo.
            if (Src.StructEntryInfo != null)
            {
                var structMask = new JObject
                {
                    { JsonStartIndexKey, Src.StructEntryInfo.StartIndex },
                    { JsonLengthKey,     Src.StructEntryInfo.Length }
                };

                if (Src.StructEntryInfo.MBit != null)
                {
                    var mBit = new JObject
                    {
                        { "LSB", Src.StructEntryInfo.MBit.LSB },
                        { "MSB", Src.StructEntryInfo.MBit.MSB }
                    };
                    structMask.Add("MBit", mBit);
                }
                else if (Src.StructEntryInfo.SBit != null)
                {
                    var sBit = new JObject
                    {
                        { "Bit", Src.StructEntryInfo.SBit.Bit }
                    };
                    structMask.Add("SBit", sBit);
                }

                Dest.Add("StructMask", structMask);
            }
        }

        /// <summary>
        /// SolmetorParam의 타입별 속성들을 JObject에 추가합니다.
        /// </summary>
        /// <param name="Src">원본 SolmetorParam</param>
        /// <param name="Dest">대상 JObject</param>
        private static void AddTypePropertiesToJObject(SolmetorParam Src, JObject Dest)
        {
            switch (Src.Type)
            {
                case ParamType.Category:
                    // A null Value is still written for Category so every node has the key,
                    // although the reader ignores it for this type.
                    Dest.Add(JsonValueKey, null);
                    break;

                case ParamType.Integer:
                    // Integer writes all four numbers, and the reader requires all four.
                    Dest.Add(JsonValueKey, Src.IntValue);
                    Dest.Add("Min", Src.Min);
                    Dest.Add("Max", Src.Max);
                    Dest.Add("Inc", Src.Inc);
                    break;

                case ParamType.Float:
                    // The float value and both bounds are written as JSON numbers; the reader's
                    // sentinel check handles bounds left at their extreme defaults.
                    Dest.Add(JsonValueKey, Src.FloatValue);
                    Dest.Add("MinF", Src.MinF);
                    Dest.Add("MaxF", Src.MaxF);
                    break;

                case ParamType.String:
                    Dest.Add(JsonValueKey, Src.StrValue);
                    break;

                case ParamType.Command:
                    Dest.Add(JsonValueKey, Src.CommandValue);
                    break;

                case ParamType.Enum:
                    // The current value is stored as EnumIntValue, and each entry keeps only
                    // EnumValue and DisplayName.
                    Dest.Add(JsonValueKey, Src.EnumIntValue);

                    var jEnum = new JArray();
                    foreach (var item in Src.EnumEntries)
                    {
                        var jEnumItem = new JObject
                        {
                            { "EnumValue", item.EnumValue },
                            { "DisplayName", item.DisplayName }
                        };
                        jEnum.Add(jEnumItem);
                    }
                    Dest.Add("EnumEntries", jEnum);
                    break;

                case ParamType.Boolean:
                    Dest.Add(JsonValueKey, Src.BoolValue);
                    break;

                case ParamType.Byte:
                    Dest.Add(JsonValueKey, Src.ByteValue);
                    break;

                case ParamType.Short:
                    Dest.Add(JsonValueKey, Src.ShortValue);
                    break;

                case ParamType.ByteArray:
                case ParamType.Struct:
                    // Each byte is added as a separate number so the output is a numeric array,
                    // which CreateByteArrayParam parses element by element; an empty array is
                    // written for a zero-length value.
                    var jArray = new JArray();
                    for (int i = 0; i < Src.ArrayValue.Length; i++)
                    {
                        jArray.Add(Src.ArrayValue[i]);
                    }
                    Dest.Add(JsonValueKey, jArray);
                    break;
            }
        }
    }
    #endregion Json
}
#endregion Param
