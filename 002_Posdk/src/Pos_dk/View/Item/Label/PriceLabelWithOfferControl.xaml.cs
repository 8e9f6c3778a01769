/*
 * Lays out a price label for one item, with or without an active offer, and prints it. AddItem
 * resets every text through ClearItem, then fills the title, offer wording, price, weight or
 * volume with a per-kilo or per-litre unit price, and the barcode text and image, optionally
 * printing at once. Plain properties raise PropertyChanged for bindings resolved against the
 * control itself; EanSpaced is a dependency property. Print sizes the labelArea element and sends
 * a copy, shifted by the printer's nonprinting margins, to the configured small printer. The
 * ImageSourceFromString methods render Code 128 through ZXing separately, while AddItem's barcode
 * comes from BarcodeService.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.Barcode;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;

namespace Pos_dk.View.Item.Label
{
    /// <summary>
    /// Interaction logic for PriceLabelWithOfferControl.xaml
    /// </summary>
    public partial class PriceLabelWithOfferControl : UserControl, INotifyPropertyChanged
    {
        private GetData _getData = null!;

        public PriceLabelWithOfferControl()
        {
            InitializeComponent();
            _getData = new Repository.GetData();

            this.DataContext = this;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string title;
        public string Title { get { return title; } set { title = value; RaisePropertyChanged(nameof(Title)); } }

        private string weight;
        public string Weight { get { return weight; } set { weight = value; RaisePropertyChanged(nameof(Weight)); } }

        private string unitPriceText;
        public string UnitPriceText { get { return unitPriceText; } set { unitPriceText = value; RaisePropertyChanged(nameof(UnitPriceText)); } }

        private string offerText1;
        public string OfferText1 { get { return offerText1; } set { offerText1 = value; RaisePropertyChanged(nameof(OfferText1)); } }

        private string offerText2;
        public string OfferText2 { get { return offerText2; } set { offerText2 = value; RaisePropertyChanged(nameof(OfferText2)); } }

        private string offerPriceQty;
        public string OfferPriceQty { get { return offerPriceQty; } set { offerPriceQty = value; RaisePropertyChanged(nameof(OfferPriceQty)); } }

        private string offerPrice;
        public string OfferPrice { get { return offerPrice; } set { offerPrice = value; RaisePropertyChanged(nameof(OfferPrice)); } }

        /// <summary>
        /// ClearItem overwrites this default caption with an empty string, and AddItem restores it
        /// only when an active offer applies, so a label without an offer shows no caption.
        /// </summary>
        private string normalPrice = "Normal pris:";
        public string NormalPrice { get { return normalPrice; } set { normalPrice = value; RaisePropertyChanged(nameof(NormalPrice)); } }

        private string itemNumber;
        public string ItemNumber { get { return itemNumber; } set { itemNumber = value; RaisePropertyChanged(nameof(ItemNumber)); } }

        private string ean13;
        public string Ean13 { get { return ean13; } set { ean13 = value; RaisePropertyChanged(nameof(Ean13)); } }

        private string category;
        public string Category { get { return category; } set { category = value; RaisePropertyChanged(nameof(Category)); } }

        private ImageSource barcodeSource;
        public ImageSource BarcodeSource { get { return barcodeSource; } set { barcodeSource = value; RaisePropertyChanged(nameof(BarcodeSource)); } }

        /// <summary>
        /// Registered with an empty default. The setter is private, so only AddItem and ClearItem
        /// change the value.
        /// </summary>
        public static readonly DependencyProperty EanSpacedProperty =
        DependencyProperty.Register(
            nameof(EanSpaced),
            typeof(string),
            typeof(PriceLabelWithOfferControl),
            new PropertyMetadata(""));   // no callback needed

        public string EanSpaced
        {
            get => (string)GetValue(EanSpacedProperty);
            private set => SetValue(EanSpacedProperty, value);
        }

        private string priceText;
        public string PriceText { get { return priceText; } set { priceText = value; RaisePropertyChanged(nameof(PriceText)); } }


        /// <summary>
        /// Turns Ean13 into the barcode image. An empty value clears BarcodeSource. Otherwise
        /// BarcodeService draws the text as Code 128 with text, the result is saved as PNG into
        /// memory and decoded back as a WPF bitmap. Because ClearItem empties Ean13 first, an item
        /// without a barcode never keeps the previous item's image.
        /// </summary>
        private void UpdateBarcode()
        {
            if (string.IsNullOrEmpty(Ean13))
            {
                BarcodeSource = null!;
                return;
            }

            using var bmp = BarcodeService.GenerateCode128WithText(Ean13, lineHeight: 150, gap: 20, marginX: 0, familyName: "Arial", weightFont: 0, sizeFont: 0, splitEvery4: false, useSpaceSeparator: true);

            using var ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            ms.Position = 0;

            // Create BitmapImage from the PNG bytes
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            // OnLoad makes EndInit read the whole stream, so the bitmap no longer needs the
            // MemoryStream, which is disposed when this method ends.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad; // load immediately
            image.StreamSource = ms;       // access to the memory stream
            image.EndInit();
            image.Freeze();                // make it thread-safe

            BarcodeSource = image;
        }

        /// <summary>
        /// Groups a 13-character code as 1, 6 and 6 characters, so "5701234567892" becomes "5
        /// 701234 567892". Blank input gives an empty string, and any other length comes back
        /// unchanged.
        /// </summary>
        private static string FormatEanWithSpaces(string ean)
        {
            if (string.IsNullOrWhiteSpace(ean)) return "";
            if (ean.Length != 13) return ean; // only format true EAN-13

            // 1 / 6 / 6
            return $"{ean[0]} {ean.Substring(1, 6)} {ean.Substring(7)}";
        }

        /// <summary>
        /// The empty Invoke at Render priority runs synchronously after the dispatcher has
        /// processed queued work of higher priority, such as pending data binding. This puts the
        /// values just set by AddItem in place before the label is measured.
        /// </summary>
        public void Print(double widthMm, double heightMm, bool respectPrinterMargins = false)
        {
            // 1) Make sure layout is up-to-date
            Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);

            // 2) Select printer
            PrintQueue? queue = null;
            // The printer is the queue whose name matches the configured small printer name
            // exactly, ignoring case, or else the first queue whose full name contains it. With no
            // configured name or no match, the queue stays null.
            using var server = new LocalPrintServer();
            if (!string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo!.PrinterNameSmall))
                queue = server.GetPrintQueues().FirstOrDefault(q => string.Equals(q.FullName, GlobalInfo.CompanyInfo!.PrinterNameSmall, StringComparison.OrdinalIgnoreCase))
                    ?? server.GetPrintQueues().FirstOrDefault(q => q.FullName.IndexOf(GlobalInfo.CompanyInfo!.PrinterNameSmall!, StringComparison.OrdinalIgnoreCase) >= 0);

            var pd = new PrintDialog { PrintQueue = queue };

            // 3) Measure/arrange so labelArea has a real size
            labelArea.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring against infinite space gives the element its natural size. Arranging at
            // that size sets ActualWidth and ActualHeight, which the drawing below uses.
            labelArea.Arrange(new Rect(new Point(0, 0), labelArea.DesiredSize));
            labelArea.UpdateLayout();

            // 4) Get printer capabilities
            var caps = pd.PrintQueue?.GetPrintCapabilities(pd.PrintTicket);

            // Nonprinting margins (device units)
            double originX = caps?.PageImageableArea?.OriginWidth ?? 0;  // left margin
            // The imageable area's origin is the offset of the printable region from the page
            // corner. Without a queue or capabilities both offsets are 0 and no shift is applied.
            double originY = caps?.PageImageableArea?.OriginHeight ?? 0;  // top margin

            // 5) Draw the SAME visual but shifted left/up by the margins
            var drawing = new DrawingVisual();
            using (var dc = drawing.RenderOpen())
            {
                // Drawing at minus the origin cancels the printer's own offset: with an origin of
                // 12 units, the content is drawn at -12 and lands at 0 on the physical page.
                dc.PushTransform(new TranslateTransform(-originX, -originY));

                // Render only your labelArea (narrower)
                var vb = new VisualBrush(labelArea)
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top
                };

                // With Stretch.None and top-left alignment, the brush paints labelArea at its own
                // size. The rectangle matches ActualWidth and ActualHeight, so nothing is scaled.
                dc.DrawRectangle(vb, null, new Rect(new Point(0, 0),
                                  new Size(labelArea.ActualWidth, labelArea.ActualHeight)));
                dc.Pop();
            }

            // 6) Print DrawingVisual (no page scaling; it’s already mm-sized)
            pd.PrintVisual(drawing, "Label (shifted)");
        }



        /// <summary>
        /// Builds a 96 DPI Code 128 image from ZXing's raw pixel output. Bgra32 uses four bytes per
        /// pixel, hence a stride of width times 4, and the result is frozen before it is returned.
        /// </summary>
        public ImageSource ImageSourceFromString(string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = 40,     // example
                    Width = 400,     // will be ignored for 1D, we scale in WPF
                    Margin = 1       // quiet zone
                }
            };
            var pixelData = writer.Write(text); // default renderer = PixelDataRenderer

            var bs = System.Windows.Media.Imaging.BitmapSource.Create(
                pixelData.Width, pixelData.Height,
                96, 96,
                System.Windows.Media.PixelFormats.Bgra32,
                null,
                pixelData.Pixels,
                pixelData.Width * 4
            );

            bs.Freeze();
            return bs;
        }

        /// <summary>
        /// Create a WPF ImageSource for CODE_128 that has a final pixel size
        /// approximately `targetWidthMm x targetHeightMm` at the given DPI.
        ///
        /// Returns an ImageSource you can bind to Image.Source.
        /// </summary>
        public static ImageSource ImageSourceFromString(
            string text,
            double targetWidthMm = 100.0,
            double targetHeightMm = 10.0,
            int dpi = 300)  // 300 DPI for LabelWriter 450
        {

            //DPI

            //96: Standard screen resolution
            //~200: Common printer DPI
            //203: Common for LabelWriter or Zebra thermal label printer(203 DPI)
            //300: High-quality printing
            //360+: Extremely sharp detail

            // ── 1) Encode with ZXing but without a custom renderer
            var writer = new ZXing.BarcodeWriterGeneric
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    PureBarcode = true,
                    Margin = 10
                }
            };

            // This returns a BitMatrix of 0/1 bits (no color or image scaling).
            BitMatrix matrix = writer.Encode(text);
            // Encode returns only the module grid, one bit per cell, with the Margin included in
            // its width and no pixel scaling applied.
            int matrixWidth = matrix.Width;  // 103 if that’s the 1D module count
            int matrixHeight = matrix.Height; // 1 for a typical 1D barcode

            // ── 2) Compute required pixel dimension
            // mm → inches: inches = mm / 25.4
            // then multiply by DPI => total pixels
            double targetWidthInch = targetWidthMm / 25.4;
            double targetHeightInch = targetHeightMm / 25.4;

            // Desired pixel dimension:
            double desiredPxWidth = targetWidthInch * dpi;  // e.g. 100mm => 3.937 in => ~1181 px at 300dpi
            // We'll still pick a whole-number scale for horizontal:
            int scale = (int)Math.Floor(desiredPxWidth / matrixWidth);
            // The horizontal scale is floored to whole pixels per module, so every bar keeps an
            // equal width and the image comes out narrower than asked. At 100 mm and 300 DPI the
            // target is about 1181 px, and a 123-column grid gets scale 9 and a width of 1107 px,
            // about 93.7 mm.
            if (scale < 1) scale = 1; // minimum

            double desiredPxHeight = targetHeightInch * dpi;
            int scaleY = (int)Math.Round(desiredPxHeight / matrixHeight);
            // The vertical scale is rounded instead, so the height may land a little above or
            // below the target. For a one-row grid, 10 mm at 300 DPI gives 118.11 px and therefore
            // 118 rows.
            if (scaleY < 1) scaleY = 1;

            // Final bitmap dimension:
            int finalWidth = matrixWidth * scale;
            int finalHeight = matrixHeight * scaleY;
            // => this is “targetWidthMm at chosen DPI” but in whole-scaled increments

            byte[] finalPixels = new byte[finalWidth * finalHeight];

            // ── 3) Fill in final pixels
            for (int y = 0; y < matrixHeight; y++)
            {
                for (int x = 0; x < matrixWidth; x++)
                {
                    bool bitSet = matrix[x, y]; // true => black
                    // Gray8 stores one byte per pixel: 0 is black for a set module and 255 is
                    // white for a clear one.
                    byte color = bitSet ? (byte)0 : (byte)255; // black : white

                    for (int sy = 0; sy < scaleY; sy++)
                    {
                        // Each module becomes a scale-by-scaleY block. The destination row is
                        // y*scaleY+sy, and with one byte per pixel that row starts at the row
                        // number times finalWidth.
                        int dstRowBase = (y * scaleY + sy) * finalWidth;
                        int dstXBase = x * scale;

                        for (int sx = 0; sx < scale; sx++)
                        {
                            finalPixels[dstRowBase + dstXBase + sx] = color;
                        }
                    }
                }
            }

            // ── 4) Convert to WPF BitmapSource (Gray8)
            var bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
                finalWidth,
                finalHeight,
                dpi,
                dpi,
                System.Windows.Media.PixelFormats.Gray8,
                null,
                finalPixels,
                finalWidth
            );
            bitmapSource.Freeze();

            return bitmapSource;
        }


        /// <summary>
        /// ClearItem runs first so nothing from the previous item survives. The steps below depend
        /// on their order: the offer branch sets OfferPrice and qty, which the unit price uses, and
        /// the last check moves the regular price into OfferPrice when no offer set it.
        /// </summary>
        public void AddItem(ItemModel item, Models.OfferModel off, bool autoPrintWithOffer)
        {
            ClearItem();
            Title = item.DescriptionOrModelNo;

            int qty = 1;

            // Only an offer with a positive Id that is active now changes the label; otherwise qty
            // stays 1 and the offer texts stay empty.
            if (off.Id > 0 && off.IsActiveNow())
            {
                NormalPrice = "Normal pris:";

                //offer setup to return 2 for 2 for 50
                if (off.Quantity > 1)
                {
                    // Multi-buy wording, such as "Ta' 2 for 50": OfferPriceQty holds the quantity
                    // and OfferPrice holds the price for the whole group.
                    OfferPrice = TryParse.Return2DecimalFromDecimal(off.PriceDecimal).ToString()!;
                    OfferText1 = "Ta'";
                    OfferPriceQty = off.Quantity.ToString()!;
                    OfferText2 = "for";
                }
                else
                {
                    OfferPrice = TryParse.Return2DecimalFromDecimal(off.PriceDecimal).ToString()!;
                    // For a single-item offer, OfferPriceQty holds the saving instead. For
                    // example, an item price of 29.95 and an offer price of 24.95 give "Spar
                    // 5.00", with separators from the current culture.
                    OfferText1 = "Spar";
                    OfferPriceQty = (TryParse.Return2DecimalFromText(item.Price) - off.PriceDecimal).ToString("N2");
                    OfferText2 = "";
                }

                qty = off.Quantity;
            }

            // For items sold by weight, the price is multiplied by 1000 and rounded to two
            // decimals, paired with the fixed "1. Kg" text; no unit price line is set.
            if (item.UnitId == (int)Enums.SupportedUnits.Weight)
            {
                var itemweight = TryParse.ReturnDecimalFromText(item.Price) * 1000;
                var finalweight = TryParse.Return2DecimalFromDecimal(itemweight);

                PriceText = finalweight.ToString()!;
                Weight = $"1. Kg ";
            }
            else
            {
                decimal output = TryParse.Return2DecimalFromText(item.Price);
                PriceText = output.ToString()!;

                // Weight is shown with " G", and the unit price is price divided by weight, times
                // 1000. A price of 20.00 and a weight of 500 give "Pr. Kg 40.00". An offer of 2
                // for 30 on the same item gives 30 / 2 / 500 × 1000 = 30.00.
                if (item.Weight > 0)
                {
                    Weight = item.Weight.ToString() + " G";
                    decimal returnhere = 0;
                    if (TryParse.Return2DecimalFromText(OfferPrice) > 0)
                    {
                        returnhere = (TryParse.Return2DecimalFromText(OfferPrice) / qty / (decimal?)item.Weight).Value;
                    }
                    else
                    {
                        returnhere = (TryParse.Return2DecimalFromText(item.Price) / (decimal?)item.Weight).Value;
                    }

                    decimal outputUnitPrice = TryParse.Return2DecimalFromDecimal(returnhere * 1000);

                    UnitPriceText = "Pr. Kg " + outputUnitPrice.ToString();
                }
                else if (TryParse.ReturnDecimalFromText(item.VolumeLiter) > 0)
                {
                    Weight = item.VolumeLiter + " L";
                    decimal returnhere = 0;
                    if (TryParse.Return2DecimalFromText(OfferPrice) > 0)
                    {
                        returnhere = TryParse.Return2DecimalFromText(OfferPrice) / qty / (TryParse.ReturnDecimalFromText(item.VolumeLiter) * 1000);
                    }
                    else
                    {
                        returnhere = TryParse.Return2DecimalFromText(item.Price) / (TryParse.ReturnDecimalFromText(item.VolumeLiter) * 1000);
                    }

                    decimal outputUnitPrice = TryParse.Return2DecimalFromDecimal(returnhere * 1000);

                    UnitPriceText = "Pr. L " + outputUnitPrice.ToString();
                }
            }

            // When the item has no barcode, Ean13 keeps the empty value from ClearItem, and
            // UpdateBarcode then clears the image.
            if (item.Stregkode.Length > 0)
            {
                Ean13 = item.Stregkode;
                EanSpaced = FormatEanWithSpaces(item.Stregkode);
            }
            UpdateBarcode();

            Category = item.GroupName;
            ItemNumber = item.ItemNumber.ToString()!;
            // Without an offer price, the regular price moves into OfferPrice and PriceText is
            // blanked. NormalPrice stays empty in that case, so no "Normal pris:" caption appears.
            if (TryParse.Return2DecimalFromText(OfferPrice) == 0)
            {
                OfferPrice = TryParse.Return2DecimalFromText(item.Price).ToString()!;
                PriceText = "";
            }

            // Auto-printing runs last, after all bound values are set, because Print measures the
            // label as it currently stands.
            if (autoPrintWithOffer) Print(0, 0);
        }

        /// <summary>
        /// Category and BarcodeSource are not reset here. AddItem overwrites Category and refreshes
        /// the image through UpdateBarcode.
        /// </summary>
        public void ClearItem() 
        {
            Title = "Name";
            Weight = $"0,00 G";
            PriceText = "0";
            UnitPriceText = "";

            Ean13 = "";
            EanSpaced = "";
            ItemNumber = "";

            OfferPrice = "";
            OfferPriceQty = "";
            OfferText1 = "";
            OfferText2 = "";
            NormalPrice = "";
        }


    }
}
