namespace Pos_dk.Resources.Localization
{
    /// <summary>
    /// Localised texts of the sale screen that are not among the language table's messages.
    /// </summary>
    public static class Translate
    {
        public static string Terminal_not_Connected => "Terminal not connected";
    }
}
