/*
 * Carries optional changes for a flyout item. Each property left null means "keep the current
 * value" when passed to FlyoutItem.Apply.
 */
namespace LanteLor.Models
{
    public class FlyoutItemUpdate
    {
        private string _icon;
        /// <summary>
        /// Nullable so an update can leave visibility unchanged; an explicit false still hides the
        /// item.
        /// </summary>
        private bool? _visible;
        private string _text;

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public bool? Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public FlyoutItemUpdate(string icon = null, bool? visible = null, string text = null)
        {
            Icon = icon;
            Visible = visible;
            Text = text;
        }
    }
}
