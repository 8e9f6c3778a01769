using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Pos_dk.Models.VexelPay;
using Xunit;

namespace Pos_dk.Tests
{
    // The DALVARIO PAX terminal's answers: its statuses and its X report's totals come as JSON text
    // inside the JSON and are read into lists.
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

        // The X report the terminal returns is read into the (internal) VexelPayZXReportModel to
        // reconcile card sales; its reportTotals come as a JSON array or as text holding one.
        [Fact]
        public void XReport_ReportTotalsAreReadWhetherSentAsArrayOrAsText()
        {
            var report = typeof(VexelPayReportTotalModel).Assembly.GetType("Pos_dk.Models.VexelPay.VexelPayZXReportModel", true);
            object Read(string json) => JsonConvert.DeserializeObject(json, report);
            string[] Totals(object model) =>
                ((IEnumerable)report.GetProperty("reportTotals").GetValue(model)).Cast<VexelPayReportTotalModel>().Select(t => t.a).ToArray();

            Assert.Equal(new[] { "VISA", "DK" }, Totals(Read("{\"reportTotals\":\"[{\\\"a\\\":\\\"VISA\\\"},{\\\"a\\\":\\\"DK\\\"}]\"}")));
            Assert.Equal(new[] { "MC" }, Totals(Read("{\"reportTotals\":[{\"a\":\"MC\"}]}")));
            Assert.Equal(new[] { "MC" }, Totals(Read("{\"reportTotals\":\"{\\\"a\\\":\\\"MC\\\"}\"}")));
            Assert.Empty(Totals(Read("{\"reportTotals\":\" \"}")));
        }
    }
}
