/*
 * Holds one navigation flyout entry, made up of its menu tag, icon, visibility and text, and
 * produces updated copies of it. Apply builds a new item from an existing one and a
 * FlyoutItemUpdate. It takes each update value that is not null and keeps the old value otherwise.
 * The tag is carried over unchanged, and the input item is not modified.
 */
using static LanteLor.Components.NavigationFlyout;

namespace LanteLor.Models
{
    public class FlyoutItem
    {
        private MenuItems _tag;
        private string _icon;
        private bool _visible;
        private string _text;

        public MenuItems Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public FlyoutItem(MenuItems tag, string icon, bool visible, string text)
        {
            Icon = icon;
            Tag = tag;
            Visible = visible;
            Text = text;
        }

        /// <summary>
        /// Example: an item with Visible true, given an update that sets only Text, yields a new
        /// visible item with the new text.
        /// </summary>
        public static FlyoutItem Apply(FlyoutItem flyoutItem, FlyoutItemUpdate update)
        {
            return new FlyoutItem(
              flyoutItem.Tag,
              update.Icon ?? flyoutItem.Icon,
              update.Visible ?? flyoutItem.Visible,
              update.Text ?? flyoutItem.Text
            );
        }
    }
}
