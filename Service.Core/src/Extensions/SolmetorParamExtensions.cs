/*
 * Reads and writes a named child parameter of a velvaLix IParam through one generic call, choosing
 * the typed interface from three things: the C# type T, the node's ParamType, and which facet
 * (value, max, min, display name) is wanted. Get and Set accept the same table of combinations, so
 * a pair that reads also writes. Any other combination throws a plain Exception with the message
 * "Type Error", and no conversion between types is attempted.
 */
using System;
using velvaLix;

namespace Service.Core.Extensions;

/// <summary>
/// Selects which facet of a node is read or written; inside this namespace the name hides
/// System.ValueType, so refer to the runtime type by its full name.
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
    /// Looks up the child node by name, then walks an if/else chain in which the first row matching
    /// T, node type and facet wins; for example GetParamNodeValue&lt;Int32&gt;(p, n, ValueType.Max)
    /// on an Integer node returns its Max, while the same call on a Float node, or
    /// ValueType.Display on any node other than Enum, throws.
    /// </summary>
    public static T GetParamNodeValue<T>(this IParam param, String name, ValueType valueType = ValueType.Value)
    {
        try
        {
            Object boxed = null;
            IParam node = param.GetParamNode(name);

            // Integer, Float and Byte nodes serve Value, Max and Min; String, Boolean, Short and
            // ByteArray nodes serve only Value.
            if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Value)
            {
                // The explicit Int32 cast makes the boxed object exactly Int32, which the unboxing
                // (T) at the end requires, since T is Int32 here.
                boxed = (Int32)(node as IIntParam).IntValue;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Max)
            {
                boxed = (Int32)(node as IIntParam).Max;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Min)
            {
                boxed = (Int32)(node as IIntParam).Min;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Value)
            {
                // Float nodes are matched only with T = Double, so asking for T = Single reaches
                // the error branch.
                boxed = (node as IFloatParam).FloatValue;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Max)
            {
                boxed = (node as IFloatParam).MaxF;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Min)
            {
                boxed = (node as IFloatParam).MinF;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Value)
            {
                boxed = (node as IByteParam).ByteValue;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Max)
            {
                boxed = (node as IByteParam).MaxB;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Min)
            {
                boxed = (node as IByteParam).MinB;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                // Enum nodes give the integer form with T = Int32 and the string form with T =
                // String for the same Value facet.
                boxed = (node as IEnumParam).EnumIntValue;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                boxed = (node as IEnumParam).EnumStrValue;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.Enum && valueType == ValueType.Display)
            {
                boxed = (node as IEnumParam).EnumDisplayName;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.String && valueType == ValueType.Value)
            {
                boxed = (node as IStringParam).StrValue;
            }
            else if (typeof(T) == typeof(Boolean) && node.Type == ParamType.Boolean && valueType == ValueType.Value)
            {
                boxed = (node as IBooleanParam).BoolValue;
            }
            else if (typeof(T) == typeof(Int16) && node.Type == ParamType.Short && valueType == ValueType.Value)
            {
                boxed = (node as IShortParam).ShortValue;
            }
            else if (typeof(T) == typeof(Byte[]) && node.Type == ParamType.ByteArray && valueType == ValueType.Value)
            {
                boxed = (node as IByteArrayParam).ArrayValue;
            }
            else
            {
                // Reached for an unlisted T such as Int64, a T that does not match the node type,
                // or a facet the node type does not serve.
                throw new Exception("Type Error");
            }
            return (T)boxed;
        }
        catch (Exception)
        {
            // A bare throw rethrows with the original stack trace, so callers see the Type Error
            // or any failure from the node lookup unchanged.
            throw;
        }
    }
    /// <summary>
    /// Mirrors GetParamNodeValue with the same lookup and branch table but assigns instead of
    /// reading; value is boxed once so each branch can unbox it to the type it has already checked
    /// T to be.
    /// </summary>
    public static void SetParamNodeValue<T>(this IParam param, String name, T value, ValueType valueType = ValueType.Value)
    {
        try
        {
            Object boxed = value;
            IParam node = param.GetParamNode(name);

            if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Value)
            {
                (node as IIntParam).IntValue = (Int32)boxed;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Max)
            {
                (node as IIntParam).Max = (Int32)boxed;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Integer && valueType == ValueType.Min)
            {
                (node as IIntParam).Min = (Int32)boxed;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Value)
            {
                (node as IFloatParam).FloatValue = (Double)boxed;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Max)
            {
                (node as IFloatParam).MaxF = (Double)boxed;
            }
            else if (typeof(T) == typeof(Double) && node.Type == ParamType.Float && valueType == ValueType.Min)
            {
                (node as IFloatParam).MinF = (Double)boxed;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Value)
            {
                (node as IByteParam).ByteValue = (Byte)boxed;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Max)
            {
                (node as IByteParam).MaxB = (Byte)boxed;
            }
            else if (typeof(T) == typeof(Byte) && node.Type == ParamType.Byte && valueType == ValueType.Min)
            {
                (node as IByteParam).MinB = (Byte)boxed;
            }
            else if (typeof(T) == typeof(Int32) && node.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                (node as IEnumParam).EnumIntValue = (Int32)boxed;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.Enum && valueType == ValueType.Value)
            {
                (node as IEnumParam).EnumStrValue = (String)boxed;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.Enum && valueType == ValueType.Display)
            {
                (node as IEnumParam).EnumDisplayName = (String)boxed;
            }
            else if (typeof(T) == typeof(String) && node.Type == ParamType.String && valueType == ValueType.Value)
            {
                (node as IStringParam).StrValue = (String)boxed;
            }
            else if (typeof(T) == typeof(Boolean) && node.Type == ParamType.Boolean && valueType == ValueType.Value)
            {
                (node as IBooleanParam).BoolValue = (Boolean)boxed;
            }
            else if (typeof(T) == typeof(Int16) && node.Type == ParamType.Short && valueType == ValueType.Value)
            {
                (node as IShortParam).ShortValue = (Int16)boxed;
            }
            else if (typeof(T) == typeof(Byte[]) && node.Type == ParamType.ByteArray && valueType == ValueType.Value)
            {
                (node as IByteArrayParam).ArrayValue = (Byte[])boxed;
            }
            else
            {
                // Same failure rule as the getter, and nothing is written when the combination is
                // not in the table.
                throw new Exception("Type Error");
            }
        }
        catch (Exception)
        {
            // Rethrown unchanged, including any failure raised by the node when a value is
            // assigned.
            throw;
        }
    }
}
