/*
 * Rejects a quantity whose decimal value, as parsed by ReturnDecimalFromText, is below 1, so 0 or
 * 0.5 fail and 1 passes; null becomes empty text first.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Pos_dk.Helper
{
    public class MinimumQuantityValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value?.ToString() ?? "";

            decimal converted = TryParse.ReturnDecimalFromText(text);

            if (converted < 1)
            {
                return new ValidationResult(false, "Quantity must be 1 or more");
            }

            return ValidationResult.ValidResult;
        }
    }
}
