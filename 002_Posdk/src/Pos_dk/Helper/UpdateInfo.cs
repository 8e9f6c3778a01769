namespace Pos_dk.Helper
{
    public class UpdateInfo
    {
    }
}
