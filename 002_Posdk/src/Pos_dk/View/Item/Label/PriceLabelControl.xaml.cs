/*
 * A WPF user control that shows a shelf price label for one item and can send it to a printer.
 * AddItem first resets every text field through ClearItem, then fills them from an item and an
 * optional offer: the price, the offer text, and a per-kilogram or per-litre unit price. It then
 * sets the barcode text and spaced digits, renders the barcode image, and can print the label
 * straight away. Each text property raises PropertyChanged, so XAML bindings refresh as AddItem
 * writes them. Print lays out labelArea, picks a print queue by the configured small-printer name,
 * and prints a drawing shifted by the printer's imageable-area origin. The two
 * ImageSourceFromString overloads build CODE_128 images separately from that flow.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Rendering;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Printing;
using System.Windows.Threading;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Services.Barcode;
using ZXing.Common;


namespace Pos_dk.View.Item.Label
{
    /// <summary>
    /// Interaction logic for PriceLabelControl.xaml
    /// </summary>
    public partial class PriceLabelControl : UserControl, INotifyPropertyChanged
    {
        private string title;
        private string weight;
        private string unitPriceText;
        private string offerText1;
        private string offerText2;
        private string offerPriceQty;
        private string offerPrice;
        private string itemNumber;
        private string ean13;
        private string category;
        private ImageSource barcodeSource;
        private string priceText;

        public PriceLabelControl()
        {
            InitializeComponent();
            // Making the control its own DataContext lets bindings in its XAML that have no
            // explicit source resolve against the properties below.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event while nothing has subscribed.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged("Title"); }
        }

        public string Weight
        {
            get { return weight; }
            set { weight = value; RaisePropertyChanged("Weight"); }
        }

        public string UnitPriceText
        { 
            get => unitPriceText; 
            set 
            {
                unitPriceText = value;
                RaisePropertyChanged(nameof(UnitPriceText));
            } 
        }

        public string OfferText1
        { 
            get => offerText1;
            set
            {
                offerText1 = value;
                RaisePropertyChanged(nameof(OfferText1));
            }
        }

        public string OfferText2 
        { 
            get => offerText2; 
            set 
            {
                offerText2 = value;
                RaisePropertyChanged(nameof(OfferText2));
            } 
        }

        public string OfferPriceQty 
        { 
            get => offerPriceQty;
            set
            {
                offerPriceQty = value;
                RaisePropertyChanged(nameof(OfferPriceQty));
            }
        }

        public string OfferPrice 
        { 
            get => offerPrice; 
            set 
            {
                offerPrice = value;
                RaisePropertyChanged(nameof(OfferPrice));
            }
        }

        public string ItemNumber 
        { 
            get => itemNumber; 
            set
            {
                itemNumber = value;
                RaisePropertyChanged(nameof(ItemNumber));
            }
        }

        public string Ean13
        {
            get { return ean13; }
            set { ean13 = value; RaisePropertyChanged("Ean13"); }
        }

        public string Category
        {
            get { return category; }
            set { category = value; RaisePropertyChanged("Category"); }
        }

        public ImageSource BarcodeSource
        {
            get => barcodeSource;
            set
            {
                barcodeSource = value;
                RaisePropertyChanged(nameof(BarcodeSource));
            }
        }

        /// <summary>
        /// EanSpaced is a dependency property rather than a PropertyChanged-backed field, so
        /// bindings see changes through the dependency property system. Its default is an empty
        /// string, and its private setter means only this class writes it, in AddItem and
        /// ClearItem.
        /// </summary>
        public static readonly DependencyProperty EanSpacedProperty =
        DependencyProperty.Register(nameof(EanSpaced), typeof(string), typeof(PriceLabelControl),
                                    new PropertyMetadata(""));
        public string EanSpaced
        {
            get => (string)GetValue(EanSpacedProperty);
            private set => SetValue(EanSpacedProperty, value);
        }

        public string PriceText
        {
            get => priceText;
            set
            {
                priceText = value;
                RaisePropertyChanged(nameof(PriceText));
            }
        }

        /// <summary>
        /// An empty Ean13 clears the image. Otherwise the Code 128 bitmap is saved as PNG into
        /// memory and loaded into a BitmapImage. CacheOption.OnLoad makes EndInit read the whole
        /// stream at once, which is needed because the stream is disposed when the using block
        /// ends. Freeze makes the image read-only and usable from other threads.
        /// </summary>
        private void UpdateBarcode()
        {
            if (string.IsNullOrEmpty(Ean13))
            {
                BarcodeSource = null;
                return;
            }
            using (var bmp = BarcodeService.GenerateCode128WithText(Ean13, 150, 20, 0, "Arial", 0, 0, false, true))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;

                var bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
                bi.Freeze();

                BarcodeSource = bi;
            }
        }

        /// <summary>
        /// Null or whitespace gives "", and any length other than 13 is returned unchanged.
        /// Thirteen characters are split 1-6-6, so "5701234567890" becomes "5 701234 567890".
        /// </summary>
        private static string FormatEanWithSpaces(string ean)
        {
            if (string.IsNullOrWhiteSpace(ean)) return "";
            if (ean.Length != 13) return ean;
            // Mønster: [prefix] [gruppe1] [gruppe2]
            return $"{ean[0]} {ean.Substring(1, 6)} {ean.Substring(7)}";
        }

        public void Print(double widthMm, double heightMm, bool respectPrinterMargins = false)
        {
            // Invoking an empty action at Render priority blocks until the dispatcher has handled
            // queued work of higher priority, such as binding updates from AddItem, so the label
            // is current before it is captured.
            this.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);

            PrintQueue chosenQueue = null;
            var server = new LocalPrintServer();
            
            // An exact case-insensitive match on the queue's full name is tried first, then the
            // first queue whose name contains the configured text. With a blank name, or no match,
            // chosenQueue stays null.
            if (!string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.PrinterNameSmall))
            {
                chosenQueue =
                    server.GetPrintQueues()
                        .FirstOrDefault(q => string.Equals(q.FullName, GlobalInfo.CompanyInfo.PrinterNameSmall,
                                                         StringComparison.OrdinalIgnoreCase))
                    ??
                    server.GetPrintQueues()
                        .FirstOrDefault(q => q.FullName.IndexOf(GlobalInfo.CompanyInfo.PrinterNameSmall,
                                                                StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The dialog is never shown; it is used only to carry the queue and ticket to
            // PrintVisual.
            var dlg = new PrintDialog { PrintQueue = chosenQueue };

            // Measuring with infinite space lets labelArea take its natural size. Arranging it at
            // the origin with that DesiredSize makes ActualWidth and ActualHeight valid for the
            // rectangle drawn below.
            labelArea.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            labelArea.Arrange(new Rect(new System.Windows.Point(0, 0), labelArea.DesiredSize));
            labelArea.UpdateLayout();


            // --- HÅNDTER PRINTERENS MARGIN: forskyd indholdet med printerens udskrivningsområde
            var caps = dlg.PrintQueue?.GetPrintCapabilities(dlg.PrintTicket);
            // Without a queue or reported imageable area, both offsets fall back to 0 and the
            // drawing is not shifted.
            double offsetX = caps?.PageImageableArea?.OriginWidth ?? 0;
            double offsetY = caps?.PageImageableArea?.OriginHeight ?? 0;

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {

                // The drawing moves up and left by the imageable-area origin. For example, an
                // origin of 12 horizontally draws the label starting at x = -12.
                dc.PushTransform(new TranslateTransform(-offsetX, -offsetY));
                // Stretch.None with top-left alignment paints labelArea at its natural size,
                // anchored at the rectangle's corner.
                var vb = new VisualBrush(labelArea)
                {
                    Stretch = Stretch.None,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top
                };
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(0, 0),
                                                  new System.Windows.Size(labelArea.ActualWidth, labelArea.ActualHeight)));
                // Pop ends the PushTransform above, so the translation applies only to the label
                // rectangle.
                dc.Pop();
            }

            dlg.PrintVisual(dv, "Label (shifted)");
            // The queue is disposed only when one was found on the server. The server is disposed
            // after printing finishes.
            chosenQueue?.Dispose();
            server.Dispose();
        }

        /// <summary>
        /// ZXing writes 4 bytes per pixel, so the stride is Width * 4 and the pixels are read as
        /// Bgr32 at 96 dpi. The requested size is 400 by 40 with a margin of 1.
        /// </summary>
        public ImageSource ImageSourceFromString(string text)
        {
            var writer1 = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = 40,
                    Width = 400,
                    Margin = 1
                }
            };
            PixelData pixelData1 = writer1.Write(text);
            var bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
            pixelData1.Width, pixelData1.Height,
            96, 96, System.Windows.Media.PixelFormats.Bgr32, null,
            pixelData1.Pixels, pixelData1.Width * 4);
            
            bitmapSource.Freeze();
            return bitmapSource;
        }

        /// <summary>
        /// The text is encoded to a module matrix with PureBarcode and a margin of 10. Each module
        /// is then enlarged by whole-number factors to approach the requested size in millimetres
        /// at the given dpi.
        /// </summary>
        public static ImageSource ImageSourceFromString(string text, double targetWidthMm = 100.0, double targetHeightMm = 10.0, int dpi = 300)
        {
            var writer = new BarcodeWriterGeneric()
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    PureBarcode = true,
                    Margin = 10
                }
            };

            ZXing.Common.BitMatrix matrix = writer.Encode(text);

            // At 300 dpi, pxPerMm is about 11.81, so 100 mm gives about 1181 px. A 200-module-wide
            // matrix gets scale = floor(5.9) = 5, or 1000 px. Flooring keeps the width at or under
            // the target unless scale is forced up to 1, while Round on the height can overshoot.
            double pxPerMm = dpi / 25.4;
            double targetWidthPx = targetWidthMm * pxPerMm;
            double targetHeightPx = targetHeightMm * pxPerMm;

            int scale = (int)Math.Floor(targetWidthPx / matrix.Width);
            if (scale < 1) scale = 1;
            int scaleY = (int)Math.Round(targetHeightPx / matrix.Height);
            if (scaleY < 1) scaleY = 1;

            int imgW = matrix.Width * scale;
            int imgH = matrix.Height * scaleY;

            // Gray8 uses one byte per pixel, so the buffer is imgW * imgH and the stride is imgW.
            // Each module fills a scale by scaleY block with 0 (black) for set modules or 0xFF
            // (white).
            byte[] pix = new byte[imgW * imgH];
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    byte v = matrix[x, y] ? (byte)0x00 : (byte)0xFF; // sort/hvid
                    for (int yy = 0; yy < scaleY; yy++)
                    {
                        // This is the offset of output row y*scaleY+yy, plus the horizontal start
                        // x*scale of this module's block.
                        int row = (y * scaleY + yy) * imgW + x * scale;
                        for (int xx = 0; xx < scale; xx++)
                            pix[row + xx] = v;
                    }
                }
            }

            var bmp = System.Windows.Media.Imaging.BitmapSource.Create(
                imgW, imgH, dpi, dpi,
                System.Windows.Media.PixelFormats.Gray8, null, pix, imgW);
            bmp.Freeze();
            return bmp;
        }

        /// <summary>
        /// off and item.Stregkode are dereferenced directly, so both must be non-null.
        /// </summary>
        public void AddItem(ItemModel item, OfferModel off, bool autoPrint)
        {
            ClearItem();
            Title = item.DescriptionOrModelNo;
            int quantity = 1;
            // An offer applies only if it has a positive Id and IsActiveNow is true. Its quantity
            // also becomes the divisor for the unit-price calculation below.
            if(off.Id > 0 && off.IsActiveNow())
            {
                OfferPrice = Pos_dk.Helper.TryParse.Return2DecimalFromDecimal(off.PriceDecimal).ToString() ?? "";
                OfferPriceQty = (off.Quantity).ToString() ?? "";
                OfferText1 = "Ta'";
                OfferText2 = "for";
                quantity = off.Quantity;
            }
            // For weight-unit items, the price text is multiplied by 1000 and shown against "1.
            // Kg". For example, "0,05" gives 50.
            if (item.UnitId == (int)Enums.SupportedUnits.Weight)
            {
                
                var priceDecimalCast = Helper.TryParse.ReturnDecimalFromText(item.Price) * 1000;
                var priceDecimalFinal = TryParse.Return2DecimalFromDecimal(priceDecimalCast);
                PriceText = priceDecimalFinal.ToString() ?? "";
                Weight = "1. Kg ";
            }
            else
            {
                var priceDecimalFinal = TryParse.Return2DecimalFromText(item.Price);
                PriceText = priceDecimalFinal.ToString() ?? "";
                // item.Weight is shown in grams, and the unit price is price / weight * 1000 per
                // kg. For example, price 20 at 500 G gives 20 / 500 * 1000 = 40.
                if(item.Weight > 0)
                {
                    Weight = item.Weight + " G";
                    decimal priceDecimalUnit;
                    decimal? priceUnit;
                    // OfferPrice is non-empty only when the offer branch ran in this call, because
                    // ClearItem reset it first.
                    if (Helper.TryParse.Return2DecimalFromText(OfferPrice) > 0)
                    {
                        // The offer price is spread over the offer quantity first. For example, 30
                        // for 2 at 500 G gives 15 / 500 * 1000 = 30 per kg.
                        decimal newPrice = Helper.TryParse.Return2DecimalFromText(OfferPrice) / quantity;
                        priceUnit = newPrice / item.Weight;
                        priceDecimalUnit = priceUnit.Value;
                    } else
                    {
                        priceUnit = priceDecimalFinal / item.Weight;
                        priceDecimalUnit = priceUnit.Value;
                    }
                    var priceDecimalUnitFinal = TryParse.Return2DecimalFromDecimal(priceDecimalUnit * 1000);
                    UnitPriceText = "Pr. Kg " + priceDecimalUnitFinal.ToString();
                } else if(TryParse.ReturnDecimalFromText(item.VolumeLiter) > 0)
                {
                    Weight = item.VolumeLiter + " L";
                    decimal priceDecimalUnit;
                    if (Helper.TryParse.Return2DecimalFromText(OfferPrice) > 0)
                    {
                        // Dividing by litres * 1000 and then multiplying by 1000 below gives a
                        // price per litre. For example, 15 for 1.5 L gives 15 / 1500 * 1000 = 10.
                        priceDecimalUnit = TryParse.Return2DecimalFromText(OfferPrice) / quantity / (TryParse.ReturnDecimalFromText(item.VolumeLiter) * 1000);
                    } else
                    {
                        priceDecimalUnit = TryParse.Return2DecimalFromText(item.Price) / (TryParse.ReturnDecimalFromText(item.VolumeLiter) * 1000);
                    }
                    var priceDecimalUnitFinal = TryParse.Return2DecimalFromDecimal(priceDecimalUnit * 1000);
                    UnitPriceText = "Pr. L " + priceDecimalUnitFinal.ToString();
                }
            }
            
            // With an empty barcode, Ean13 stays "" from ClearItem, so UpdateBarcode clears the
            // image.
            if (item.Stregkode.Length > 0)
            {
                Ean13 = item.Stregkode;
                EanSpaced = FormatEanWithSpaces(item.Stregkode);
            }
            UpdateBarcode();
            Category = item.GroupName;
            ItemNumber = item.ItemNumber.ToString() ?? "";
            // Print is called with zero sizes and the printer-margin flag off.
            if (autoPrint)
                Print(0,0,false);
        }

        /// <summary>
        /// ClearItem resets the text fields to placeholder or empty values. BarcodeSource is not
        /// touched here; AddItem refreshes it through UpdateBarcode.
        /// </summary>
        public void ClearItem()
        {
            Category = "";
            Title = "Name";
            Weight = "0,00 G"; 
            PriceText = "0";
            UnitPriceText = "";
            Ean13 = "";
            EanSpaced = "";
            ItemNumber = "";
            OfferPrice = "";
            OfferPriceQty = "";
            OfferText1 = "";
            OfferText2 = "";
             
            
        }
    }
}
