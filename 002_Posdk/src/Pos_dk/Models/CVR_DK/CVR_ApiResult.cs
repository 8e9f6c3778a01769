namespace Pos_dk.Models.CVR_DK
{
    public class CVR_ApiResult
    {
    }
}
