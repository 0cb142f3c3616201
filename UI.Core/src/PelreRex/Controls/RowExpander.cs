/*
 * Defines an expander control that loads its style from a XAML resource dictionary, plus two
 * converters for its template: one turns a nesting level into a left margin, the other turns an
 * expandability flag into visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PelreRex.Controls
{
    public class RowExpander : Control
    {
        public RowExpander()
        {
            ResourceDictionary resource = new ResourceDictionary();
            resource.Source = new Uri("/UI.Core;component/CustomControls/PelreRex/Controls/SolmetorTreeList/RowExpander.xaml" , UriKind.RelativeOrAbsolute);
            // The style is looked up by key, and the as cast gives null if the key is absent.
            this.Style = resource["RowExpanderStyleKey"] as Style;
        }
    }

    internal class LevelToIndentConverter : IValueConverter
    {
        const double IndentSize = 19.0;

        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each level adds 19 units of left indent, so level 2 gives Thickness(38, 0, 0, 0);
            // the value must be a boxed int or the cast throws.
            return new Thickness((int)o * IndentSize, 0, 0, 0);
        }
        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class CanExpandConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden rather than Collapsed keeps the glyph's space, so rows without children stay
            // aligned with expandable ones.
            if (((bool)o) == true)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }
        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
