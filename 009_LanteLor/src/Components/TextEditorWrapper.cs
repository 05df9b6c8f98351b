namespace LanteLor.Components
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Gives a TextBlock the text selection and copy commands of a read-only TextBox, through
    /// WPF's internal TextEditor (reached by reflection, as WPF does not make it public).
    /// </summary>
    internal class TextEditorWrapper
    {
        /// <summary>
        /// Static is included so the same flags also find the static RegisterCommandHandlers.
        /// </summary>
        private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        private static readonly Assembly PresentationFramework = typeof(TextBlock).Assembly;
        /// <summary>
        /// These lookups give null if the internal names change, and the later calls then throw
        /// NullReferenceException.
        /// </summary>
        private static readonly Type TextEditorType = PresentationFramework.GetType("System.Windows.Documents.TextEditor");
        private static readonly Type TextContainerType = PresentationFramework.GetType("System.Windows.Documents.ITextContainer");

        private readonly object _editor;

        private TextEditorWrapper(object textContainer, FrameworkElement uiScope)
        {
            // The arguments are the text container, the owning element, and false for the third
            // constructor parameter.
            _editor = Activator.CreateInstance(TextEditorType, Internal, null, new[] { textContainer, uiScope, false }, null);
        }

        public static void RegisterCommandHandlers(Type controlType, bool acceptsRichContent, bool readOnly, bool registerEventListeners)
        {
            TextEditorType
                .GetMethod("RegisterCommandHandlers", Internal, null, new[] { typeof(Type), typeof(bool), typeof(bool), typeof(bool) }, null)
                .Invoke(null, new object[] { controlType, acceptsRichContent, readOnly, registerEventListeners });
        }

        public static TextEditorWrapper CreateFor(TextBlock textBlock)
        {
            // TextBlock's internal TextContainer is the text the editor selects and copies.
            var textContainer = typeof(TextBlock).GetProperty("TextContainer", Internal).GetValue(textBlock);
            var wrapper = new TextEditorWrapper(textContainer, textBlock);

            TextEditorType.GetProperty("IsReadOnly", Internal).SetValue(wrapper._editor, true);
            // The container's TextView is copied onto the editor so that selection maps to the
            // laid-out text.
            TextEditorType.GetProperty("TextView", Internal).SetValue(wrapper._editor, TextContainerType.GetProperty("TextView").GetValue(textContainer));
            return wrapper;
        }
    }
}
