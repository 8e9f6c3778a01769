namespace Pos_dk.Pages
{
    public class BestillingClass
    {
    }
}
