namespace Pos_dk.Models.WordPress
{
    public class WP_ImageModel
    {
    }
}
