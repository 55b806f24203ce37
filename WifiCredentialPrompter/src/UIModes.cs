namespace WifiCredentialPrompter
{
    /// <summary>
    /// Index of a theme in MainWindow.ThemeList.
    /// </summary>
    public enum UIModes
    {
        /// <summary>
        /// Each value must equal its theme's position in ThemeList, so reordering either picks the
        /// wrong theme.
        /// </summary>
        DARK_NUTMETAL = 0,
        LIGHT_NUTMETAL = 1
    }
}
