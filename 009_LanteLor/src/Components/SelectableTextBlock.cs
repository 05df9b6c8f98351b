/*
 * Makes a TextBlock focusable and registers text-editor command handlers so that its text can be
 * selected. Each new instance also gets the application's XamlSelectableTextBlockStyle when that
 * resource can be found.
 */
namespace LanteLor.Components
{
    using System.Windows;
    using System.Windows.Controls;

    public class SelectableTextBlock : TextBlock
    {
        static SelectableTextBlock()
        {
            FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata(true));
            TextEditorWrapper.RegisterCommandHandlers(typeof(SelectableTextBlock), true, true, true);
        }

        public SelectableTextBlock()
        {
            TextEditorWrapper.CreateFor(this);

            // If the lookup fails, for example because the key is missing or there is no current
            // Application, the exception is ignored and the default style stays.
            try
            {
                var style = Application.Current.FindResource("XamlSelectableTextBlockStyle") as Style;
                if (style != null)
                {
                    Style = style as Style;
                }
            }
            catch
            {
            }
        }
    }
}
