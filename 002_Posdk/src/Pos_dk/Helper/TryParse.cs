/*
 * Holds parse and format helpers for user-typed text. The parsers turn strings into int, decimal,
 * double or DateTime, returning 0 or the fixed 1900 date instead of throwing. AcceptDecimal and
 * AcceptDecimalWithNigativValue act as input filters: they return a comma-decimal form of the new
 * text when it matches their pattern, and otherwise keep the old text. NumberFormat prints a
 * number with the company's decimal places, using the current culture's separators.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pos_dk.Helper
{
    public static class TryParse
    {
        /// <summary>
        /// Returns 0 for null, "", "0" or anything Int32.TryParse rejects under the current
        /// culture. For example, "12,5" gives 0 instead of 12.
        /// </summary>
        public static int ReturnIntFromText(this string txt)
        {
            Int32 result1 = 0;
            Int32 returnValue = 0;
            if (txt != "" && txt != "0" && txt != null)
            {
                if (Int32.TryParse(txt, out result1))
                {
                    returnValue = result1;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Null, empty or whitespace-only text, and text that cannot be parsed under the current
        /// culture, give 0.
        /// </summary>
        public static decimal ReturnDecimalFromText(this string txt)
        {
            Decimal result = 0;
            Decimal returnValue = 0;
            if (!string.IsNullOrWhiteSpace(txt))
            {
                if (Decimal.TryParse(txt, out result))
                {
                    returnValue = result;
                }
            }
            return returnValue;
        }

        public static DateTime ReturnDateTimeFromText(this string txt)
        {
            DateTime result;
            // Fallback date. Day and month are both 12, so the text reads the same whether the
            // culture puts day or month first.
            DateTime returnValue = DateTime.Parse("12/12/1900");
            if (txt != "" && txt != "0" && txt != null)
            {
                if (DateTime.TryParse(txt, out result))
                {
                    returnValue = result;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Parses exactly against the given pattern with the invariant culture, day first by
        /// default. A null pattern means the current UI culture's sortable pattern. Text that does
        /// not match returns the 1900 fallback date.
        /// </summary>
        public static DateTime GetPCDateFormat(string stringDate,string sysUIFormat="dd-MM-yyyy")
        {
            if (sysUIFormat == null)
            {
                sysUIFormat = CultureInfo.CurrentUICulture.DateTimeFormat.SortableDateTimePattern;
            }
            if (DateTime.TryParseExact(stringDate, sysUIFormat, 
                                       CultureInfo.InvariantCulture,
                                       DateTimeStyles.None,                
                                       out DateTime dtResult))
                return dtResult;
            else
                return DateTime.Parse("12/12/1900");
        }
        public static string GetDanishDateFormat(DateTime date)
        {
            // Produces the same pattern that GetPCDateFormat expects by default, so its output
            // parses back with that method.
            return date.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// Parses with the current culture, then formats to two decimals and parses again to round.
        /// Example: 3.456 gives 3.46. Zero and failed parses skip the rounding and return 0.
        /// </summary>
        public static Decimal Return2DecimalFromText(this string txt)
        {
            Decimal result = 0;
            Decimal returnValue = 0;
            Decimal retval = 0;
            if (txt != "" && txt != "0" && txt != null)
            {
                if (Decimal.TryParse(txt, out result))
                {
                    returnValue = result;
                }
            }

            if (returnValue != 0 )
            {
                retval = Decimal.Parse(string.Format("{0:0.00}", returnValue));
            }

            return retval;
        }
        /// <summary>
        /// Rounds to two decimals by formatting and parsing again under the current culture. Zero
        /// is returned without formatting.
        /// </summary>
        public static Decimal Return2DecimalFromDecimal(this decimal txt)
        {
            Decimal result = 0;
          
            if (txt != 0)
            {
                result = Decimal.Parse(string.Format("{0:0.00}", txt));
            }

            return result;
        }

        /// <summary>
        /// Rounds halves away from zero, so 7.125 becomes 7.13. Empty text, null and text that
        /// cannot be parsed all give 0, because TryParse sets the result to 0 when it fails.
        /// </summary>
        public static Double Return2DoubleFromtxt(this string txt)
        {
            double result = 0;
            if (txt != "")
            {
                if (Double.TryParse(txt, out result))
                {
                    result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
                }
            }
            return result;
        }

        public static string ReturnStringFromString(string txt)
        {
            if(txt == null)
            {
                return "";
            }
            else { return txt; }
             
        }

        /// <summary>
        /// Returns the last length characters, so "12345678" with 4 gives "5678". When length is at
        /// least the text's length, the whole text comes back.
        /// </summary>
        public static string GetLast(string text, int length)
        {
            if (length >= text.Length)
                return text;
            else
                return text.Substring(text.Length - length);
        }

        /// <summary>
        /// Filters a value typed into a field that may be negative. It returns "" for null, and the
        /// old value for blank text or text that does not match the pattern.
        /// </summary>
        public static string AcceptDecimalWithNigativValue(string oldValue, string newValue)
        {
            if(newValue == null)
            {
                return "";
            }
            string value = string.Empty;
            var regex = new Regex(@"^-?(\d+[,]?\d*|[,]\d+)$");
           
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                // Typing just the separator, with or without a minus sign, becomes a leading zero,
                // so "-," becomes "-0,".
                if(newValue == "-,")
                {
                    newValue = "-0,";
                }
                else if (newValue == ",")
                {
                    newValue = "0,";
                }
                // When a comma is present, points are treated as grouping and removed. Otherwise a
                // point is taken as the decimal separator and becomes a comma.
                if (newValue.Contains(","))
                {
                    newValue = newValue.Replace(".", "");
                }
                else
                {
                    newValue = newValue.Replace(".", ",");
                }

                if (regex.IsMatch(newValue))
                {
                    decimal decimalValue;
                    // A trailing comma is kept as typed so the user can go on typing decimals.
                    // Other values go through decimal.TryParse, which normalises them, so "007"
                    // becomes "7".
                    if (newValue.EndsWith(","))
                    {
                        value = newValue;
                    }
                    else if (decimal.TryParse(newValue, out decimalValue))
                    {
                        value = decimalValue.ToString().Replace(".", ",");
                    }
                }
                else
                {
                    value = oldValue;
                }
            }
            else
            {
                value = oldValue;
            }
            return value;
        }

        /// <summary>
        /// A decimal filter similar to the one above, with two differences: blank text returns ""
        /// instead of the old value, and a minus sign passes the pattern only together with a
        /// comma, so "-5," is kept but "-5" is not.
        /// </summary>
        public static string AcceptDecimal(string oldValue, string newValue)
        {
            if (newValue == null)
            {
                return "";
            }
            // With both separators present, points are taken as grouping and removed, so "1.234,5"
            // becomes "1234,5".
            if(newValue.Contains(".") && newValue.Contains(","))
            {
                newValue = newValue.Replace(".", "");
            }
            string value = string.Empty;
            var regex1 = new Regex(@"^(\-?\d+[,]\d*|\d*[,]?\d+)$");

            if (!string.IsNullOrWhiteSpace(newValue))
            {
                if (newValue.ToString() == ",")
                    newValue = "0" + newValue;

                if (regex1.IsMatch(newValue.Replace(".", ",")))
                {
                    // The accepted value always uses a comma, so "2.5" comes back as "2,5".
                    value = newValue.Replace(".", ",");
                }
                else
                {
                    value = oldValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns "" for null or blank input and throws FormatException for text that is not a
        /// number. Otherwise the result has the company's decimal places and the current culture's
        /// separators.
        /// </summary>
        public static string NumberFormat(this Object input)
        {
            if (input == null) return "";
            if (string.IsNullOrWhiteSpace(input.ToString())) return "";

            string text = input.ToString();
            if (text.Contains(",") && text.Contains("."))
            {
                // Hvis både komma og punktum er tilstede, bestemmes det decimale skilletegn
                int commaIndex = text.LastIndexOf(',');
                int dotIndex = text.LastIndexOf('.');

                // Whichever separator appears last is taken as the decimal one. Example:
                // "1,234.56" has the point last, so the comma is removed and the text parses as
                // 1234.56.
                if (commaIndex > dotIndex)
                {
                    text = text.Replace(".", ""); // Komma som decimalskilletegn, fjern punktum
                }
                else
                {
                    text = text.Replace(",", ""); // Punktum som decimalskilletegn, fjern komma
                }
            }
            else if (text.Contains(","))
            {
                // Hvis kun komma, anvend det som decimalskilletegn
                text = text.Replace(",", ".");
            }
            // Hvis kun punktum, går den som den er

            decimal number;
            if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Input string is not a valid decimal number.");
            }

            // Sikrer at antallet af decimaler vises korrekt baseret på virksomhedens indstillinger
            int decimalPlaces = Math.Max(0, GlobalInfo.CompanyInfo.DecimalPlace);
            string format = $"{{0:N{decimalPlaces}}}";

            return string.Format(CultureInfo.CurrentCulture, format, number);
        }

        public static string NumberFormatOld2(Object input)
        {
            // Replace all '.' with ','
            string numberS1 = input.ToString().Replace('.', ',');
            // Builds a pattern with one '0' per company decimal place, so 2 places give "#,0.00".
            string pattern = "#,0.";
            for (var i = 0; i < GlobalInfo.CompanyInfo.DecimalPlace; i++)
            {
                pattern += "0";
            }
            return string.Format("{0:" + pattern + "}", numberS1);
        }

        public static string NumberFormatOld(string number)
        {
            // Builds the same pattern as NumberFormatOld2, but without the point-to-comma swap.
            string pattern = "#,0.";
            for (var i = 0; i < GlobalInfo.CompanyInfo.DecimalPlace; i++)
            {
                pattern += "0";
            }
            return string.Format("{0:" + pattern + "}", number);
        }
    }
}
