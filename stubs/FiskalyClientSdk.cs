// Stand-in for the fiscal signing vendor's .NET SDK (namespace Fiskaly.Client.Models), which no package
// registry here serves. FiskalyAPI.StartTransactionOld names only the response type and returns null.
namespace Fiskaly.Client.Models
{
    public class FiskalyHttpResponse
    {
    }
}
