using System.Linq;
using Newtonsoft.Json;
using Pos_dk.Models.VexelPay;
using Xunit;

namespace Pos_dk.Tests
{
    public class VexelPayModelTests
    {
        [Fact]
        public void TerminalResponse_StatusesTextIsParsedIntoStatusList()
        {
            var response = JsonConvert.DeserializeObject<DALVARIOResponseModel>(
                "{\"Statuses\":\"[{\\\"statusDescription\\\":\\\"x\\\",\\\"statusValue\\\":3},{\\\"statusValue\\\":7}]\"}");

            Assert.Equal(new[] { 3, 7 }, response.GetStatusesList().Select(s => s.statusValue));
            Assert.Empty(new DALVARIOResponseModel { Statuses = " " }.GetStatusesList());
        }
    }
}
