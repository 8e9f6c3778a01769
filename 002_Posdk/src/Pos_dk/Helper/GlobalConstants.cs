/*
 * Fixed values shared by the printing code: the font used on the shelf/price labels.
 */
namespace Pos_dk.Helper
{
    public static class GlobalConstants
    {
        public const string LABEL_FONT_NAME = "Consolas";
    }
}
