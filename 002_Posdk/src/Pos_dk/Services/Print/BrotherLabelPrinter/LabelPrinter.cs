/*
 * Prints food labels on a label printer in two ways. Some methods fill named objects in a bpac
 * template document and print it through the SDK. Others draw directly with System.Drawing through
 * a PrintDocument aimed at the printer named in GlobalInfo.CompanyInfo.LabelPrinter. The drawing
 * methods turn label millimetres into 96-DPI pixels and shrink the font until the ingredient text
 * fits. They then lay out words one by one, bolding those that contain an allergy word. The table
 * method draws a bordered two-column grid, and each cell's text is sized by DrawTextInCell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text.RegularExpressions;
using bpac;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.View;
using ZXing.Common;

namespace Pos_dk.Services.Print.BrotherLabelPrinter
{
    public class LabelPrinter
    {
        /// <summary>
        /// Fills the ItemName, ItemText and AllergyProducts objects of a bpac template and prints
        /// qty copies; if the template cannot be opened, or lacks an ItemText object, nothing is
        /// printed and no message is shown.
        /// </summary>
        public void PrintLabelUsingTemplet62x100(string name, string ingredients, string allergyProducts, string templatePath, int qty)
        {
            Document doc = null;
            try
            {
                doc = new Document();
                if (doc.Open(templatePath))
                {
                    // The second argument lets the SDK keep the printer choice; the name comes
                    // from company settings, not from the template.
                    doc.SetPrinter(GlobalInfo.CompanyInfo.LabelPrinter, true);
                    // Only ItemText is checked; a template that has ItemText but not ItemName or
                    // AllergyProducts throws here and lands in the catch block.
                    if (doc.GetObject("ItemText") != null)
                    {
                        doc.GetObject("ItemName").Text = name;
                        doc.GetObject("ItemText").Text = ingredients;
                        doc.GetObject("AllergyProducts").Text = allergyProducts;
                        // Switches the document to whatever media the selected printer currently
                        // reports, so the template's own page size is replaced by the loaded roll.
                        doc.SetMediaByName(doc.Printer.GetMediaName(), true);
                        // StartPrint, PrintOut and EndPrint must run in this order; PrintOut
                        // queues qty copies and EndPrint sends the job.
                        doc.StartPrint("", PrintOptionConstants.bpoDefault);
                        doc.PrintOut(qty, PrintOptionConstants.bpoDefault);
                        doc.EndPrint();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any SDK failure, including a missing COM registration when Document is created,
                // is logged and then shown to the user in a modal dialog.
                GlobalInfo.WriteLog(nameof(PrintLabelUsingTemplet62x100), "LabelPrinter", ex.Message);
                new MessageBoxCustom("Please install the Brother SDK from this path: C:\\evmebexpos\\Common\\SetupFiles\\bsdkw34013_64us" + Environment.NewLine + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                // Runs on success and on failure so the template file is released; doc is null
                // only if the Document constructor itself threw.
                doc?.Close();
            }
        }

        /// <summary>
        /// Writes a nutrition table into a bpac template by object index rather than by name, then
        /// prints qty copies.
        /// </summary>
        public void PrintTableUsingTemplet62x100(string name, List<NutritionalFactModel> items, string templatePath, int qty)
        {

            Document doc = null;
            try
            {
                doc = new Document();
                if (doc.Open(templatePath))
                {
                    doc.GetObject("ItemName").Text = name;
                    // Objects are filled from index 13 downwards, two per item: the value with its
                    // unit first, then the name. With three items, indexes 13 to 8 are written and
                    // startIndex ends at 7.
                    int startIndex = 13;
                    for (int i = 0; i < items.Count; i++)
                    {
                        doc.SetText(startIndex--, items[i].Value.ToString() + " " + items[i].Unit);
                        doc.SetText(startIndex--, items[i].Name);


                    }
                    // Blanks every remaining lower index, so with three items objects 0 to 7 are
                    // cleared and no leftover template text prints.
                    for (int i = 0; i <= startIndex; i++)
                    {
                        doc.SetText(i, "");
                    }
                    doc.StartPrint("", PrintOptionConstants.bpoDefault);
                    doc.PrintOut(qty, PrintOptionConstants.bpoDefault);
                    doc.EndPrint();
                }
                else
                {
                    Console.WriteLine("Failed to open template.");
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(PrintTableUsingTemplet62x100), "LabelPrinter", ex.Message);
                new MessageBoxCustom("Please install the Brother SDK from this path: C:\\evmebexpos\\Common\\SetupFiles\\bsdkw34013_64us" + Environment.NewLine + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                doc?.Close();
            }

        }

        /// <summary>
        /// Draws the item name and its ingredients onto a 29 x 90 mm label and prints labelCount
        /// pages from one PrintDocument; allergy words are shown bold and upper-case.
        /// </summary>
        public void PrintOnSmallLabel29x90(string itemName, string ingredients, List<string> allergyWords, int labelCount)
        {
            string TextFormat = "Consolas";
            float initialFontSize = 20;
            Font normalFont = new Font(TextFormat, initialFontSize, FontStyle.Regular);
            Font boldFont = new Font(TextFormat, initialFontSize, FontStyle.Bold);
            Font itemNameFont = new Font(TextFormat, 12, FontStyle.Bold);

            // Label dimensions in mm
            float printableWidthMM = 90f;  // Printable area width
            float printableHeightMM = 29f; // Printable area height
                                           // Convert mm to pixels at 96 DPI
            float printableWidth = printableWidthMM * 96 / 25.4f;
            // At 96 DPI, 90 mm gives about 340.2 px of width and 29 mm gives about 109.6 px of
            // height.
            float printableHeight = printableHeightMM * 96 / 25.4f;

            PrintDocument printDoc = new PrintDocument
            {
                PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.LabelPrinter }
            };

            // The handler runs once for each Print call below; HasMorePages is never set, so each
            // call yields one page.
            printDoc.PrintPage += (sender, e) =>
            {
                var g = e.Graphics;
                RectangleF textArea = new RectangleF(5, 5, printableWidth - 10, printableHeight - 10);

                PointF point = new PointF(textArea.X, textArea.Y); //for name 

                float fontSize = initialFontSize;
                SizeF textSize;

                // Starts at 20 and steps down by 0.5 until the ingredients, wrapped to the
                // text-area width, fit both ways; below 5 it stops and uses the last size tried.
                // The old fonts are disposed before being replaced, so each label does not leak
                // two fonts per step.
                do
                {
                    normalFont.Dispose();
                    boldFont.Dispose();
                    normalFont = new Font(TextFormat, fontSize, FontStyle.Regular);
                    boldFont = new Font(TextFormat, fontSize, FontStyle.Bold);

                    textSize = g.MeasureString(ingredients, normalFont, (int)textArea.Width);
                    if (textSize.Width <= textArea.Width && textSize.Height <= textArea.Height) break;

                    fontSize -= 0.5f;

                } while (fontSize > 5);

                // Split ingredients by spaces, commas, etc.
                string[] words = ingredients.Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries);

                // Start drawing text in the printable area
                float x = textArea.X;
                float y = point.Y;
                // Draw the label prefix in bold
                g.DrawString(itemName + " : ", itemNameFont, Brushes.Black, x, y);
                // The advance is measured without the colon, so ingredients start 5 px past the
                // name plus a space.
                textSize = g.MeasureString(itemName + " ", itemNameFont);
                x += textSize.Width + 5; // Start ingredients after prefix
                // Words come from splitting on space, comma and period with the separators
                // dropped, so only single spaces separate them on the label.
                foreach (string word in words)
                {
                    // The match is a case-insensitive substring test, so an allergy word of "milk"
                    // also bolds "Buttermilk".
                    bool isBold = allergyWords.Any(allergy =>
                        word.IndexOf(allergy, StringComparison.OrdinalIgnoreCase) >= 0);
                    Font wordFont = isBold ? boldFont : normalFont;
                    textSize = g.MeasureString(word + " ", wordFont);

                    // Words wrap as whole units; the line step is the font size in points plus 5,
                    // used directly as pixels.
                    if (x + textSize.Width > textArea.Right)
                    {
                        x = textArea.X;
                        y += fontSize + 5;
                    }

                    // Bold words are drawn upper-case without the trailing space, while x still
                    // advances by the width measured with the space.
                    g.DrawString(isBold ? word.ToUpper() : word + " ", wordFont, Brushes.Black, x, y);
                    x += textSize.Width;
                }
            };

            // The same document is printed repeatedly; fonts are disposed only after all copies
            // are done, because the handler still uses them.
            for (int i = 0; i < labelCount; i++)
                printDoc.Print();
            printDoc.Dispose();
            normalFont.Dispose();
            boldFont.Dispose();
            itemNameFont.Dispose();
        }

        /// <summary>
        /// Prints labelCount 62 x 100 mm labels, each from its own PrintDocument: the name in red,
        /// then the wrapped ingredients with allergy words in bold.
        /// </summary>
        public void Print62x100(string itemName, string ingredients, List<string> allergyWords, List<string> whitelistWords, int labelCount)
        {
            string TextFormat = "Consolas";
            float initialFontSize = 20;
            Font normalFont = new Font(TextFormat, initialFontSize, FontStyle.Regular);
            Font boldFont = new Font(TextFormat, initialFontSize, FontStyle.Bold);

            // Label dimensions in mm
            float printableWidthMM = 100f;  // Printable area width
            float printableHeightMM = 62f; // Printable area height
                                           // Convert mm to pixels at 96 DPI
            float printableWidth = printableWidthMM * 96 / 25.4f;
            float printableHeight = printableHeightMM * 96 / 25.4f;

            // A new PrintDocument per copy gives each label its own print job.
            for (int i = 0; i < labelCount; i++)
            {

                PrintDocument printDoc = new PrintDocument
                {
                    PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.LabelPrinter }
                };

                printDoc.PrintPage += (sender, e) =>
                {
                    var g = e.Graphics;
                    RectangleF textArea = new RectangleF(5, 5, printableWidth - 10, printableHeight - 10);
                    float lineSpacing = 30;
                    // Draw the name separately
                    PointF point = new PointF(textArea.X, textArea.Y); //for name 
                    // The name is drawn before the font is shrunk, so it uses whatever boldFont
                    // holds when the page starts.
                    g.DrawString(itemName, boldFont, Brushes.Red, point);

                    // creating space for next sentece
                    point.Y += lineSpacing; // then for ingredients

                    float fontSize = initialFontSize;
                    SizeF textSize;

                    // Same shrinking rule as the small label: 0.5-point steps from 20, stopping
                    // once the wrapped text fits or the size reaches 5.
                    do
                    {
                        normalFont = new Font(TextFormat, fontSize, FontStyle.Regular);
                        boldFont = new Font(TextFormat, fontSize, FontStyle.Bold);

                        textSize = g.MeasureString(ingredients, normalFont, (int)textArea.Width);
                        if (textSize.Width <= textArea.Width && textSize.Height <= textArea.Height) break;

                        fontSize -= 0.5f;

                    } while (fontSize > 5);

                    // Split ingredients into words, keeping the separators
                    string[] words = Regex.Split(ingredients, @"(\W+)");

                    // Start drawing text in the printable area
                    float x = textArea.X;
                    // The capturing group in the Regex.Split call keeps the separators, so "Milk,
                    // eggs" splits into "Milk", ", " and "eggs", and punctuation is drawn between
                    // words.
                    float y = point.Y;

                    foreach (string word in words)
                    {
                        bool isBold = false;
                        // A whitelist entry must equal the whole token, ignoring case, and it
                        // overrides any allergy substring match inside that token.
                        if (whitelistWords.Any(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Words in whitelistWords are never bold
                            isBold = false;
                        }
                        else
                        {
                            isBold = allergyWords.Any(allergy =>
                        word.IndexOf(allergy, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        Font wordFont = isBold ? boldFont : normalFont;
                        textSize = g.MeasureString(word, wordFont);

                        // Separators are laid out like words, so a line can wrap before a comma or
                        // space as well as before a word.
                        if (x + textSize.Width > textArea.Right)
                        {
                            x = textArea.X;
                            y += fontSize + 5; // Adjust line height
                        }

                        g.DrawString(word, wordFont, Brushes.Black, x, y);
                        x += textSize.Width;
                    }
                };

                printDoc.Print();
            }
        }

        /// <summary>
        /// Prints labelCount labels on 62 x 29 mm stock by rotating the drawing 90 degrees, so text
        /// runs along the 62 mm side. It follows the same word and allergy rules as Print62x100.
        /// </summary>
        public void Print62x29(string itemName, string ingredients, List<string> allergyWords, List<string> WhitelistWords, int labelCount)
        {
            // Flatten line breaks in the name
            itemName = itemName.Replace("\r\n", " ").Replace("\n", " ");
            string TextFormat = "Consolas";
            float initialFontSize = 20;
            Font normalFont = new Font(TextFormat, initialFontSize, FontStyle.Regular);
            Font boldFont = new Font(TextFormat, initialFontSize, FontStyle.Bold);

            // Label dimensions in mm
            float printableWidthMM = 29f;  // Printable area width
            float printableHeightMM = 62f; // Printable area height
                                           // Convert mm to pixels at 96 DPI
            float printableWidth = printableWidthMM * 96 / 25.4f;
            float printableHeight = printableHeightMM * 96 / 25.4f;
            float lineSpacing = 12;
            // The 12 px lineSpacing is the gap between the name and the first ingredient line.
            for (int i = 0; i < labelCount; i++)
            {

                PrintDocument printDoc = new PrintDocument
                {
                    PrinterSettings = { PrinterName = GlobalInfo.CompanyInfo.LabelPrinter }
                };

                printDoc.PrintPage += (sender, e) =>
                {
                    var g = e.Graphics;

                    // Rotate the graphics object by 90 degrees
                    g.TranslateTransform(printableWidth, 0);
                    // Together with the translation by the short-side width (about 109.6 px), this
                    // turns the page so that drawn x runs down the long edge.
                    g.RotateTransform(90);


                    // After rotation the text area is about 224.3 px wide (62 mm less 10) and 84.6
                    // px high (29 mm less 25).
                    RectangleF textArea = new RectangleF(
                        5,  // X position of text area
                        5,  // Y position of text area
                        printableHeight - 10,  // Width of text area (after rotation)
                        printableWidth - 25);     // Height of text area (after rotation))
                    PointF point = new PointF(textArea.X, textArea.Y + 15); //for name 
                    float fontSize = initialFontSize;
                    SizeF textSize;
                    // This loop has no lower size limit and reduces fontSize after each
                    // measurement, so the final size is 0.5 below the one that fit: if 20 fits at
                    // once, the loop exits with 19.5.
                    do
                    {
                        normalFont = new Font(TextFormat, fontSize, FontStyle.Regular);
                        boldFont = new Font(TextFormat, fontSize, FontStyle.Bold);
                        textSize = g.MeasureString(ingredients, normalFont, (int)textArea.Width);
                        fontSize -= 0.5f;

                    } while (textSize.Width > textArea.Width || textSize.Height > textArea.Height);

                    // The fonts are rebuilt at the final, already reduced size; the name uses that
                    // same size in bold red.
                    normalFont = new Font(TextFormat, fontSize, FontStyle.Regular);
                    boldFont = new Font(TextFormat, fontSize, FontStyle.Bold);
                    // Draw the name separately with large font size
                    Font bigFont = new Font(TextFormat, fontSize, FontStyle.Bold);
                    g.DrawString(itemName, bigFont, Brushes.Red, point);

                    // creating space for next sentece
                    point.Y += lineSpacing; // then for ingredients

                    // Split ingredients into words, keeping the separators
                    string[] words = Regex.Split(ingredients, @"(\W+)");

                    // Start drawing text in the printable area
                    float x = textArea.X;
                    float y = point.Y;

                    foreach (string word in words)
                    {
                        // Check if the word is a space or empty
                        if (string.IsNullOrWhiteSpace(word))
                        {
                            // Handle spaces/empty strings by adding the width of a space to x
                            x += g.MeasureString(word, normalFont).Width;
                            // Whitespace-only tokens just move x by their measured width and can
                            // never trigger a wrap.
                            continue; // Skip to the next word
                        }

                        bool isBold = false;
                        // Whitelisted tokens stay regular; any other token containing an allergy
                        // word is drawn bold and upper-case.
                        if (WhitelistWords.Any(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Words in whitelistWords are never bold
                            isBold = false;
                        }
                        else
                        {
                            isBold = allergyWords.Any(allergy =>
                        word.IndexOf(allergy, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        Font wordFont = isBold ? boldFont : normalFont;
                        SizeF wordSize = g.MeasureString(word, wordFont);

                        if (x + wordSize.Width > textArea.Right)
                        {
                            // Handle words that don't fit on the current line
                            x = textArea.X;  // New line
                            y += fontSize + 5; // Adjust line height
                        }

                        // Width was measured on the original casing, so an upper-cased bold word
                        // can take slightly more room than was reserved for it.
                        g.DrawString(isBold ? word.ToUpper() : word, wordFont, Brushes.Black, x, y);
                        x += wordSize.Width;
                    }
                };

                printDoc.Print();
            }
        }

        public void ConfigureAndPrint(string printerName, int labelWidth, int labelHeight)
        {
        }

        /// <summary>
        /// Draws a bordered two-column nutrition table with a title row on a custom-sized page and
        /// prints labelCount copies, one PrintDocument each.
        /// </summary>
        public void PrintBrotherTemplateTablePage(string name, List<NutritionalFactModel> items, string templatePath, int labelCount)
        {

            float printableWidthMM = 60f;  // Printable area width
            float printableHeightMM = 23f; // Printable area height
                                           // Convert mm to pixels at 96 DPI
            float printableWidth = printableWidthMM * 96 / 25.4f;
            float printableHeight = printableHeightMM * 96 / 25.4f;

            for (int copy = 0; copy < labelCount; copy++)
            {

                // Define the print document
                PrintDocument printDoc = new PrintDocument();

                // Set the custom page size (in hundredths of an inch)
                System.Drawing.Printing.PaperSize customPaperSize = new System.Drawing.Printing.PaperSize("Custom", 244, 114);
                // The size is in hundredths of an inch, so 244 x 114 sets a page of 2.44 x 1.14
                // inches.
                printDoc.DefaultPageSettings.PaperSize = customPaperSize;
                printDoc.PrinterSettings.PrinterName = GlobalInfo.CompanyInfo.LabelPrinter;

                printDoc.PrintPage += (sender, e) =>
                {

                    // Define table properties
                    int totalRows = items.Count() + 1;
                    // One header row plus one row per item; with three items the usable height of
                    // 86.9 - 20 px is split into four rows of about 16.7 px, and each column is
                    // half of 226.8 px, about 113.4 px.
                    int totalColumns = 2; // split 50/50
                    var rowHeights = (printableHeight - 20) / totalRows; // Height per row
                    float columnWidth = (printableWidth) / totalColumns; // Width per column

                    // Print the title
                    Font titleFont = new Font("Arial", 12, FontStyle.Bold);
                    SizeF titleSize = e.Graphics.MeasureString(name, titleFont);
                    // The title shrinks one point at a time from 12 until it fits the table width,
                    // stopping at 5; only width is checked.
                    while (titleSize.Width > printableWidth && titleFont.Size > 5) // Ensure font fits and doesn't get too small
                    {
                        titleFont = new Font(titleFont.FontFamily, titleFont.Size - 1, FontStyle.Bold); // Reduce font size
                        titleSize = e.Graphics.MeasureString(name, titleFont); // Recalculate size after font change
                    }

                    float titleHeight = titleSize.Height; // Title height for table start position
                    e.Graphics.DrawString(name, titleFont, Brushes.Black, 0, 0);

                    // Define table start position (below title)
                    float tableStartX = 0;
                    // The grid begins 5 px below the measured title height, so a smaller title
                    // font moves the whole table up.
                    float tableStartY = titleHeight + 5;

                    // Draw the table borders
                    e.Graphics.DrawRectangle(Pens.Black, tableStartX, tableStartY, printableWidth, rowHeights * totalRows);

                    // Draw row borders
                    for (int i = 1; i < totalRows; i++)
                    {
                        float y = tableStartY + i * rowHeights;
                        e.Graphics.DrawLine(Pens.Black, tableStartX, y, tableStartX + printableWidth, y);
                    }

                    // Draw column borders
                    for (int i = 1; i < totalColumns; i++)
                    {
                        float x = tableStartX + i * columnWidth;
                        e.Graphics.DrawLine(Pens.Black, x, tableStartY, x, tableStartY + rowHeights * totalRows);
                    }

                    // Draw header row
                    var Row = 0;
                    DrawTextInCell(e.Graphics, "Name", (0 * columnWidth), tableStartY + Row * rowHeights, columnWidth, rowHeights);
                    DrawTextInCell(e.Graphics, "100 GR indeholder", (1 * columnWidth), tableStartY + Row * rowHeights, columnWidth, rowHeights);



                    // Draw table content from the items
                    foreach (var item in items)
                    {
                        // Row is incremented before drawing, so item rows start at index 1, under
                        // the header.
                        Row++;
                        DrawTextInCell(e.Graphics, item.Name, (0 * columnWidth), tableStartY + Row * rowHeights, columnWidth, rowHeights);
                        DrawTextInCell(e.Graphics, item.Value.ToString(), (1 * columnWidth), tableStartY + Row * rowHeights, columnWidth, rowHeights);


                    }
                };



                printDoc.Print();
            }

        }

        // Utility function to draw text in each cell
        private static void DrawTextInCell(Graphics graphics, string text, float x, float y, float width, float height)
        {
            // Define the initial font and check if text fits within the cell
            Font font = new Font("Arial", 12);
            // Each cell begins at 12-point Arial and shrinks one point at a time until the text
            // fits the cell less a 5 px margin in both directions, or the size reaches 5.
            SizeF textSize = graphics.MeasureString(text, font);

            // Decrease font size until text fits within the cell width and height
            while ((textSize.Width > width - 5 || textSize.Height > height - 5) && font.Size > 5)
            {
                // A new Font is created on each step without disposing the previous one.
                font = new Font(font.FontFamily, font.Size - 1);
                textSize = graphics.MeasureString(text, font);
            }

            // Draw the text in the cell
            if (textSize.Width > width - 5)
            {
                // If the text is too wide, center it within the cell rectangle
                var format = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
                // Text that is still too wide at the smallest size is drawn into the cell
                // rectangle with centred alignment, letting GDI+ wrap and clip it; otherwise the
                // text is centred by hand from its measured size.
                RectangleF layoutRect = new RectangleF(x, y, width, height);
                graphics.DrawString(text, font, Brushes.Black, layoutRect, format);
            }
            else
            {
                // Center align the text normally
                float textX = x + (width - textSize.Width) / 2;
                float textY = y + (height - textSize.Height) / 2;
                graphics.DrawString(text, font, Brushes.Black, textX, textY);
            }
        }
    }
}
