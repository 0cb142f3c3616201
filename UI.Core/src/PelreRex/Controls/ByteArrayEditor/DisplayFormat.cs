/*
 * Declares a two-value choice between decimal and hexadecimal display.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelreRex.Controls.ByteArrayEditor
{
    public enum DisplayFormat
    {
        Decimal,
        HexaDecimal
    }

}
