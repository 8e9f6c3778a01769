namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A web shop customer as the WooCommerce REST API lists it; the customer worker only fetches
    /// the list and reads no field of it.
    /// </summary>
    public class WP_CustomerModel
    {
    }
}
