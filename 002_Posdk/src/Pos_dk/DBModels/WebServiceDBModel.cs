namespace Pos_dk.DBModels
{
    public class WebServiceDBModel
    {
    }
}
