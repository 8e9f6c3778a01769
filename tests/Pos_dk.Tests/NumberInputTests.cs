/*
 * Each test checks the TryParse helpers under Danish culture. The helpers either return the
 * accepted text for an input field or turn text into numbers, falling back to the old text or to
 * zero.
 */
using System.Globalization;
using System.Threading;
using Pos_dk.Helper;
using Xunit;

namespace Pos_dk.Tests
{
    // The POS runs in Danish culture (App.SetDanishCulture): comma is the decimal separator.
    public class NumberInputTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this constructor sets da-DK on the
        /// running thread before every test.
        /// </summary>
        public NumberInputTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
        }

        [Fact]
        public void AcceptDecimal_TakesDotOrCommaAndKeepsOldValueOnBadInput()
        {
            // The typed dot becomes the culture's comma.
            Assert.Equal("12,5", TryParse.AcceptDecimal("12", "12.5"));
            Assert.Equal("0,", TryParse.AcceptDecimal("", ","));
            // "1.234,5" comes back as "1234,5", so a dot before a comma is dropped as a thousands
            // separator.
            Assert.Equal("1234,5", TryParse.AcceptDecimal("", "1.234,5"));
            Assert.Equal("12", TryParse.AcceptDecimal("12", "12a"));
        }

        [Fact]
        public void AcceptDecimalWithNegativeValue_AllowsLeadingMinus()
        {
            Assert.Equal("-3,25", TryParse.AcceptDecimalWithNigativValue("", "-3.25"));
            // A minus anywhere but first is refused, and the old text "5" is kept.
            Assert.Equal("5", TryParse.AcceptDecimalWithNigativValue("5", "5-"));
        }

        [Fact]
        public void AcceptDecimalWithNegativeValue_KeepsTrailingCommaWhileTyping()
        {
            Assert.Equal("12,", TryParse.AcceptDecimalWithNigativValue("12", "12,"));
        }

        [Fact]
        public void TextToNumber_FallsBackToZeroAndRoundsToTwoPlaces()
        {
            Assert.Equal(0, TryParse.ReturnIntFromText("abc"));
            // The midpoint 12,345 rounds up to 12,35; rounding half to even would give 12,34.
            Assert.Equal(12.35m, TryParse.Return2DecimalFromText("12,345"));
            Assert.Equal(0m, TryParse.ReturnDecimalFromText(null));
        }
    }
}
