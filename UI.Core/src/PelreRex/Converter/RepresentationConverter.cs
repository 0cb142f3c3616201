/*
 * Links a ParamRepresentation value to a pair of radio buttons whose converter parameter is
 * "HexaDecimal" or "Decimal". Convert tells each button whether the value matches it. ConvertBack
 * turns a button's check state back into a representation, so one source property drives both
 * buttons and either button can write it.
 */
using velvaLix;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelreRex.Converter
{
    public class RepresentationConverter : IValueConverter
    {
        /// <summary>
        /// The parameter names a radio button, "HexaDecimal" or "Decimal". Returns whether the
        /// current representation matches that button.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source returns null here instead of reaching the throw at the end.
            if( value == null ) return null;

            if( value is ParamRepresentation )
            {
                ParamRepresentation type = (ParamRepresentation)value;
                string strParam = parameter as string;

                if ( strParam != null)
                {
                    // The comparison is ordinal and case-sensitive, so "hexadecimal" matches
                    // neither branch and throws.
                    if (strParam.Equals("HexaDecimal"))
                    {
                        if (type == ParamRepresentation.HexNumber)
                            return true;
                        else
                            return false;
                    }
                    else if (strParam.Equals("Decimal"))
                    {
                        // Any representation other than PureValue reports false for the Decimal
                        // button.
                        if (type == ParamRepresentation.PureValue)
                            return true;
                        else
                            return false;
                    }
                }
            }

            // Any other value type or parameter string throws.
            throw new Exception("호환되지 않는 타입입니다.");
        }

        /// <summary>
        /// When one radio button is checked, its sibling's uncheck also writes back; both writes
        /// agree because false maps to the opposite format.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strParam = parameter as string;
            // Only two formats exist, so an unchecked button maps to the other one, e.g.
            // unchecking HexaDecimal yields PureValue.
            if (strParam != null && value is bool)
            {
                bool isChecked = (bool) value;
                if (strParam.Equals("HexaDecimal"))
                {
                    if (isChecked)
                        return ParamRepresentation.HexNumber;
                    else
                        return ParamRepresentation.PureValue;
                }
                else if (strParam.Equals("Decimal"))
                {
                    if (isChecked)
                        return ParamRepresentation.PureValue;
                    else
                        return ParamRepresentation.HexNumber;
                }
            }

            // This is reached for a non-bool value, a null or non-string parameter, or an unknown
            // parameter string.
            throw new Exception("호환되지 않는 타입입니다.");
        }
    }
}
