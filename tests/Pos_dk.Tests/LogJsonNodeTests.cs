/*
 * The test feeds JsonNodeFactory.ParseJson one JSON object and one text that is not JSON. It
 * checks node names, display values and nesting.
 */
using System.Linq;
using Pos_dk.Models;
using Xunit;

namespace Pos_dk.Tests
{
    // The log viewer shows a log entry's data as a tree.
    public class LogJsonNodeTests
    {
        [Fact]
        public void ParseJson_BuildsATreeAndShowsTextThatIsNoJsonAsRaw()
        {
            var roots = JsonNodeFactory.ParseJson("{\"status\":\"OK\",\"lines\":[{\"id\":7},null]}");

            Assert.Equal(new[] { "status", "lines" }, roots.Select(n => n.Name));
            Assert.Equal("OK", roots[0].DisplayValue);
            // An array shows its element count; its children are named by index.
            Assert.Equal("Array [2]", roots[1].DisplayValue);
            Assert.Equal(new[] { "[0]", "[1]" }, roots[1].Children.Select(n => n.Name));
            // An object inside the array has one child per property, and the number shows as its
            // text "7".
            Assert.Equal("7", roots[1].Children[0].Children.Single().DisplayValue);
            Assert.Equal("null", roots[1].Children[1].DisplayValue);

            // Text that is not JSON gives a single node named "Raw" holding the whole text.
            var raw = JsonNodeFactory.ParseJson("terminal offline").Single();
            Assert.Equal(new[] { "Raw", "terminal offline" }, new[] { raw.Name, raw.DisplayValue });
        }
    }
}
