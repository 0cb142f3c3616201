/*
 * Formats any array as a bracketed, comma-separated string such as "[1, 2, 3]" for one-way
 * display. The converter parameter selects hexadecimal output, and any other parameter gives
 * decimal. A null or non-array value yields "[]".
 */
using PelreRex;
using PelreRex.Controls;
using ByteArrayEditor = PelreRex.Controls.ByteArrayEditor;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelreRex.Converter
{
    public class ArrayFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string arrayValues = "[";
            ByteArrayEditor.DisplayFormat format = ByteArrayEditor.DisplayFormat.Decimal;

            if (parameter is ByteArrayEditor.DisplayFormat fmt)
            {
                format = fmt;
            }

            if (value != null && value.GetType().IsArray)
            {
                // dynamic resolves Length, indexing and the element's ToString overload at run
                // time, whatever the element type.
                dynamic array = value;
                arrayValues = "[";

                for (int i = 0; i < array.Length; i++)
                {
                    if (format == ByteArrayEditor.DisplayFormat.HexaDecimal)
                    {
                        // Hex width is two digits per byte of the element's marshalled size, so a
                        // short 10 gives "000A" and a byte 255 gives "FF".
                        int iSize = System.Runtime.InteropServices.Marshal.SizeOf(array[i]);
                        arrayValues += array[i].ToString(string.Format("X{0}", iSize * 2));
                    }
                    else
                    {
                        arrayValues += array[i].ToString();
                    }
                    
                    // The separator is left off after the last element.
                    if (i < array.Length - 1)
                    {
                        arrayValues += ", ";
                    }
                }
            }
            arrayValues += "]";

            return arrayValues;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
