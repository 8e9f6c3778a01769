/*
 * Turns product data into ZPL text for Zebra label printers: a boxed nutrition table, a combined
 * label with rasterized ingredient text beside that table, and price labels sent straight to the
 * printer. Millimetre settings, largely read from GlobalInfo.CompanyInfo.Computer, are converted
 * to printer dots, and font heights come from loops that step down from a maximum until a
 * character-count width estimate fits. For the combined label, RenderIngredientsWithAllergy
 * measures and draws text into a bitmap, BitmapToGfaSnippet packs it as a ^GFA hex graphic, and
 * BuildNutritionalFactsEmbedded appends the table fields. The price label methods share one layout
 * scheme but differ in offsets and zero-cent handling.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms; // for TextRenderer
namespace Pos_dk.Services.Print.Zebra
{
    /// <summary>
    /// Holds no fields, so nothing carries over between calls; label sizes that are not passed in
    /// are read from GlobalInfo.CompanyInfo.Computer afresh on every call.
    /// </summary>
    public static class ZebraPrintService
    {

        /// <summary>
        /// Returns a ZPL fragment without ^XA/^XZ, meant to sit inside a larger format.
        /// labelWidthMm is the table width and originXmm its left offset on the page; the height is
        /// not a parameter but LabelHeight plus four times LabelMarginY from the global settings.
        /// facts may be null or empty, in which case one empty bordered box is still drawn.
        /// </summary>
        public static string BuildNutritionalFactsEmbedded(
string headerText,
List<NutritionalFactModel> facts,
int dpi,
double labelWidthMm,
double originXmm = 2.0,
double nameColFrac = 0.6,
int borderThicknessDots = 2,
bool centerHeader = true,
double headerScale = 1.35)
        {
            // A 1 mm inset is applied on both sides horizontally; gapTop is zero, so vertical
            // spacing comes from gapBottom alone.
            var gapLeftMm = 1.0; var gapTopMm = 0.0;

            // Subtracted from usableHeight, so the table ends gapBottom plus 20 dots above the
            // computed label height.
            int extraDummyPading = 20;
            // bottompading is 2 × LabelMarginY mm and is added twice, giving LabelHeight + 4 ×
            // LabelMarginY, the same height RenderIngredientsWithAllergy gives its bitmap; e.g. 30
            // mm with a 1 mm margin gives 34 mm.
            var bottompading = 2 * GlobalInfo.CompanyInfo.Computer.LabelMarginY;
            var labelHeightMm = GlobalInfo.CompanyInfo.Computer.LabelHeight + bottompading * 2;
            // 25 % of the LabelWidth setting, truncated, is used in dots as the nominal row height
            // and as the smallest allowed font; a 100 mm label gives 25, a 60 mm label 15.
            var table_grid_text_padding = (int)(25 * (GlobalInfo.CompanyInfo.Computer.LabelWidth / 100.0));
            // MmToDots here is the local function declared further down, which rounds half to
            // even, not the static MmToDots that rounds away from zero; 34 mm at 203 dpi is 271.7
            // and becomes 272 dots.
            int labelWidthDots = MmToDots(labelWidthMm, dpi);
            int labelHeightDots = MmToDots(labelHeightMm, dpi);
            int originXdots = MmToDots(originXmm, dpi);

            int gapLeft = MmToDots(gapLeftMm, dpi);
            int gapTop = MmToDots(gapTopMm, dpi);
            // gapBottom is bottompading in dots (2 mm at 203 dpi gives 16); it is the top offset
            // of the content and, doubled, the vertical margin removed from the label height.
            int gapBottom = MmToDots(bottompading, dpi);
            // compute usable area
            int usableWidth = Math.Max(1, labelWidthDots - 2 * gapLeft);
            // Example at 203 dpi with a 272-dot label and a 16-dot gapBottom: 272 − 32 = 240,
            // minus 20 leaves 220 dots for header plus table.
            int usableHeight = Math.Max(1, labelHeightDots - 2 * gapBottom) - extraDummyPading;


            // rows
            int rows = Math.Max(1, facts?.Count ?? 0);

            // header height (dots)    
            int headerH = string.IsNullOrEmpty(headerText) ? 0 : Math.Max(8, Math.Min(20, (int)Math.Floor(usableWidth / (double)Math.Max(1.0, headerText.Length * 0.56))));
            // The value before scaling fits the header text at about 0.56 width per height into
            // usableWidth and is clamped to 8–20 dots; headerScale can lift it past 20, e.g. to
            // about 28 with the 1.4 the combined label passes.
            headerH = (int)Math.Floor(headerH * headerScale);
            // available for table
            int rowH = table_grid_text_padding;
            // rows is at least 1, so an empty or null list still reserves one row of rowH dots.
            int tableTotalHeight = rows * rowH;
            // When header and nominal table do not both fit, only the header gives way; it can
            // drop to 0, which suppresses the header field later. Rows are not resized here
            // because their real pitch comes from tableH.
            if (headerH + tableTotalHeight > usableHeight)
            {
                headerH = Math.Max(0, usableHeight - tableTotalHeight);
            }

            // contentX and tableX are the same x, so the header area and the table share a left
            // edge.
            int contentX = originXdots + gapLeft;
            // With gapTop at zero the header starts gapBottom dots from the top of the label.
            int contentY = gapTop + gapBottom;
            // The table starts 3 dots above the header's bottom so its top border sits tight under
            // the header text; with no header it begins 3 dots above contentY.
            int tableY = contentY + (headerH > 0 ? headerH : 0) - 3;
            // The table stretches from tableY to the end of the usable area and fills whatever the
            // header left; e.g. gapBottom 16, usableHeight 220 and headerH 28 give tableY 41 and
            // tableH 236 − 41 = 195.
            int tableH = Math.Max(1, (gapTop + gapBottom + usableHeight) - tableY);

            // table coordinates (inside content area)
            int tableX = originXdots + gapLeft;
            int tableW = usableWidth;


            // The name column takes nameColFrac of the width and the value column the rest; e.g.
            // tableW 300 with 0.4 gives 120 and 180 dots.
            int nameWidth = (int)Math.Round((double)tableW * nameColFrac);
            int valWidth = tableW - nameWidth;
            // x of the boundary between the two columns; the value text starts here plus a 1-dot
            // pad.
            int xValRight = tableX + nameWidth;

            // find longest strings in each column
            string longestName = facts != null ? facts.Select(f => f?.Name ?? "").OrderByDescending(s => s.Length).FirstOrDefault() : (string)null;
            // Only the length of the longest name matters below; null items count as empty and a
            // null list yields an empty string.
            if (longestName == null) longestName = "";

            // Built like the printed value text (Value, a space, Unit) but trimmed, so a fact with
            // an empty unit is not counted one character longer; null items and a null list give
            // an empty string.
            string longestVal = facts != null ? facts.Select(f => (f?.Value.ToString() + " " + f?.Unit).Trim()).OrderByDescending(s => s.Length).FirstOrDefault() : null;
            if (longestVal == null) longestVal = "";

            // --- local helper functions -----------------------------------
            int MmToDots(double mm, int dpi) => (int)Math.Round(mm * dpi / 25.4);
            // Carets and backslashes become spaces so text inside ^FD is not read as the start of
            // a ZPL command; null becomes empty.
            string Escape(string s) => (s ?? "").Replace("^", " ").Replace("\\", " ");

            // --------------------------------------------------------------

            double rowHeightScale = 1.0;
            // Rows split tableH evenly with integer arithmetic, so rounding is spread over the
            // rows and the last row ends exactly at tableY + tableH; e.g. tableH 195 over 4 rows
            // gives row tops at offsets 0, 48, 97 and 146.
            int RowTop(int idx) => tableY + (int)(idx * tableH * rowHeightScale / rows);
            int RowBottom(int idx) => tableY + (int)((idx + 1) * tableH * rowHeightScale / rows);

            // --------------------- font sizing + in-row centering ---------------------
            // 1. Compute max allowed height so text fits within a row (avoid vertical clipping)
            int cellH = Math.Max(1, RowBottom(0) - RowTop(0));
            // The row-height estimate doubles as the font floor, so text is never set smaller than
            // it even when the width caps ask for less; maxFont never falls under that floor.
            int minFont = table_grid_text_padding;
            int maxFont = Math.Max(minFont, cellH);

            // fit font to column widths
            int maxFontForNameWidth = (int)Math.Floor(nameWidth / Math.Max(1.0, longestName.Length * 0.56));
            int maxFontForValWidth = (int)Math.Floor(valWidth / Math.Max(1.0, longestVal.Length * 0.56));
            // Takes the smallest of the row-height cap and both width caps, then raises it to
            // minFont, so the floor wins; e.g. minFont 25, maxFont 48, name cap 14 and value cap
            // 30 give 25.
            int commonFont = Math.Max(minFont, Math.Min(maxFont, Math.Min(maxFontForNameWidth, maxFontForValWidth)));

            // grow the font while it still fits all limits
            while (true)
            {
                // Stops as soon as one more dot would exceed the row height or either column's
                // width cap.
                int nextFont = commonFont + 1;
                if (nextFont > maxFont || nextFont > maxFontForNameWidth || nextFont > maxFontForValWidth)
                    break;
                commonFont = nextFont;
            }

            // --------------------------------------------------------------
            var sb = new StringBuilder();

            // optional header
            if (!string.IsNullOrEmpty(headerText) && headerH > 0)
            {
                // The header width estimate uses the same 0.56 ratio; the centring offset is
                // clamped at 0, so a header wider than the table starts at its left edge. E.g. 10
                // characters at 28 dots estimate 157 dots, leaving (300 − 157) / 2 = 71 dots on
                // the left.
                int ptWidthDots = (int)Math.Round((double)headerText.Length * headerH * 0.56);
                int ptX = centerHeader ? contentX + Math.Max(0, (tableW - ptWidthDots) / 2) : contentX;
                // ^FO places the field, ^A0N selects scalable font 0 at headerH dots high, and the
                // escaped text goes between ^FD and ^FS.
                sb.Append($"^FO{ptX},{contentY}^A0N,{headerH},0^FD{Escape(headerText)}^FS");
            }

            // table border
            sb.Append($"^FO{tableX},{tableY}^GB{tableW},{tableH},{borderThicknessDots},B,0^FS");

            // horizontal row separators
            for (int r = 1; r < rows; r++)
            {
                // Separators start at row 1 because the ^GB box already draws the top and bottom
                // edges; a zero-height ^GB draws a horizontal line borderThicknessDots thick at
                // the same row tops the text uses.
                int y = RowTop(r);
                sb.Append($"^FO{tableX},{y}^GB{tableW},0,{borderThicknessDots},B,0^FS");
            }

            // --- rows: name left, value right, both vertical-centered in the row ---
            int factCount = facts?.Count ?? 0;
            // Rows are drawn per list entry, so repeated facts each get a row;
            // BuildCombinedLabelSideBySide removes repeats before calling.
            for (int i = 0; i < factCount; i++)
            {
                var f = facts[i];

                int top = RowTop(i);
                int bottom = RowBottom(i);
                // Actual row height from the even split, at least 1; text is centred by offsetting
                // (row height − font) / 2, e.g. (48 − 25) / 2 = 11 dots down.
                int rowH_local = Math.Max(1, bottom - top);

                // vertical center inside row
                int rowYpos = top + Math.Max(0, (rowH_local - commonFont) / 2);
                 
                // left (name)
                int nameX = tableX + 4;
                // Names start 4 dots inside the left border with no ^FB block, so they are neither
                // wrapped nor right-limited by the column boundary.
                sb.Append($"^FO{nameX},{rowYpos}^A0N,{commonFont},0^FD{Escape(f.Name)}^FS");

                // right (value) - draw into available width area starting at xValLeft
                int xValLeft = xValRight;
                // A 1-dot pad on both sides of the value column keeps right-aligned text off the
                // borders.
                int valPadding = 1;

                int valX = xValLeft + valPadding;
                int valWidth2 = Math.Max(1, valWidth - 2 * valPadding);
                // ^FB with one line and R justification right-aligns the value in a block
                // valWidth2 wide, so values end at the table's right border whatever their length;
                // unlike the width estimate, this text is not trimmed.
                sb.Append($"^FO{valX},{rowYpos}^A0N,{commonFont},0^FB{valWidth2},1,0,R,0^FD{Escape(f.Value.ToString() + " " + f.Unit)}^FS");
            }

            // The fragment has no ^XA/^XZ, so it must be placed inside a format, as
            // BuildCombinedLabelSideBySide does.
            return sb.ToString();
        }

        // Convert bitmap to 1-bit ZPL string (call before sending to printer)
        public static string BitmapToZpl(Bitmap bmp)
        {
            // width in bytes per row
            int bytesPerRow = (bmp.Width + 7) / 8;
            // Each row is padded to whole bytes; e.g. a 100 × 50 bitmap gives 13 bytes per row,
            // 650 bytes in all and 1300 hex characters.
            int totalBytes = bytesPerRow * bmp.Height;

            var hex = new StringBuilder(totalBytes * 2);

            for (int y = 0; y < bmp.Height; y++)
            {
                // mask and bit count reset for every row, so each row starts on a byte boundary,
                // matching the bytes-per-row figure given to ^GFA.
                int mask = 0;
                int bitsUsed = 0;

                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // An R, G, B average below 128 becomes a 1 bit, printed as a black dot; the
                    // alpha channel plays no part.
                    int luminance = (c.R + c.G + c.B) / 3;
                    int bit = luminance < 128 ? 1 : 0;

                    // Bits enter from the right, so the leftmost pixel of each group of eight ends
                    // up in the most significant bit.
                    mask = (mask << 1) | bit;
                    bitsUsed++;

                    if (bitsUsed == 8)
                    {
                        hex.Append(mask.ToString("X2"));
                        bitsUsed = 0;
                        mask = 0;
                    }
                }

                // A partial last byte is shifted left so the real pixels sit in the high bits and
                // the padding bits are 0 (white); e.g. 4 leftover bits shift by 4.
                if (bitsUsed > 0)
                {
                    mask <<= (8 - bitsUsed);
                    hex.Append(mask.ToString("X2"));
                }
            }

            // ^GFA expects total size, compress type A
            return $"^XA^FO0,0^GFA,{totalBytes},{totalBytes},{bytesPerRow},{hex}^FS^XZ";
        }

        /// <summary>
        /// Draws the product name in bold, then the ingredient text token by token, into a white
        /// bitmap widthMm wide and LabelHeight + 4 × LabelMarginY high at 203 pixels per inch.
        /// Tokens that contain any allergy word (case-insensitive substring) and are not an exact
        /// whitelist match are drawn bold and upper-cased. The font size is searched between the
        /// LabelMaxFontSize and LabelMinFontSize settings, and the caller owns and must dispose the
        /// returned Bitmap.
        /// </summary>
        public static Bitmap RenderIngredientsWithAllergy(string productName,string ingredientsText,List<string> allergyWords, List<string> whitelistWords,
       double startXmm, double widthMm )
        {


            // Same height formula as BuildNutritionalFactsEmbedded, so the ingredients block and
            // the nutrition table are sized for the same height.
            double _labelHeight = GlobalInfo.CompanyInfo.Computer.LabelHeight + GlobalInfo.CompanyInfo.Computer.LabelMarginY * 4;
            // LabelMarginY millimetres become the top offset startY of the text.
            var extrapadding = GlobalInfo.CompanyInfo.Computer.LabelMarginY;
            // Constants / defaults
            string fontName = "Arial";

            // Fixed print resolution for converting mm → dots inside this renderer
            int printerDpi = 203;

            // Convert mm values to pixel dimensions
            int bitmapWidthPx = (int)Math.Round((widthMm / 25.4) * printerDpi);
            // E.g. a 34 mm height gives 34 / 25.4 × 203 = 271.7, rounded to 272 pixels; each pixel
            // later becomes one printer dot.
            int bitmapHeightPx = (int)Math.Round((_labelHeight / 25.4) * printerDpi);
            // startX insets the text inside the bitmap; contentWidth removes it and a 0.5 mm edge
            // pad (4 pixels) from the bitmap width, so 463 pixels with startX 32 leave a 427-pixel
            // text region ending at x 459.
            int startX = (int)Math.Round((startXmm / 25.4) * printerDpi);
            int startY = (int)Math.Round((extrapadding / 25.4) * printerDpi);

            // Padding to keep text from touching borders

            int edgePadPx = (int)Math.Round((printerDpi * 0.5) / 25.4);

            // Drawing area width shrunk by padding
            int contentWidth = Math.Max(1, bitmapWidthPx - startX - edgePadPx);

            // Create bitmap with exact label dimensions
            var bmp = new Bitmap(bitmapWidthPx, bitmapHeightPx);
            // BitmapToGfaSnippet emits one bit per pixel, so the pixel grid is the printer's dot
            // grid; the bitmap also records 203 dpi.
            bmp.SetResolution(printerDpi, printerDpi);

            // The comparer makes matching case-insensitive; a null allergyWords list gives an
            // empty set, so nothing is highlighted.
            HashSet<string> allergySet = new(
                (allergyWords ?? new List<string>()).Select(w => w?.ToLowerInvariant() ?? ""), StringComparer.OrdinalIgnoreCase);
            using (var g = Graphics.FromImage(bmp))
            {
                // The white background averages above the 128 threshold, so untouched pixels pack
                // to 0 bits.
                g.Clear(Color.White);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Start with the largest allowed font
                float maxFontSize = GlobalInfo.CompanyInfo.Computer.LabelMaxFontSize;
                float minFontSize = GlobalInfo.CompanyInfo.Computer.LabelMinFontSize;
                // Fitting starts at the largest allowed size and only steps downward.
                float fontSize = maxFontSize;
                // Flags for the product name: WordBreak wraps it within contentWidth and NoPrefix
                // keeps '&' as a literal character instead of a mnemonic marker.
                var wrapFlags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding;
                // Flags for single tokens: one line and no side padding, so measured widths can be
                // added up along a line.
                var wordFlags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;

                // Dry run of the drawing pass below with the same tokenizing, highlight rule and
                // wrap test, but it only advances y and returns the bottom edge including padding.
                // Any change to the drawing layout must be mirrored here, or the fit check
                // measures a different layout from the one drawn.
                int MeasureTotalHeight(float size)
                {
                    int y = startY;

                    // Product name
                    using (var fontBold = new Font(fontName, size, FontStyle.Bold))
                    {
                        // Width is bounded and height unbounded, so the result is the wrapped
                        // height of the name.
                        var measured = TextRenderer.MeasureText(
                            g,
                            productName ?? string.Empty,
                            fontBold,
                            new Size(contentWidth, int.MaxValue),
                            wrapFlags
                        );
                        y += measured.Height;
                        y += edgePadPx;
                    }

                    // Ingredients
                    using (var fontRegular = new Font(fontName, size, FontStyle.Regular))
                    using (var fontBold = new Font(fontName, size, FontStyle.Bold))
                    {
                        float x = startX;
                        int lineHeight = 0;

                        // The capture group keeps separators as tokens: "milk, eggs" splits into
                        // "milk", ", " and "eggs", and text that starts or ends with a separator
                        // also yields empty tokens. ingredientsText must not be null, since
                        // Regex.Split throws on null input.
                        foreach (string raw in Regex.Split(ingredientsText, @"(\W+)"))
                        {
                            string core = raw;
                            string trailing = "";

                            // The whitelist needs an exact whole-token match, ignoring case;
                            // whitelistWords must not be null, since Enumerable.Any throws on a
                            // null source.
                            bool isWhite = whitelistWords.Any(w => string.Equals(w, core, StringComparison.OrdinalIgnoreCase));
                            // Allergy matching is a substring test, so "skimmilk" matches "milk";
                            // an exact whitelist hit overrides it.
                            bool isAllergy = !string.IsNullOrEmpty(core) && allergySet.Any(a => core.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0);

                            bool highlight = isWhite ? false : isAllergy;

                            // trailing stays empty, so the displayed text is the token itself,
                            // upper-cased when highlighted.
                            string display = (highlight ? core.ToUpperInvariant() : core) + trailing;

                            // A fresh font copy is made and disposed for every token here; the
                            // drawing pass reuses its two fonts instead.
                            using (var useFont = highlight ? new Font(fontBold, FontStyle.Bold) : new Font(fontRegular, FontStyle.Regular))
                            {
                                var size2D = TextRenderer.MeasureText(g, display, useFont, new Size(int.MaxValue, int.MaxValue), wordFlags);


                                // A token that would cross the right edge starts a new line before
                                // its width is added; a token wider than the whole region still
                                // gets its own line and runs past the edge, and separator tokens
                                // such as a space can start a line too.
                                if (x + size2D.Width > startX + contentWidth)
                                {
                                    x = startX;
                                    y += lineHeight;
                                    lineHeight = 0;
                                }

                                x += size2D.Width;
                                // Line height is the tallest token on the current line and resets
                                // at each wrap.
                                lineHeight = Math.Max(lineHeight, size2D.Height);
                            }
                        }

                        // The last line never triggers a wrap, so its height is added here.
                        y += lineHeight; // last line
                    }

                    y += edgePadPx; // bottom padding
                    return y;
                }


                // Auto-fit loop: shrink font until fits vertically
                for (; fontSize > minFontSize; fontSize -= 0.5f)
                {
                    // Sizes fall in 0.5 steps from the maximum and the first total that fits the
                    // bitmap height wins. If none fits, the loop leaves fontSize at the first
                    // value not above the minimum without measuring it; e.g. max 12 and min 8
                    // tries 12 down to 8.5 and ends at 8.
                    int totalHeight = MeasureTotalHeight(fontSize);
                    if (totalHeight <= bitmapHeightPx)
                        break;
                }


                // Optional slight shrink to avoid clipping
                fontSize *= 0.9f; // 10% smaller for safety   


                // --- Draw product name ---
                float productNameFontsize = fontSize;


                // Drawing uses the fitted size cut by 10 %, e.g. 10.5 becomes 9.45, so the drawn
                // text needs less height than the measured run; y2 starts at the same top offset
                // as the measurement.
                int y2 = startY;
                using (var fontBold = new Font(fontName, productNameFontsize, FontStyle.Bold))
                {
                    // The layout rectangle is contentWidth wide, the same width used for
                    // measuring, and runs from y2 to the bottom of the bitmap.
                    var rect = new System.Drawing.Rectangle(startX, y2, contentWidth, bitmapHeightPx - y2);
                    // measure and draw clipped by rect to avoid overflow
                    TextRenderer.DrawText(g, productName ?? string.Empty, fontBold, rect, Color.Black, wrapFlags);
                    // The name is measured again with the same width and flags so y2 moves down by
                    // its wrapped height plus the edge pad, as in MeasureTotalHeight.
                    var measured = TextRenderer.MeasureText(g, productName ?? string.Empty, fontBold, new Size(contentWidth, int.MaxValue), wrapFlags);
                    y2 += measured.Height + edgePadPx;
                }

                // --- Draw ingredients ---
                using (var fontRegular = new Font(fontName, fontSize, FontStyle.Regular))
                using (var fontBold = new Font(fontName, fontSize, FontStyle.Bold))
                {
                    float x = startX;
                    int lineHeight = 0;

                    // Same split, whitelist and allergy rules as the measuring pass, so the drawn
                    // layout follows the one that was fitted.
                    foreach (string token in Regex.Split(ingredientsText, @"(\W+)"))
                    {
                        string part = token;
                        string trailing = "";

                        bool isWhitelisted = whitelistWords.Any(w => string.Equals(w, part, StringComparison.OrdinalIgnoreCase));

                        // highlight only if (word or token contains allergy) and not whitelisted
                        bool highlight = false;
                        if (isWhitelisted)
                        {
                            highlight = false;
                        }
                        else
                        {
                            // Empty tokens are never highlighted; otherwise any allergy word found
                            // inside the token marks it.
                            highlight = !string.IsNullOrEmpty(part) && allergySet.Any(a => part.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0);

                        }

                        string display = (highlight ? part.ToUpperInvariant() : part) + trailing;

                        // measure current font
                        Font useFont = highlight ? fontBold : fontRegular;
                        var size2D = TextRenderer.MeasureText(g, display, useFont, new Size(int.MaxValue, int.MaxValue), wordFlags);

                        // Wrap if exceeding available width
                        if (x + size2D.Width > startX + contentWidth)
                        {
                            // Same wrap rule as the measuring pass: x returns to startX and y2
                            // drops by the tallest token of the finished line.
                            x = startX;
                            y2 += lineHeight;
                            lineHeight = 0;
                        }

                        // draw single token at (x, y)
                        TextRenderer.DrawText(g, display, useFont, new Point((int)x, y2), Color.Black, wordFlags);

                        // Tokens are laid end to end with no added spacing; spaces come from the
                        // separator tokens themselves.
                        x += size2D.Width;
                        lineHeight = Math.Max(lineHeight, size2D.Height);
                    }
                }
            }
            // The Graphics object is disposed by now; ownership of the bitmap passes to the
            // caller.
            return bmp;
        }

        /// <summary>
        /// Builds a complete ^XA…^XZ label with the ingredients bitmap as a ^GFA graphic on the
        /// left at 0,10 dots and the nutrition table on the right. facts must not be null. The
        /// bitmap is rendered at a fixed 203 dpi while the table and page use dpi, so the two
        /// columns meet where computed when dpi is 203.
        /// </summary>
        public static string BuildCombinedLabelSideBySide(
    string productName,
    string ingredientsText,
    List<string> allergyWords,
    List<string> whitelistWords,
    string nutritionHeader,
    List<NutritionalFactModel> facts,
    int dpi,
    double leftWidthRatio = 0.55)
        {
            // Geometry (mm)
            double labelWidthMm = GlobalInfo.CompanyInfo.Computer.LabelWidth;   // e.g. 100
            // The ^LL page length uses LabelHeight alone, while the bitmap and table are sized for
            // LabelHeight + 4 × LabelMarginY.
            double labelHeightMm = GlobalInfo.CompanyInfo.Computer.LabelHeight;   // e.g. 30

            // Width handed to the nutrition table: (LabelWidth − LabelMarginX) × (1 −
            // leftWidthRatio) − 2 mm; e.g. 100 mm, a 2 mm margin and 0.55 give 98 × 0.45 − 2 =
            // 42.1 mm.
            double leftWidthMm = -2.0 + ((labelWidthMm - GlobalInfo.CompanyInfo.Computer.LabelMarginX) * (1.0 - leftWidthRatio));

            // The remaining 57.9 mm is both the table's left offset and the ingredients bitmap
            // width, so the bitmap's right edge meets the table's origin; at 203 dpi that is 463
            // dots, and the table's 1 mm inset puts its border at 471.
            double rightColumnMm = labelWidthMm - leftWidthMm;
            double ingredientsMaxWidthMm = labelWidthMm - leftWidthMm; // space for text

            // Start offset of the ingredients text
            double startXmm = 2.0 + GlobalInfo.CompanyInfo.Computer.LabelMarginX;

            // The bitmap is disposed when the block ends, after its pixels have been packed into
            // the ^GFA string.
            using (var bmp = RenderIngredientsWithAllergy(productName, ingredientsText, allergyWords, whitelistWords, startXmm, ingredientsMaxWidthMm))
            {
                // Placed at x 0 and y 10 dots; the bitmap's own startX and startY insets add to
                // this.
                string ingredientsGfa = BitmapToGfaSnippet(bmp, 0, 10 );

                // Repeats are dropped through List.Contains, which relies on the model's Equals,
                // keeping the first occurrence and the original order.
                var uniqueFacts = new List<NutritionalFactModel>();
                // facts must not be null here, since foreach over null throws;
                // BuildNutritionalFactsEmbedded on its own accepts null.
                foreach (var f in facts)
                    if (!uniqueFacts.Contains(f))
                        uniqueFacts.Add(f);
                // nutrition table: leftWidthMm wide, placed at rightColumnMm from the left
                string nutritionZpl = BuildNutritionalFactsEmbedded(nutritionHeader, uniqueFacts, dpi, leftWidthMm, rightColumnMm, 0.4, 2, true, 1.4);


                // page sizes in dots
                int pageWidthDots = (int)Math.Round(labelWidthMm * dpi / 25.4);
                // E.g. 100 × 30 mm at 203 dpi gives ^PW799 and ^LL240; ^CI28 selects UTF-8 and
                // ^LH0,0 puts the label home at the corner, so the ^FO positions of both parts are
                // absolute.
                int pageHeightDots = (int)Math.Round(labelHeightMm * dpi / 25.4);

                // Combine: ingredients at origin 0,10 on the left, nutrition table on the right
                return $"^XA^CI28^PW{pageWidthDots}^LL{pageHeightDots}^LH0,0{ingredientsGfa}{nutritionZpl}^XZ";
            }
        }
        #region--supporting fuctions
        // Convert 1-bit bitmap to ^GFA snippet placed at (xDots, yDots) with width/height
        public static string BitmapToGfaSnippet(Bitmap bmp, int originXDots, int originYDots)
        {
            // Packs pixels exactly as BitmapToZpl does but returns only the ^FO…^GFA…^FS field, so
            // it can join other fields in one format; the byte count appears twice because the
            // data is uncompressed ASCII hex. A 463-pixel row gives 58 bytes per row.
            int rowBytes = (bmp.Width + 7) / 8;
            int totalBytes = rowBytes * bmp.Height;
            var hex = new StringBuilder(totalBytes * 2);

            for (int y = 0; y < bmp.Height; y++)
            {
                int mask = 0;
                int bits = 0;
                for (int x = 0; x < bmp.Width; x++)
                {
                    var px = bmp.GetPixel(x, y);
                    // An average below 128 is a black dot, so the grey anti-aliased edges of text
                    // are cut at this threshold.
                    int lum = (px.R + px.G + px.B) / 3;
                    int b = lum < 128 ? 1 : 0;
                    mask = (mask << 1) | b;
                    bits++;
                    if (bits == 8)
                    {
                        hex.Append(mask.ToString("X2"));
                        bits = 0;
                        mask = 0;
                    }
                }
                // Pads the row's final partial byte with white bits in the low positions.
                if (bits > 0)
                {
                    mask <<= (8 - bits);
                    hex.Append(mask.ToString("X2"));
                }
            }

            // ^GFA origin: followed by width, height, compression, data
            return $"^FO{originXDots},{originYDots}^GFA,{totalBytes},{totalBytes},{rowBytes},{hex}^FS";
        }
        // Simple char-width * size -> width estimate
        static int FitFontToWidth(string text, int availWidth, int minDots, int maxDots)
        {
            // Empty text returns the minimum; otherwise the height drops by one from maxDots while
            // length × height × 0.6 exceeds the width, stopping at minDots even if still too wide.
            // E.g. 6 characters in 100 dots from 30: 108, 104.4, 100.8, then 97.2 fits at 27.
            if (string.IsNullOrEmpty(text)) return minDots;
            int font = maxDots;
            double estW = text.Length * font * 0.6; // heuristic
            while (estW > availWidth && font > minDots)
            {
                font--;
                estW = text.Length * font * 0.6;
            }
            return font;
        }

        static (int fontDots, int charWDots) FitFontToBoxOneLine(string text, int boxW, int boxH, double widthPerHeight = 0.6, int minDots = 8)
        {
            // Blank text gets the minimum height and a width of minDots × widthPerHeight
            // truncated, at least 1, e.g. (8, 4).
            if (string.IsNullOrWhiteSpace(text)) return (minDots, Math.Max((int)(minDots * widthPerHeight), 1));

            int len = text.Length;

            // 1. Max height based on vertical space
            int maxFontByHeight = boxH;

            // 2. Max font size based on width & length
            double maxFontByWidth = boxW / (len * widthPerHeight);

            // 3. Take minimum of both bounds
            int limited = (int)Math.Floor(Math.Min(maxFontByHeight, maxFontByWidth));
            // Raising to minDots can exceed the box, and the loop below cannot shrink past minDots
            // either.
            if (limited < minDots) limited = minDots;

            int chosenH = limited;
            int chosenW = (int)Math.Floor(chosenH * widthPerHeight);

            // Final safety check: shrink until fits exactly
            while (chosenW * len > boxW && chosenH > minDots)
            {
                chosenH--;
                chosenW = (int)Math.Floor(chosenH * widthPerHeight);
            }

            return (chosenH, Math.Max(chosenW, 1));
        }

        /// <summary>
        /// Lays out and prints a price label: a centred product name, an optional offer line (offer
        /// quantity, unit, offer price), the normal quantity with unit and price, and country and
        /// grade beneath. Prices are split into large right-aligned integer digits and small cents
        /// set beyond the right margin. The ZPL goes to RawPrinter.SendZpl; failures are logged and
        /// shown in a message box rather than thrown.
        /// </summary>
        public static void ItemPriceLabelPrintZpl(ItemPriceLabelModel model, double widthMm = 100, double heightMm = 70, int dpi = 203)
        {

            //203dpi = 8 dots / mm

            // formatting helpers
            string Fmt(decimal? v) => v.GetValueOrDefault().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            // Backslashes are doubled and ^ and ~, the ZPL command prefixes, become spaces; null
            // or empty becomes empty.
            string EscapeZplLocal(string s) => string.IsNullOrEmpty(s) ? string.Empty : s.Replace("\\", "\\\\").Replace("^", " ").Replace("~", " ");
            // This local FitNumberFont takes (max, min) and hides the static FitNumberFont, whose
            // parameters run (min, max); calls in this method reach the local one.
            int FitNumberFont(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio)
            {
                // Tries every height from the maximum down, estimating length × round(height ×
                // ratio) × 0.9 rounded up; if nothing fits, the minimum is returned anyway.
                for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
                {
                    int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                    int est = EstimateWidth(text, chW, 0.90);
                    if (est <= maxWidth)
                        return fh;
                }
                return minFontHeight;
            }

            // Rounds half away from zero to cents, e.g. 12.345 becomes 12.35; the "0.00" invariant
            // format then always contains a point, so the split yields two parts.
            decimal price = Math.Round(model.Price, 2, MidpointRounding.AwayFromZero);

            // split into integer and fractional parts (fractional must be exactly 2 chars)
            string[] parts = price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
            // E.g. 12.5 gives intPart "12" and fracPart "50"; the cents are always two digits.
            string intPart = parts[0];
            string fracPart = parts[1];

            // A null quantity prints as "0"; "0.##" drops trailing zeros, so 1.50 prints as "1.5".
            string offerQtyText = Fmt(model.OfferQuantity);
            string qtyText = Fmt(model.Quantity); // show normal quantity as in model.Quantity

            // Falls back to "stk." when no unit is selected; grade and country fall back to empty
            // text.
            string unitName = model.SelectedUnit?.Name ?? "stk.";
            string gradeName = model.SelectedGrade?.Name ?? "";
            string countryName = string.IsNullOrWhiteSpace(model.SelectedCountry?.Name) ? "" : model.SelectedCountry.Name;

            // whether offer present (both must be non-zero)
            bool hasOffer = model.OfferPrice > 0m && model.OfferQuantity > 0m;

            // Uses the static MmToDots (halves away from zero) with floors of 200 × 150 dots; 100
            // × 70 mm at 203 dpi gives 799 × 559, the size used in the examples that follow.
            int labelWidthDots = Math.Max(200, MmToDots(widthMm <= 0 ? 100 : widthMm, dpi)); // adapt if non-100mm
            int labelHeightDots = Math.Max(150, MmToDots(heightMm <= 0 ? 70 : heightMm, dpi));

            // default margins:
            int marginX = (int)(labelWidthDots * 0.10);       // 10% from left
            // E.g. 799 dots wide gives marginX 79 and usableWidth 641.
            int usableWidth = labelWidthDots - (2 * marginX);

            int topPadding = (int)(labelHeightDots * 0.02);   // 2% top padding

            // heights:
            int normalHeight = (int)(labelHeightDots * 0.4) - 10;
            // The normal line starts at offerHeight: 412 on a 559-dot label with an offer, 223
            // without (normalHeight 213 + 10).
            int offerHeight = hasOffer ? (int)(labelHeightDots * 0.72) + 10 : normalHeight + 10;

            // small fonts and gaps
            int unitFontH = (int)(labelHeightDots * 0.10);
            int fracFontH = (int)(labelHeightDots * 0.09);
            int minGap = Math.Max(2, (int)(labelHeightDots * 0.01));
            // unitGap is the horizontal gap between a quantity and its unit, 50 dots at 559.
            int unitGap = Math.Max(3, (int)(labelHeightDots * 0.09));
            int offerTopOffset = Math.Max(4, (int)(labelHeightDots * 0.05));
            int rowPadding = minGap;
            // One unit-font line plus rowPadding and bottomPadding are kept free under the numbers
            // for country and grade: 55 + 5 + 11 = 71 dots at 559.
            int bottomPadding = Math.Max(2, (int)(labelHeightDots * 0.02));

            // reserve room at the bottom for country / grade
            int reservedBottom = unitFontH + rowPadding + bottomPadding;

            // Normal quantity + matching price row vertical sizing:
            int maxNumberFont = hasOffer ? (int)(labelHeightDots * 0.30) : (int)(labelHeightDots * 0.6); // cap
            int minNumberFont = hasOffer ? (int)(labelHeightDots * 0.18) : (int)(labelHeightDots * 0.28);
            // Number height is the space left below offerHeight after that reserve, clamped to the
            // percentage caps: without an offer 559 − 223 − 71 = 265, inside 156..335; with an
            // offer 76 is raised to the minimum 100.
            int availForNumbers = Math.Max(minNumberFont, Math.Min(maxNumberFont, labelHeightDots - offerHeight - reservedBottom));

            // compute final number font used for the normal line (quantity + price should match),
            // choose the smaller of the two fits so they align visually.
            int qtyFitH = FitNumberFont(qtyText, (int)(usableWidth * 0.9), availForNumbers, minNumberFont, 0.72);
            int priceFitH = FitNumberFont(intPart, (int)(usableWidth * 0.9), availForNumbers, minNumberFont, 0.72);
            // Quantity and price take the smaller of their two fits so both numbers print the same
            // size; e.g. "1" and "12" both fit at 265 within 576 dots.
            int chosenNumberFontH = Math.Min(qtyFitH, priceFitH);
            // Character width is 0.72 of the height, at least 18; 265 gives 191.
            int chosenCharW = Math.Max(18, (int)Math.Round(chosenNumberFontH * 0.72)); // heuristic for part width (dots)


            // Build ZPL
            var sb = new StringBuilder();
            sb.Append("^XA");

            // Encoding & orientation (common settings)
            sb.Append("^CI28");   // UTF-8 encoding
            sb.Append("^PON");    // print orientation normal
            sb.Append("^FWI");    // IMPORTANT: field orientation = INVERTED (rotate 180°)
            sb.Append($"^PW{labelWidthDots}^LL{labelHeightDots}^LH0,0");

            // -------------------- heading (centered across row) --------------------
            int headRow1_textX = 0;                    // left position (dots)
            int headingY = topPadding;
            int headingAvailableHeight = (int)(labelHeightDots * 0.4);
            // E.g. a 20-character name in 779 dots: heights drop until 20 × round(h × 0.6) × 0.55
            // ≤ 779, reached at 117 with character width 70; the ^A width used is then 0.65 × 117
            // = 76.
            int fitHeadFontH = FitWideTextToFit(model.Name, labelWidthDots - 20, headingAvailableHeight, 0.6, 0.55);
            int fitHeadFontH2Up = Math.Max(1, (int)Math.Round(fitHeadFontH * 0.65));

            // ^FB with width labelWidthDots − 20 and C justification centres the one-line name,
            // starting from x 0.
            sb.AppendLine($"^FO{headRow1_textX},{headingY}^A0N,{fitHeadFontH},{fitHeadFontH2Up}^FB{(labelWidthDots - 20)},1,0,C,0^FD{EscapeZplLocal(model.Name)}^FS");

            // -------------------- offer row (if present) --------------------
            if (hasOffer)
            {
                // split offer price integer/fraction
                decimal offerPriceValue = Math.Round(model.OfferPrice, 2, MidpointRounding.AwayFromZero);
                string[] oParts = offerPriceValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
                string offerIntPart = oParts[0];
                string offerFracPart = oParts[1];

                // Offer row area
                int offerTop = headingY + headingAvailableHeight;
                // The offer area runs from under the heading to just above the normal line (234 to
                // 407 at 559 dots) and bounds the offer font: max(100, min(408, 173)) = 173.
                int offerBottom = offerHeight - rowPadding;
                int offerAvailHeight = Math.Max(1, offerBottom - offerTop);

                // Font bounds
                int maxFont = Math.Max(minNumberFont, Math.Min((int)(labelHeightDots * 0.73), offerAvailHeight));
                // The minimum is 28 % of the label height but never above maxFont: 156 at 559
                // dots.
                int minFont = Math.Min(maxFont, (int)(labelHeightDots * 0.28));

                // Fit both offer qty and offer price parts
                int qtyFontH = FitNumberFont(offerQtyText, (int)(usableWidth * 0.6), maxFont, minFont, 0.72);
                int partsFontH = FitNumberFont(offerIntPart, (int)(usableWidth * 0.6), maxFont, minFont, 0.72);
                // Offer quantity and offer price share the smaller fit within 60 % of the usable
                // width, 384 dots at the default size.
                int offerFontH = Math.Min(qtyFontH, partsFontH);

                int offerCharW = Math.Max(18, (int)Math.Round(offerFontH * 0.72));

                int offerPosLeft = (int)(marginX * 0.5);
                // Offer numbers start at half the margin and 5 % of the height above normalHeight:
                // x 39, y 213 − 27 = 186.
                int offerPosTop = normalHeight - offerTopOffset;
                sb.AppendLine($"^FO{offerPosLeft},{offerPosTop}^A0N,{offerFontH},{offerCharW}^FD{offerQtyText}^FS");

                // Rendered pixel width of offerQtyText based on font height and char width
                int renderedOfferQtyTextWidth = (int)Math.Ceiling(offerQtyText.Length * offerCharW * 0.48);
                int chheightOfferQtyText = (int)Math.Ceiling((double)offerFontH * 0.75);

                // The unit follows the estimated quantity width (length × character width × 0.48)
                // plus unitGap and drops 65 % of 0.75 × font height; e.g. "3" at height 173 and
                // width 125 gives x 39 + 60 + 50 = 149 and y 186 + 84 = 270.
                int cXofferUnit = offerPosLeft + renderedOfferQtyTextWidth + unitGap;
                int cYofferUnit = offerPosTop + (int)(chheightOfferQtyText * 0.65);
                sb.AppendLine($"^FO{cXofferUnit},{cYofferUnit}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

                // right-aligned offer price display using FB 
                sb.AppendLine($"^FO{marginX},{offerPosTop}^FB{usableWidth},1,0,R,0^A0N,{offerFontH},{offerCharW}^FD{EscapeZplLocal(offerIntPart)}^FS");

                // fractional offer part located to the right of integer digits
                int fracOfferX = labelWidthDots - marginX + minGap - 10;
                // For "00" the cents slot shows a comma lifted 10 dots followed by " -" instead of
                // digits; other cents print as two digits.
                if (offerFracPart == "00")
                {
                    offerFracPart = @",";
                    sb.AppendLine($"^FO{fracOfferX},{offerPosTop + minGap - 10}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(offerFracPart)}^FS");
                    offerFracPart = @" -";
                    sb.AppendLine($"^FO{fracOfferX},{offerPosTop + minGap}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(offerFracPart)}^FS");

                }
                else
                {
                    sb.AppendLine($"^FO{fracOfferX},{offerPosTop + minGap}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(offerFracPart)}^FS");

                }

            }

            // normal quantity + price row below the offer area
            int X_qty = (int)(marginX * 0.5);
            // The normal line starts at offerHeight, directly below the offer area when an offer
            // is shown.
            int Y_qty = offerHeight;
            sb.AppendLine($"^FO{X_qty},{Y_qty}^A0N,{chosenNumberFontH},{chosenCharW}^FD{qtyText}^FS");

            int renderedTextWidth = (int)Math.Ceiling(qtyText.Length * chosenCharW * 0.48);
            int chheightQty = (int)Math.Ceiling((double)chosenNumberFontH * 0.75);

            // Unlike the offer line, the unit x is measured from 0 rather than from X_qty: "1" at
            // character width 191 gives ceil(91.68) = 92, plus 50 makes 142.
            int cXUnitqty = renderedTextWidth + unitGap;
            // The unit drops 45 % of 0.75 × font height below the top of the numbers.
            int cYUnitqty = Y_qty + (int)(chheightQty * 0.45);
            sb.AppendLine($"^FO{cXUnitqty},{cYUnitqty}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

            // right-aligned price big display
            sb.AppendLine($"^FO{marginX},{Y_qty}^FB{usableWidth},1,0,R,0^A0N,{chosenNumberFontH},{chosenCharW}^FD{intPart}^FS");

            // fractional cents for normal price
            int fracFontExtra = hasOffer ? 0 : 20;
            // Normal cents start minGap past the right margin: 799 − 79 + 5 = 725.
            int fracXpos = labelWidthDots - marginX + minGap;
            if (fracPart == "00")
            {
                fracPart = ",";
                sb.AppendLine($"^FO{fracXpos},{Y_qty - 10}^A0N,{fracFontH + fracFontExtra},{fracFontH + fracFontExtra}^FD{EscapeZplLocal(fracPart)}^FS");
                fracPart = " -";
                sb.AppendLine($"^FO{fracXpos},{Y_qty}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(fracPart)}^FS");
            }
            else
            {
                sb.AppendLine($"^FO{fracXpos},{Y_qty}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(fracPart)}^FS");
            }

            // country left, grade right-aligned in the right half
            int infoFontH = unitFontH;
            int halfWidth = usableWidth / 2;
            // Country and grade go one row padding under the numbers: 223 + 265 + 5 = 493 without
            // an offer, so 55-dot text ends at 548 on a 559-dot label.
            int infoY = Y_qty + chosenNumberFontH + rowPadding;

            sb.AppendLine($"^FO{marginX},{infoY}^A0N,{infoFontH},{infoFontH}^FD{EscapeZplLocal(countryName)}^FS");
            // Grade is right-aligned in the right half of the usable width through ^FB, while
            // country stays left-aligned at the margin.
            sb.AppendLine($"^FO{marginX + halfWidth},{infoY}^A0N,{infoFontH},{infoFontH}^FB{halfWidth},1,0,R,0^FD{EscapeZplLocal(gradeName)}^FS");

            sb.Append("^XZ");

            // Send to printer
            try
            {
                // The label is assembled completely and sent in one call.
                RawPrinter.SendZpl(sb.ToString());
            }
            catch (Exception ex)
            {
                // Errors are logged under this method's name and shown in a modal WPF message box;
                // the exception is not rethrown.
                GlobalInfo.WriteLog("ItemPriceLabelPrintZpl", "ZebraPrintService", ex.Message);
                System.Windows.MessageBox.Show("Print failed:\n" + ex.Message);
            }
        }
        /// <summary>
        /// Prints the same kind of price label with fixed dot offsets: offer numbers at marginX −
        /// 50 and 40 dots above normalHeight, units at fixed shifts, country prefixed with "Land.
        /// ", and no cents printed when they are "00". The offer font is bounded only by 28–73 % of
        /// the label height, not by the space under the heading.
        /// </summary>
        public static void ItemPriceLabelPrintZpl__(ItemPriceLabelModel model, double widthMm = 100, double heightMm = 70, int dpi = 203)
        {
            // helpers
            string Fmt(decimal? v) => v.GetValueOrDefault().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            string EscapeZplLocal(string s) => string.IsNullOrEmpty(s) ? string.Empty : s.Replace("\\", "\\\\").Replace("^", " ").Replace("~", " ");
            int FitNumberFont(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio)
            {
                for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
                {
                    int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                    // EstimateWidthAlt computes the same estimate as EstimateWidth: length ×
                    // character width × 0.9, rounded up.
                    int est = EstimateWidthAlt(text, chW, 0.9);
                    if (est <= maxWidth) return fh;
                }
                return minFontHeight;
            }

            // strings
            string offerQtyText = Fmt(model.OfferQuantity);
            string qtyText = Fmt(model.Quantity);

            decimal price = Math.Round(model.Price, 2, MidpointRounding.AwayFromZero);
            string[] parts = price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
            string intPart = parts[0];
            string fracPart = parts[1];

            // page sizes
            int labelWidthDots = Math.Max(200, MmToDots(widthMm <= 0 ? 100 : widthMm, dpi));
            int labelHeightDots = Math.Max(150, MmToDots(heightMm <= 0 ? 70 : heightMm, dpi));

            // unit names/grade/country
            string unitName = model.SelectedUnit?.Name ?? "stk.";
            string gradeName = model.SelectedGrade?.Name ?? "";
            // A non-blank country is printed with the "Land. " prefix.
            string countryName = string.IsNullOrWhiteSpace(model.SelectedCountry?.Name) ? "" : "Land. " + model.SelectedCountry.Name;

            bool hasOffer = model.OfferPrice > 0m && model.OfferQuantity > 0m;

            // margins & heights
            int marginX = (int)(labelWidthDots * 0.10);
            int usableWidth = labelWidthDots - (2 * marginX);
            int topPadding = (int)(labelHeightDots * 0.02);

            int normalHeight = (int)(labelHeightDots * 0.4) - 10;
            int offerHeight = hasOffer ? (int)(labelHeightDots * 0.72) + 10 : normalHeight + 10;
            int unitFontH = (int)(labelHeightDots * 0.10);
            int fracFontH = (int)(labelHeightDots * 0.09);
            int minGap = Math.Max(2, (int)(labelHeightDots * 0.01));
            int bottomPadding = Math.Max(2, (int)(labelHeightDots * 0.02));
            int reservedBottom = unitFontH + minGap + bottomPadding;

            int maxNumberFont = hasOffer ? (int)(labelHeightDots * 0.30) : (int)(labelHeightDots * 0.6);
            int minNumberFont = hasOffer ? (int)(labelHeightDots * 0.18) : (int)(labelHeightDots * 0.28);
            int availForNumbers = Math.Max(minNumberFont, Math.Min(maxNumberFont, labelHeightDots - offerHeight - reservedBottom));
            double numberWidthFactor = 0.72;

            // fit qty and intPart (smaller of the two to keep alignment)
            int qtyFitH = FitNumberFont(qtyText, (int)(usableWidth * 0.9), availForNumbers, minNumberFont, numberWidthFactor);
            int priceFitH = FitNumberFont(intPart, (int)(usableWidth * 0.9), availForNumbers, minNumberFont, numberWidthFactor);
            int chosenNumberFontH = Math.Min(qtyFitH, priceFitH);
            int chosenCharW = Math.Max(18, (int)Math.Round(chosenNumberFontH * numberWidthFactor));

            // Build ZPL
            var sb = new StringBuilder();
            sb.Append("^XA");
            sb.Append("^CI28");  // UTF-8 encoding
            sb.Append("^PON");
            sb.Append("^FWI");   // invert (180°)
            sb.Append($"^PW{labelWidthDots}^LL{labelHeightDots}^LH0,0");

            // -------------------- heading --------------------
            int headRow1_textX = 0;
            int headingY = topPadding;
            int headingAvailableHeight = (int)(labelHeightDots * 0.4);
            int fitHeadFontH = FitWideTextToFitAlt(model.Name, labelWidthDots - 20, headingAvailableHeight, 0.6, 0.55);
            int fitHeadFontH2Up = Math.Max(1, (int)Math.Round(fitHeadFontH * 0.65));

            sb.AppendLine($"^FO{headRow1_textX},{headingY}^A0N,{fitHeadFontH},{fitHeadFontH2Up}^FB{(labelWidthDots - 20)},1,0,C,0^FD{EscapeZplLocal(model.Name)}^FS");

            // -------------------- offer row (if present) --------------------
            if (hasOffer)
            {
                decimal offerPriceValue = Math.Round(model.OfferPrice, 2, MidpointRounding.AwayFromZero);
                string[] oParts = offerPriceValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
                string offerIntPart = oParts[0];
                string offerFracPart = oParts[1];

                // These offer bounds ignore the heading area: 408 and 156 dots at 559.
                int maxFont = (int)(labelHeightDots * 0.73);
                int minFont = (int)(labelHeightDots * 0.28);

                int qtyFontH = FitNumberFont(offerQtyText, (int)(usableWidth * 0.6), maxFont, minFont, numberWidthFactor);
                int partsFontH = FitNumberFont(offerIntPart, (int)(usableWidth * 0.6), maxFont, minFont, numberWidthFactor);
                int offerFontH = Math.Min(qtyFontH, partsFontH);

                int offerCharW = Math.Max(18, (int)Math.Round(offerFontH * numberWidthFactor));

                // Fixed shifts: 79 − 50 = 29 and 213 − 40 = 173 at the default size.
                int offerPosLeft = marginX - 50;
                int offerPosTop = normalHeight - 40;

                sb.AppendLine($"^FO{offerPosLeft},{offerPosTop}^A0N,{offerFontH},{offerCharW}^FD{offerQtyText}^FS");

                int renderedOfferQtyTextWidth = (int)Math.Ceiling(offerQtyText.Length * offerCharW * 0.48);
                int chheightOfferQtyText = (int)Math.Ceiling(offerFontH * 0.75);

                // The unit starts right after the estimated quantity width with no gap, one
                // 0.75-height step below the offer top.
                int cXofferUnit = offerPosLeft + renderedOfferQtyTextWidth;
                int cYofferUnit = offerPosTop + chheightOfferQtyText;
                sb.AppendLine($"^FO{cXofferUnit},{cYofferUnit}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

                // offer price right aligned 
                sb.AppendLine($"^FO{marginX},{offerPosTop}^FB{usableWidth},1,0,R,0^A0N,{offerFontH},{offerCharW}^FD{offerIntPart}^FS");

                // offer fractional
                if (offerFracPart != "00")
                {
                    // Cents go 8 dots past the right margin and 8 dots lower than the offer
                    // numbers; they are digits, so they are not escaped.
                    sb.AppendLine($"^FO{labelWidthDots - marginX + 8},{offerPosTop + 8}^A0N,{fracFontH},{fracFontH}^FD{offerFracPart}^FS");
                }
            }

            // normal quantity + price row
            int X_qty = (int)(marginX * 0.5);
            int Y_qty = offerHeight;
            sb.AppendLine($"^FO{X_qty},{Y_qty}^A0N,{chosenNumberFontH},{chosenCharW}^FD{qtyText}^FS");

            int renderedTextWidth = (int)Math.Ceiling(qtyText.Length * chosenCharW * 0.48);
            int chheightQty = (int)Math.Ceiling(chosenNumberFontH * 0.75);
            // The unit is placed from x 0 at the estimated quantity width plus 40, and 40 dots
            // above the 0.75-height point of the numbers.
            sb.AppendLine($"^FO{renderedTextWidth + 40},{Y_qty + chheightQty - 40}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

            // price integer right aligned
            sb.AppendLine($"^FO{marginX},{Y_qty}^FB{usableWidth},1,0,R,0^A0N,{chosenNumberFontH},{chosenCharW}^FD{intPart}^FS");

            // fractional cents for normal price
            if (fracPart != "00")
            {
                // Zero cents print nothing here; other cents go minGap beyond the right margin.
                sb.AppendLine($"^FO{labelWidthDots - marginX + minGap},{Y_qty}^A0N,{fracFontH},{fracFontH}^FD{fracPart}^FS");
            }

            // country left, grade right-aligned in the right half
            int halfWidth = usableWidth / 2;
            // Country and grade start one minGap under the numbers, grade right-aligned in the
            // right half.
            int infoY = Y_qty + chosenNumberFontH + minGap;
            sb.AppendLine($"^FO{marginX},{infoY}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(countryName)}^FS");
            sb.AppendLine($"^FO{marginX + halfWidth},{infoY}^A0N,{unitFontH},{unitFontH}^FB{halfWidth},1,0,R,0^FD{EscapeZplLocal(gradeName)}^FS");

            sb.Append("^XZ");

            try
            {
                RawPrinter.SendZpl(sb.ToString());
            }
            catch (Exception ex)
            {
                // Logs under the entry name ItemPriceLabelPrintZpl, the same name the other price
                // label methods use.
                GlobalInfo.WriteLog("ItemPriceLabelPrintZpl", "ZebraPrintService", ex.Message);
                System.Windows.MessageBox.Show("Print failed:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Same label again with fixed offsets, number heights bounded by the percentage caps alone
        /// rather than by the space left above a bottom reserve, and country and grade pinned to
        /// the bottom edge in the small cents font.
        /// </summary>
        public static void ItemPriceLabelPrintZplOld(ItemPriceLabelModel model, double widthMm = 100, double heightMm = 70, int dpi = 203)
        {
            // helpers
            string Fmt(decimal? v) => v.GetValueOrDefault().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            string EscapeZplLocal(string s) => string.IsNullOrEmpty(s) ? string.Empty : s.Replace("\\", "\\\\").Replace("^", " ").Replace("~", " ");
            int FitNumberFont(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio)
            {
                for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
                {
                    int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                    int est = EstimateWidthOld(text, chW, 0.9);
                    if (est <= maxWidth) return fh;
                }
                return minFontHeight;
            }

            // strings
            string offerQtyText = Fmt(model.OfferQuantity);
            string qtyText = Fmt(model.Quantity);

            decimal price = Math.Round(model.Price, 2, MidpointRounding.AwayFromZero);
            string[] parts = price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
            string intPart = parts[0];
            string fracPart = parts[1];

            // page sizes
            int labelWidthDots = Math.Max(200, MmToDots(widthMm <= 0 ? 100 : widthMm, dpi));
            int labelHeightDots = Math.Max(150, MmToDots(heightMm <= 0 ? 70 : heightMm, dpi));

            // unit names/grade/country
            string unitName = model.SelectedUnit?.Name ?? "stk.";
            string gradeName = model.SelectedGrade?.Name ?? "";
            string countryName = string.IsNullOrWhiteSpace(model.SelectedCountry?.Name) ? "" : "Land. " + model.SelectedCountry.Name;

            bool hasOffer = model.OfferPrice > 0m && model.OfferQuantity > 0m;

            // margins & heights
            int marginX = (int)(labelWidthDots * 0.10);
            int usableWidth = labelWidthDots - (2 * marginX);
            int topPadding = (int)(labelHeightDots * 0.02);

            int normalHeight = (int)(labelHeightDots * 0.4) - 10;
            int offerHeight = hasOffer ? (int)(labelHeightDots * 0.72) + 10 : normalHeight + 10;
            int unitFontH = (int)(labelHeightDots * 0.10);
            int fracFontH = (int)(labelHeightDots * 0.09);

            int maxNumberFont = hasOffer ? (int)(labelHeightDots * 0.30) : (int)(labelHeightDots * 0.6);
            int minNumberFont = hasOffer ? (int)(labelHeightDots * 0.18) : (int)(labelHeightDots * 0.28);

            // fit qty and intPart (smaller of the two to keep alignment)
            int qtyFitH = FitNumberFont(qtyText, (int)(usableWidth * 0.9), maxNumberFont, minNumberFont, 0.72);
            int priceFitH = FitNumberFont(intPart, (int)(usableWidth * 0.9), maxNumberFont, minNumberFont, 0.72);
            int chosenNumberFontH = Math.Min(qtyFitH, priceFitH);
            int chosenCharW = Math.Max(18, (int)Math.Round(chosenNumberFontH * 0.72));

            // Build ZPL
            var sb = new StringBuilder();
            sb.Append("^XA");
            sb.Append("^CI28");  // UTF-8 encoding
            sb.Append("^PON");
            sb.Append("^FWI");   // invert (180°)
            sb.Append($"^PW{labelWidthDots}^LL{labelHeightDots}^LH0,0");

            // -------------------- heading --------------------
            int headRow1_textX = 0;
            int headingY = topPadding;
            int headingAvailableHeight = (int)(labelHeightDots * 0.4);
            int fitHeadFontH = FitWideTextToFitOld(model.Name, labelWidthDots - 20, headingAvailableHeight, 0.6, 0.55);
            int fitHeadFontH2Up = Math.Max(1, (int)Math.Round(fitHeadFontH * 0.65));

            sb.AppendLine($"^FO{headRow1_textX},{headingY}^A0N,{fitHeadFontH},{fitHeadFontH2Up}^FB{(labelWidthDots - 20)},1,0,C,0^FD{EscapeZplLocal(model.Name)}^FS");

            // -------------------- offer row (if present) --------------------
            if (hasOffer)
            {
                decimal offerPriceValue = Math.Round(model.OfferPrice, 2, MidpointRounding.AwayFromZero);
                string[] oParts = offerPriceValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).Split('.');
                string offerIntPart = oParts[0];
                string offerFracPart = oParts[1];

                int maxFont = (int)(labelHeightDots * 0.73);
                int minFont = (int)(labelHeightDots * 0.28);

                int qtyFontH = FitNumberFont(offerQtyText, (int)(usableWidth * 0.6), maxFont, minFont, 0.72);
                int partsFontH = FitNumberFont(offerIntPart, (int)(usableWidth * 0.6), maxFont, minFont, 0.72);
                int offerFontH = Math.Min(qtyFontH, partsFontH);

                int offerCharW = Math.Max(18, (int)Math.Round(offerFontH * 0.72));

                int offerPosLeft = marginX - 50;
                int offerPosTop = normalHeight - 40;

                sb.AppendLine($"^FO{offerPosLeft},{offerPosTop}^A0N,{offerFontH},{offerCharW}^FD{offerQtyText}^FS");

                int renderedOfferQtyTextWidth = (int)Math.Ceiling(offerQtyText.Length * offerCharW * 0.48);
                int chheightOfferQtyText = (int)Math.Ceiling(offerFontH * 0.75);

                int cXofferUnit = offerPosLeft + renderedOfferQtyTextWidth + 10;
                // The unit sits 10 dots after the estimated quantity width and 40 dots above the
                // 0.75-height point.
                int cYofferUnit = offerPosTop + chheightOfferQtyText - 40;
                sb.AppendLine($"^FO{cXofferUnit},{cYofferUnit}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

                // offer price right aligned 
                sb.AppendLine($"^FO{marginX},{offerPosTop}^FB{usableWidth},1,0,R,0^A0N,{offerFontH},{offerCharW}^FD{offerIntPart}^FS");

                // offer fractional
                if (offerFracPart != "00")
                {
                    sb.AppendLine($"^FO{labelWidthDots - marginX + 8},{offerPosTop + 8}^A0N,{fracFontH},{fracFontH}^FD{offerFracPart}^FS");
                }
            }

            // normal quantity + price row
            int X_qty = marginX - 50;
            int Y_qty = offerHeight;
            sb.AppendLine($"^FO{X_qty},{Y_qty}^A0N,{chosenNumberFontH},{chosenCharW}^FD{qtyText}^FS");

            int renderedTextWidth = (int)Math.Ceiling(qtyText.Length * chosenCharW * 0.48);
            int chheightQty = (int)Math.Ceiling(chosenNumberFontH * 0.75);
            sb.AppendLine($"^FO{renderedTextWidth + 30},{Y_qty + chheightQty - 40}^A0N,{unitFontH},{unitFontH}^FD{EscapeZplLocal(unitName)}^FS");

            // price integer right aligned
            sb.AppendLine($"^FO{marginX},{Y_qty}^FB{usableWidth},1,0,R,0^A0N,{chosenNumberFontH},{chosenCharW}^FD{intPart}^FS");

            // fractional cents for normal price
            if (fracPart != "00")
            {
                sb.AppendLine($"^FO{labelWidthDots - marginX + 8},{Y_qty}^A0N,{fracFontH},{fracFontH}^FD{fracPart}^FS");
            }

            // country and grade at the bottom edge
            sb.AppendLine($"^FO{30},{labelHeightDots - fracFontH}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(countryName)}^FS");
            // Country at x 30 and grade 100 dots from the right edge both start fracFontH above
            // the bottom: 559 − 50 = 509.
            sb.AppendLine($"^FO{labelWidthDots - 100},{labelHeightDots - fracFontH}^A0N,{fracFontH},{fracFontH}^FD{EscapeZplLocal(gradeName)}^FS");

            sb.Append("^XZ");

            try
            {
                RawPrinter.SendZpl(sb.ToString());
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ItemPriceLabelPrintZpl", "ZebraPrintService", ex.Message);
                System.Windows.MessageBox.Show("Print failed:\n" + ex.Message);
            }
        }

        // Largest font height whose estimated width fits maxWidth
        private static int FitNumberFont(string text, int maxWidth, int minFont, int maxFont, double widthFactor)
        {
            // Blank text returns maxFont. Parameters run (min, max), the reverse of the local
            // FitNumberFont helpers in the price label methods, which hide this one there.
            if (string.IsNullOrWhiteSpace(text)) return maxFont;
            for (int fh = maxFont; fh >= minFont; fh--)
            {
                // Character width is height × widthFactor truncated, not rounded as in the local
                // helpers.
                if (EstimateTextWidth(text, (int)(fh * widthFactor), 0.9) <= maxWidth) return fh;
            }
            return minFont;
        }

        // Helper: estimate width (in dots) for given font height & text
        static int EstimateTextWidth(string text, int charWidth, double factor = 0.9)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            // E.g. 4 characters at width 20 give ceil(4 × 20 × 0.9) = 72 dots; empty text is 0
            // wide.
            return (int)Math.Ceiling(text.Length * charWidth * factor);
        }
        static int FitFontToWidthSafe(string text, int maxWidth, int minFont, int maxFont)
        {
            if (string.IsNullOrWhiteSpace(text)) return maxFont;
            for (int fh = maxFont; fh >= minFont; fh--)
            {
                // The font height itself stands in for the character width, scaled by 0.8: 5
                // characters at 40 dots estimate 160.
                int est = EstimateTextWidth(text, fh, 0.8); // char≈width heuristic
                if (est <= maxWidth) return fh;
            }
            return minFont;
        }

        // escape helper
        static string EscapeZpl(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            // Backslashes are doubled and each ^ gets a backslash before it, unlike the local
            // escapers, which turn ^ into a space.
            return input.Replace("\\", "\\\\").Replace("^", "\\^");
        }
        #endregion--supporting fuctions

        #region
        /// <summary>
        /// A piece of text paired with a flag telling whether it is whitespace.
        /// </summary>
        class Token
        {
            public string Text;
            public bool IsSpace;
            public Token(string t, bool sp) { Text = t; IsSpace = sp; }
        }

        static int MmToDots(double mm, int dpi)
        {
            // Halves round away from zero; the local MmToDots in BuildNutritionalFactsEmbedded and
            // MmToDotsRounded round half to even, so values landing exactly on .5 can differ by
            // one dot.
            return (int)Math.Round(mm * dpi / 25.4, MidpointRounding.AwayFromZero);
        }
        static string Fmt(decimal? v)
        {
            // Same formatting as the local Fmt helpers: null as 0, up to two decimals, invariant
            // culture.
            return v.GetValueOrDefault().ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
        // Picks the largest font height whose estimated text width fits the available width
        private static int EstimateFontWidth(string text, int availableWidth, int maxFont, int minFont, double charFactor = 0.75)
        {
            // char height approximates to font height (dots). We estimate total width needed.
            // We'll pick a font from maxFont downwards until measured width fits availableWidth.
            if (string.IsNullOrEmpty(text)) return maxFont;
            // E.g. "Bread" in 150 dots from 50 with factor 0.75: 5 × h × 0.75 first fits at h = 40
            // (150 dots). Empty text returns maxFont.
            for (int fh = maxFont; fh >= minFont; fh--)
            {
                int neededWidth = (int)Math.Ceiling(text.Length * fh * charFactor);
                if (neededWidth <= availableWidth) return fh;
            }
            return minFont;
        }
        /// <summary>
        /// Rounds half to even, unlike the static MmToDots.
        /// </summary>
        internal static int MmToDotsRounded(double mm, int dpiValue) => (int)System.Math.Round(mm * dpiValue / 25.4);

        /// <summary>
        /// Used by the local FitNumberFont of ItemPriceLabelPrintZpl.
        /// </summary>
        internal static int EstimateWidth(string text, int fontWidth, double factor = 0.9)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return (int)Math.Ceiling(text.Length * fontWidth * factor);
        }
        internal static int FitFontToAreaWidth(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio = 0.6)
        {
            // Blank text returns the minimum; otherwise the estimate is length × round(h × ratio)
            // × 0.70, rounded up.
            if (string.IsNullOrWhiteSpace(text)) return minFontHeight;
            for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * 0.70);
                if (est <= maxWidth) return fh;
            }
            return minFontHeight;
        }
        internal static int FitWideTextToFit(string text, int areaWidth, int areaHeight, double widthRatio = 0.6, double widthFactor = 0.72)
        {
            // Blank text takes the whole area height (at least 1); heights never go below 10, even
            // when areaHeight is smaller, and 10 is returned when nothing fits.
            if (string.IsNullOrWhiteSpace(text)) return Math.Max(1, areaHeight);
            for (int fh = areaHeight; fh >= 10; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * widthFactor);
                if (est <= areaWidth) return fh;
            }
            return 10;
        }
        #endregion
        /// <summary>
        /// Same result as MmToDotsRounded.
        /// </summary>
        internal static int MmToDotsRoundedAlt(double mm, int dpiValue) => (int)System.Math.Round(mm * dpiValue / 25.4);

        /// <summary>
        /// Same computation as FitWideTextToFit; it sizes the heading in ItemPriceLabelPrintZpl__.
        /// </summary>
        internal static int FitWideTextToFitAlt(string text, int areaWidth, int areaHeight, double widthRatio = 0.6, double widthFactor = 0.72)
        {
            if (string.IsNullOrWhiteSpace(text)) return Math.Max(1, areaHeight);
            for (int fh = areaHeight; fh >= 10; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * widthFactor);
                if (est <= areaWidth) return fh;
            }
            return 10;
        }
        /// <summary>
        /// Same estimate as EstimateWidth.
        /// </summary>
        internal static int EstimateWidthAlt(string text, int fontWidth, double factor = 0.9)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return (int)Math.Ceiling(text.Length * fontWidth * factor);
        }
        /// <summary>
        /// Same computation as FitFontToAreaWidth.
        /// </summary>
        internal static int FitFontToAreaWidthAlt(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio = 0.6)
        {
            if (string.IsNullOrWhiteSpace(text)) return minFontHeight;
            for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * 0.70);
                if (est <= maxWidth) return fh;
            }
            return minFontHeight;
        }
        #region--
        // helper conversions & estimators (kept small, consistent)
        internal static int MmToDotsRoundedOld(double mm, int dpiValue) => (int)System.Math.Round(mm * dpiValue / 25.4);
        /// <summary>
        /// Same computation as FitFontToAreaWidth.
        /// </summary>
        internal static int FitFontToAreaWidthOld(string text, int maxWidth, int maxFontHeight, int minFontHeight, double widthRatio = 0.6)
        {
            if (string.IsNullOrWhiteSpace(text)) return minFontHeight;
            for (int fh = maxFontHeight; fh >= minFontHeight; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * 0.70);
                if (est <= maxWidth) return fh;
            }
            return minFontHeight;
        }
        /// <summary>
        /// Same computation as FitWideTextToFit; it sizes the heading in ItemPriceLabelPrintZplOld.
        /// </summary>
        internal static int FitWideTextToFitOld(string text, int areaWidth, int areaHeight, double widthRatio = 0.6, double widthFactor = 0.72)
        {
            if (string.IsNullOrWhiteSpace(text)) return Math.Max(1, areaHeight);
            for (int fh = areaHeight; fh >= 10; fh--)
            {
                int chW = Math.Max(1, (int)Math.Round(fh * widthRatio));
                int est = (int)Math.Ceiling(text.Length * chW * widthFactor);
                if (est <= areaWidth) return fh;
            }
            return 10;
        }
        /// <summary>
        /// Same estimate as EstimateWidth; used by the local FitNumberFont of
        /// ItemPriceLabelPrintZplOld.
        /// </summary>
        internal static int EstimateWidthOld(string text, int fontWidth, double factor = 0.9)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            return (int)Math.Ceiling(text.Length * fontWidth * factor);
        }

        #endregion
    }
}
