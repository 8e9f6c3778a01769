// Stand-in for BarcodeLib (barcode images for .NET), which no package registry here serves: Encode draws
// an EAN-13 or Code 39 barcode of the given size and colours as a System.Drawing image, the bars coming
// from ZXing.Net (its own renderer gives no transparent background). Data a symbology can't hold (or
// none) throws, as the callers expect.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;

namespace BarcodeLib
{
    public enum TYPE
    {
        EAN13,
        CODE39,
    }

    public class Barcode
    {
        public Image Encode(TYPE iType, string StringToEncode, Color ForeColor, Color BackColor, int Width, int Height)
        {
            var format = iType == TYPE.EAN13 ? BarcodeFormat.EAN_13 : BarcodeFormat.CODE_39;
            var hints = new Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } };
            var matrix = new MultiFormatWriter().encode(StringToEncode, format, Width, Height, hints);

            var bitmap = new Bitmap(matrix.Width, matrix.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var bars = new SolidBrush(ForeColor))
            {
                graphics.Clear(BackColor);
                for (int x = 0; x < matrix.Width; x++)
                {
                    int y = 0;
                    while (y < matrix.Height)
                    {
                        if (!matrix[x, y])
                        {
                            y++;
                            continue;
                        }
                        int start = y;
                        while (y < matrix.Height && matrix[x, y])
                            y++;
                        graphics.FillRectangle(bars, x, start, 1, y - start);
                    }
                }
            }
            return bitmap;
        }
    }
}
