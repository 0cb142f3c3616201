using System;
using velvaLix;

namespace Service.Core.Extensions;

/// <summary>
/// Selects which facet of a parameter node is read or written. Display applies only to enum nodes.
/// The name matches System.ValueType, so a file importing both namespaces must qualify it.
/// </summary>
public enum ValueType : Int32
{
    Value,
    Max,
    Min,
    Display,
}
public static class SolmetorParamExtensions
{
    /// <summary>
    /// Looks up the node by name and returns one facet of it. T must match the node kind exactly:
    /// Int32 for Integer (Value/Max/Min) or an Enum index, Double for Float, Byte for Byte, String
    /// for Enum name/display or String nodes, Boolean, Int16 and Byte[] for Value only. Any other
    /// combination throws.
    /// </summary>
    public static T GetParamNodeValue<T>(this IParam param, String name, ValueType valueType = ValueType.Value)
    {
        try
        {
            Object obj = null;
            // If the lookup returns null, the Type check below throws NullReferenceException.
            IParam temp = param.GetParamNode(name);

            // Each branch tests the node's Type before the 'as' cast, so the cast never yields
            // null inside a matching branch.
            if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Value)
            {
                obj = (Int32)(temp as IIntParam).IntValue;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Max)
            {
                obj = (Int32)(temp as IIntParam).Max;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Min)
            {
                obj = (Int32)(temp as IIntParam).Min;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Value)
            {
                obj = (temp as IFloatParam).FloatValue;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Max)
            {
                obj = (temp as IFloatParam).MaxF;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Min)
            {
                obj = (temp as IFloatParam).MinF;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Value)
            {
                obj = (temp as IByteParam).ByteValue;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Max)
            {
                obj = (temp as IByteParam).MaxB;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Min)
            {
                obj = (temp as IByteParam).MinB;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                obj = (temp as IEnumParam).EnumIntValue;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                obj = (temp as IEnumParam).EnumStrValue;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.Enum && valueType == ValueType.Display)
            {
                obj = (temp as IEnumParam).EnumDisplayName;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.String && valueType == ValueType.Value)
            {
                obj = (temp as IStringParam).StrValue;
            }
            else if (typeof(T) == typeof(Boolean) && temp.Type == ParamType.Boolean && valueType == ValueType.Value)
            {
                obj = (temp as IBooleanParam).BoolValue;
            }
            else if (typeof(T) == typeof(Int16) && temp.Type == ParamType.Short && valueType == ValueType.Value)
            {
                obj = (temp as IShortParam).ShortValue;
            }
            else if (typeof(T) == typeof(Byte[]) && temp.Type == ParamType.ByteArray && valueType == ValueType.Value)
            {
                obj = (temp as IByteArrayParam).ArrayValue;
            }
            else
            {
                // This is reached for unsupported pairs, e.g. Int16 with Max, or Double with an
                // Integer node. Nothing is read.
                throw new Exception("Type Error");
            }
            // This unboxing succeeds only if the property in the taken branch returns exactly T.
            return (T)obj;
        }
        catch (Exception)
        {
            throw;
        }
    }
    /// <summary>
    /// This mirrors GetParamNodeValue with the same type table. Writing Max or Min changes the
    /// node's bounds, not its current value.
    /// </summary>
    public static void SetParamNodeValue<T>(this IParam param, String name, T value, ValueType valueType = ValueType.Value)
    {
        try
        {
            // Boxing into Object lets the generic value be cast to each concrete type. The
            // typeof(T) checks make those casts match.
            Object obj = value;
            IParam temp = param.GetParamNode(name);

            if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Value)
            {
                (temp as IIntParam).IntValue = (Int32)obj;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Max)
            {
                (temp as IIntParam).Max = (Int32)obj;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Integer && valueType == ValueType.Min)
            {
                (temp as IIntParam).Min = (Int32)obj;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Value)
            {
                (temp as IFloatParam).FloatValue = (Double)obj;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Max)
            {
                (temp as IFloatParam).MaxF = (Double)obj;
            }
            else if (typeof(T) == typeof(Double) && temp.Type == ParamType.Float && valueType == ValueType.Min)
            {
                (temp as IFloatParam).MinF = (Double)obj;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Value)
            {
                (temp as IByteParam).ByteValue = (Byte)obj;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Max)
            {
                (temp as IByteParam).MaxB = (Byte)obj;
            }
            else if (typeof(T) == typeof(Byte) && temp.Type == ParamType.Byte && valueType == ValueType.Min)
            {
                (temp as IByteParam).MinB = (Byte)obj;
            }
            else if (typeof(T) == typeof(Int32) && temp.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                (temp as IEnumParam).EnumIntValue = (Int32)obj;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                (temp as IEnumParam).EnumStrValue = (String)obj;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.Enum && valueType == ValueType.Display)
            {
                (temp as IEnumParam).EnumDisplayName = (String)obj;
            }
            else if (typeof(T) == typeof(String) && temp.Type == ParamType.String && valueType == ValueType.Value)
            {
                (temp as IStringParam).StrValue = (String)obj;
            }
            else if (typeof(T) == typeof(Boolean) && temp.Type == ParamType.Boolean && valueType == ValueType.Value)
            {
                (temp as IBooleanParam).BoolValue = (Boolean)obj;
            }
            else if (typeof(T) == typeof(Int16) && temp.Type == ParamType.Short && valueType == ValueType.Value)
            {
                (temp as IShortParam).ShortValue = (Int16)obj;
            }
            else if (typeof(T) == typeof(Byte[]) && temp.Type == ParamType.ByteArray && valueType == ValueType.Value)
            {
                (temp as IByteArrayParam).ArrayValue = (Byte[])obj;
            }
            else
            {
                // This is an unsupported type, kind or facet pair. It throws before anything is
                // written to the node.
                throw new Exception("Type Error");
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
