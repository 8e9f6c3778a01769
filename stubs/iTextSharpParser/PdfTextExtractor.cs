/*
 * STAND-IN for iTextSharp's text extraction (iTextSharp.text.pdf.parser.PdfTextExtractor), which the
 * LGPL iTextSharp port the POS uses does not contain. It reads the page's content stream with that
 * port's PdfReader and content parser and returns the text shown by the Tj, TJ, ' and " operators,
 * starting a new line on Td, TD, T* and at each text object. Strings are read as PDF text strings
 * (PDFDocEncoding or UTF-16), so fonts with their own encodings or CID fonts may come out garbled.
 */
using System.Collections.Generic;
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber)
        {
            byte[] content = reader.GetPageContent(pageNumber);
            var parser = new PdfContentParser(new PrTokeniser(content));
            var operands = new List<PdfObject>();
            var text = new StringBuilder();

            while (parser.Parse(operands).Count > 0)
            {
                string op = operands[operands.Count - 1].ToString();
                switch (op)
                {
                    case "Tj":
                        AppendString(text, operands[0]);
                        break;
                    case "'":
                        NewLine(text);
                        AppendString(text, operands[0]);
                        break;
                    case "\"":
                        NewLine(text);
                        AppendString(text, operands[2]);
                        break;
                    case "TJ":
                        foreach (PdfObject part in ((PdfArray)operands[0]).ArrayList)
                        {
                            if (part is PdfNumber number && number.FloatValue < -200)
                                text.Append(' ');
                            else
                                AppendString(text, part);
                        }
                        break;
                    case "Td":
                    case "TD":
                    case "T*":
                    case "BT":
                        NewLine(text);
                        break;
                }
            }

            return text.ToString();
        }

        private static void AppendString(StringBuilder text, PdfObject obj)
        {
            if (obj is PdfString str)
                text.Append(str.ToUnicodeString());
        }

        private static void NewLine(StringBuilder text)
        {
            if (text.Length > 0 && text[text.Length - 1] != '\n')
                text.Append('\n');
        }
    }
}
