/*
 * Supplies a composite format string for XAML StringFormat, such as "{0:#,0.00}" for 2 places,
 * with the place count taken from CompanyInfo when the extension is created, so later changes are
 * not picked up.
 */
using System.Windows.Markup;

namespace Pos_dk.Helper.ViewHelper
{
    public class DynamicStringFormatExtension : MarkupExtension
    {
        private int IntDecimalPlaces { get; set; }

        public DynamicStringFormatExtension()
        {

            IntDecimalPlaces = GlobalInfo.CompanyInfo.DecimalPlace;

        }
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {


            var stringFormat = @"#,0.";

            // add the number of zeroes
            for (int i = 0; i < IntDecimalPlaces; i++)
            {
                stringFormat += "0";
            }
            return "{0:" + stringFormat + "}";
        }
    }
}
