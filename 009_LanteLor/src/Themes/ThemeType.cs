/*
 * The two themes the app can use, Light and Dark.
 */
namespace LanteLor.Themes
{
    public enum ThemeType
    {
        Light,
        Dark
    }
}
