/*
 * Window names, as passed to UIManager.Show and the loader.
 */
namespace com.ui
{
    public static class UIConstants
    {
        public const string WndMain = "WndMain";
        public const string WndNotice = "WndNotice";
        public const string WndOption = "WndOption";
        public const string WndAbout = "WndAbout";
    }
}
