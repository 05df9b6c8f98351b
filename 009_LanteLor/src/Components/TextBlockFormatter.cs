/*
 * Provides an attached FormattedText property for TextBlocks. It turns a string with ** markers
 * into alternating runs of normal and bold text. Whenever the property changes, the block's Text
 * and inlines are cleared and then rebuilt from FormatText.
 */
namespace LanteLor.Components
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    public class TextBlockFormatter
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText", typeof(string), typeof(TextBlockFormatter),
            new PropertyMetadata(default(string), FormattedTextPropertyChanged));

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        static void FormattedTextPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as TextBlock).ClearValue(TextBlock.TextProperty);

            var textBlock = d as TextBlock;
            textBlock.Inlines.Clear();
            // A null value becomes an empty string, which yields no runs and leaves the block
            // empty.
            var formattedText = FormatText(e.NewValue as string ?? string.Empty);
            textBlock.Inlines.AddRange(formattedText);
        }

        /// <summary>
        /// Pieces at even indexes of the split are normal and those at odd indexes are bold, so
        /// each pair of markers encloses bold text. For "a **b** c" the pieces are "a ", "b" and "
        /// c", which come out normal, bold and normal. For "**x**" the empty first and last pieces
        /// are dropped, leaving a single bold "x". An unmatched marker makes everything after it
        /// bold.
        /// </summary>
        public static IList<Run> FormatText(string text)
        {
            return text
                .Split(new[] { "**" }, System.StringSplitOptions.None)
                .Select((t, i) => new Run
                {
                    Text = t,
                    FontWeight = (i % 2 == 0) ? FontWeights.Normal : FontWeights.Bold
                })
                .Where(r => !string.IsNullOrEmpty(r.Text))
                .ToList();
        }
    }
}
