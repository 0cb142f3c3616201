/*
 * Exposes a bindable Source property that feeds a FlowDocument into RichTextBox.Document, which is
 * a plain CLR property, and makes the box read-only once its template is applied.
 */
namespace PelreRex.Controls.BindableRichTextBox
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    public sealed class BindableRichTextBox : RichTextBox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(FlowDocument), typeof(BindableRichTextBox), new PropertyMetadata(OnSourceChanged));

        public FlowDocument Source
        {
            get { return this.GetValue(SourceProperty) as FlowDocument; }
            set { this.SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var target = obj as BindableRichTextBox;
            // A null Source is ignored, so the previous document stays shown.
            if (target != null && target.Source != null)
            {
                target.Document = target.Source;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This runs after markup has set properties, so it overrides any IsReadOnly value
            // given there.
            IsReadOnly = true;
        }
    }
}
