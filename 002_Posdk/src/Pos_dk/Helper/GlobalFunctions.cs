/*
 * Shared helpers for the sales client, grouped by task: cash rounding by country, offer discounts
 * that build up over a sale, image loading and resizing for WPF and for database storage,
 * accounting exports to PDF and semicolon-separated text, Windows process, clock, hardware and
 * touch-keyboard calls, user tab rights, and the automatic end-of-day close. CalculateOffer keeps
 * running counts per instance in offerList and _tierQty across calls within a sale, and
 * ResetOfferIndo clears them. Repositories and service clients are created on first use and kept
 * on the instance, while the brush cache is static and shared by every instance. Rounding, cash
 * and terminal behaviour is chosen from GlobalInfo.CompanyInfo, mainly CountryId, IsRounding and
 * TerminalId.
 */
using Caliburn.Micro;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Parameters;

namespace Pos_dk.Helper
{
    internal partial class GlobalFunctions : UserControl
    {
        /// <summary>
        /// Each repository and service object below is created by the first method that needs it
        /// and then reused for the life of this instance; null means it has not been needed yet.
        /// </summary>
        private Pos_dk.Repository.GetData _getData;
        private Pos_dk.Repository.AddData _addData;
        private Pos_dk.Repository.UpdateData _updateData;
        private Pos_dk.Services.DALVARIO.DALVARIOApi _dalvaRioApi;
        private Pos_dk.Services.Print.PrintServices _printServices;
        /// <summary>
        /// Set by DomainMapper when a domain cannot be converted to ASCII. IsValidEmail resets it
        /// before each check and reads it after its Regex.Replace pass, so both must run on the
        /// same instance, one check at a time.
        /// </summary>
        private bool invalid = false;

        public int MinimumQtySame;
        public int MinimumQtyDiff;

        /// <summary>
        /// Sequential layout keeps the fields in the order the Win32 call writes them; reordering
        /// them or changing the ushort types would misread every field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }
        /// <summary>
        /// Fills SYSTEMTIME with the current system time in UTC, not local time; GetBiosDate turns
        /// it into a DateTime.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void GetSystemTime(out SYSTEMTIME systemTime);
        System.Drawing.Printing.PrintDocument printA4 = new PrintDocument();
        /// <summary>
        /// Running totals for plain quantity offers in the current sale, one entry per offer id
        /// holding quantities and unit prices per item id; CalculateOffer reads and changes it, and
        /// ResetOfferIndo clears it.
        /// </summary>
        List<Pos_dk.Models.OfferItems> offerList = new List<Pos_dk.Models.OfferItems>();

        //Tiered offer tracking: OfferId + ItemId -> Qty
        private readonly Dictionary<(int, int), int> _tierQty = new Dictionary<(int, int), int>();

        /// <summary>
        /// Pairs a payment column name with its horizontal offset, so CreateAccountingPDF can place
        /// each row's payment value under the heading with the same name.
        /// </summary>
        private class NameAndPosition
        {
            public string Name { get; set; }
            public int Position { get; set; }
        }
        /// <summary>
        /// Window message that Close posts to ask the touch-keyboard window to shut.
        /// </summary>
        const uint WM_CLOSE = 0x0010;

        /// <summary>
        /// Queues the message and returns at once, without waiting for the target window to handle
        /// it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

        /// <summary>
        /// Finds a top-level window by class name; a null window name matches any title, and zero
        /// comes back when no such window exists.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern nint FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(nint hWnd);
        public GlobalFunctions()
        {
        }

        /// <summary>
        /// Leaves Cancel false, so a window whose Closing event uses this handler goes on to close.
        /// </summary>
        public void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
        }

        /// <summary>
        /// When Down is pressed and the suggestion list has items, moves keyboard focus into the
        /// list and selects the first entry. The OriginalSource check leaves arrow keys pressed
        /// inside the list to the ListBox's own navigation. The same ListBox is returned, changed
        /// in place.
        /// </summary>
        public ListBox TxtBox_PreviewKeyDown(object sender, KeyEventArgs e, ListBox lb)
        {
            if (e.Key == Key.Down)
            {
                if (lb.Items.Count > 0)
                {
                    if (!(e.OriginalSource is ListBoxItem))
                    {
                        lb.Focus();
                        lb.SelectedIndex = 0;
                    }
                }
            }
            return lb;
        }

        /// <summary>
        /// Shows the suggestion list only when there is typed text and at least one suggestion,
        /// binding the list as ItemsSource; otherwise the list is collapsed. Errors are shown in a
        /// modal dialog, and the ListBox is still returned.
        /// </summary>
        public ListBox TxtBox_TextChanged(ListBox lb, string tb, List<string> list)
        {
            try
            {
                // With a null tb the null-conditional comparison is false, so a null text with a
                // non-empty list goes to the else branch and shows the list.
                if (tb?.Length < 1 || list.Equals("") || list?.Count == 0)
                {
                    lb.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lb.ItemsSource = list;
                    lb.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                new View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }

            return lb;
        }

        /// <summary>
        /// Rounds an amount to its country's cash step when rounding is on: Denmark to the nearest
        /// half unit with bands at ,25 and ,75, Norway to whole units at ,50, and the UK to the
        /// nearest 0,05. Any other country, or any exception, returns the amount unchanged.
        /// </summary>
        public decimal Afrunding(decimal belob)
        {
            // Normal Afrunding        4,251 => 4,50

            if (!GlobalInfo.CompanyInfo.IsRounding) { return belob; }

            decimal retval = 0;

            try
            {
                // The cast truncates toward zero, so for a negative amount both hele and dec are
                // negative; for example -4,30 gives hele -4 and dec -0,30, which the sign branches
                // below handle.
                int hele = (int)belob;
                decimal dec = belob - (decimal)hele;

                switch (GlobalInfo.CompanyInfo.CountryId)
                {
                    case 1: //Denmark
                        {
                            // The literals are parsed with the current culture and written with a
                            // comma as the decimal separator. Example: 4,30 gives dec 0,30, inside
                            // the middle band, so 4,50; 4,10 gives 4 and 4,80 gives 5.
                            if (dec > decimal.Parse("0,24") && dec < decimal.Parse("0,75"))
                            {
                                //Hvis større end 0.24 og mindre end .75
                                retval = hele + decimal.Parse("0,5");
                            }
                            else if (dec <= decimal.Parse("0,24"))
                            {
                                // Ned   ,0 til ,24
                                retval = hele;
                            }
                            else if (dec >= decimal.Parse("0,75"))
                            {
                                // Op   ,75 til ,99
                                retval = hele + 1;
                            }

                            // For a negative amount dec is below zero, so the positive branches
                            // above leave retval at hele, and this step moves it further from
                            // zero. Example: -4,30 becomes -4 and then -4,50; -4,80 becomes -4 and
                            // then -5.
                            if (belob < 0)
                            {
                                if (dec <= decimal.Parse("-0,25") && dec >= decimal.Parse("-0,74"))
                                {
                                    //Hvis større end 0.24 og mindre end .75
                                    retval = retval - decimal.Parse("0,5");
                                }
                                else if (dec <= decimal.Parse("-0,75"))
                                {
                                    retval = retval - 1;
                                }
                            }
                        }
                        break;
                    case 2: //Norway
                        {
                            // Example: 7,49 gives 7 and 7,50 gives 8. A negative amount always
                            // takes the first branch, so retval starts at hele.
                            if (dec < decimal.Parse("0,50"))
                            {
                                retval = hele;
                            }
                            else if (dec >= decimal.Parse("0,50"))
                            {
                                retval = hele + 1;
                            }

                            // Example: -7,60 has dec -0,60, so retval goes from -7 to -8, while
                            // -7,40 stays at -7.
                            if (belob < 0)
                            {
                                if (dec <= decimal.Parse("-0,50"))
                                {
                                    retval = retval - 1;
                                }
                            }
                        }
                        break;
                    case 5: //UK
                        {
                            // Math.Round without a mode rounds midpoints to the even value.
                            // Example: 4,226 × 20 = 84,52 → 85 → 4,25, while 4,225 × 20 = 84,5 →
                            // 84 → 4,20.
                            retval = Math.Round(belob * 20) / 20;
                        }
                        break;
                    default:
                        return belob;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Afrunding", "Error", ex.Message);
                return belob;
            }


            return retval;
        }

        /// <summary>
        /// Rounds an amount to be paid back with the Danish, Norwegian and UK rules, but starts
        /// from the integer part, so any other country gets the amount truncated toward zero, for
        /// example 4,99 → 4. A parse failure in the Denmark or Norway branch is logged and returns
        /// 0, not the input.
        /// </summary>
        public decimal AfrundingTilbagBetaling(decimal belob)
        {
            if (!GlobalInfo.CompanyInfo.IsRounding) { return belob; }

            int hele = (int)belob;
            decimal dec = belob - (decimal)hele;

            decimal retval = hele;

            var countryId = GlobalInfo.CompanyInfo.CountryId;

            switch (countryId)
            {
                case 1: //Denmark
                    try
                    {
                        // Example: 12,30 → 12,50, 12,80 → 13 and 12,10 → 12.
                        if (dec >= decimal.Parse("0,25") && dec <= decimal.Parse("0,74"))
                        {
                            //Hvis større end 0.24 og mindre end .75
                            retval = retval + decimal.Parse("0,5");
                        }
                        else if (dec >= decimal.Parse("0,75"))
                        {
                            // Op   ,75 til ,99
                            retval = retval + 1;
                        }

                        // Mirrors the positive bands for amounts below zero: -12,30 starts at -12
                        // and ends at -12,50.
                        if (belob < 0)
                        {
                            if (dec <= decimal.Parse("-0,25") && dec >= decimal.Parse("-0,74"))
                            {
                                //Hvis større end 0.24 og mindre end .75
                                retval = retval - decimal.Parse("0,5");
                            }
                            else if (dec <= decimal.Parse("-0,75"))
                            {
                                retval = retval - 1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("AfrundingTilbagBetaling", "Error", ex.Message);
                        return 0;
                    }
                    break;
                case 2: //Norway
                    try
                    {
                        // Example: 9,50 → 10 and 9,49 → 9; a negative amount moves one unit
                        // further down when dec is -0,50 or lower.
                        if (dec >= decimal.Parse("0,50"))
                        {
                            retval = retval + 1;
                        }

                        if (belob < 0)
                        {
                            if (dec <= decimal.Parse("-0,50"))
                            {
                                retval = retval - 1;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("AfrundingTilbagBetaling", "Error", ex.Message);
                        return 0;
                    }
                    break;
                case 5: //UK
                    {
                        // Same nearest-0,05 rounding as the UK case in Afrunding, applied to the
                        // whole amount instead of the integer start.
                        retval = Math.Round(belob * 20) / 20;
                    }
                    break;
            }


            return retval;
        }

        /// <summary>
        /// Returns the change in discount, zero or negative, caused by adding or removing qty units
        /// of itemId under offerId. Tiered offers go to CalculateTierOffer and its result is
        /// returned as is. Plain offers collect quantities per offer in offerList until the offer
        /// quantity is reached, and then the bundle price replaces the regular total. Any exception
        /// is logged and shown, and the method returns 0.
        /// </summary>
        public async Task<decimal> CalculateOffer(int itemId, int offerId, int qty, decimal price, bool AddOrDelete)
        {
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

            decimal returnValue = 0;

            try
            {
                // An offer that is not found or not active now gives no discount and leaves
                // offerList unchanged.
                var offer = await _getData.OfferByIdAsync(offerId);

                //If offer not found or inactive discount will be 0
                if (offer.Id > 0 && offer.IsActiveNow())
                {
                    // ***TIERED OFFER***

                    if (offer.Tiers.Count > 0)
                    {
                        // Removing any item of a tiered offer forgets the counts of every item
                        // under that offer, not just this one, so later additions start the tier
                        // count from zero.
                        if (!AddOrDelete) // delete item from sale
                        {
                            // ToList copies the matching keys first, because removing from the
                            // dictionary while enumerating its Keys would throw.
                            foreach (var key in _tierQty.Keys.Where(k => k.Item1 == offerId).ToList())
                            {
                                _tierQty.Remove(key);
                            }

                            return 0;
                        }

                        return CalculateTierOffer(offer, itemId, qty, price);
                    }


                    //*** END OF TIERED OFFER ***

                    //If there are no offer past in current sale -> no need to check anything
                    bool changeWhileCalculating = true;

                    // changeWhileCalculating stays true only when no entry for this offer exists
                    // yet. Finding one, for add or delete, clears it; otherwise the block after
                    // this loop makes a new entry.
                    if (offerList.Count > 0)
                    {
                        int restQtyTemporary = 0;
                        int listQty = 0;
                        int mult = 0;
                        decimal totalOffer = 0;

                        //Find current offer in offer list which contains offers items id and quantities
                        foreach (var item in offerList)
                        {
                            if (item.OfferId == offerId)
                            {
                                // On delete, every item quantity in this offer's entry is set to
                                // zero while the stored prices stay, so the entry remains and
                                // later additions start a new count; the result is 0.
                                if (!AddOrDelete) //Delete item from sale
                                {
                                    List<int> nyordliste = new List<int>();
                                    // Keys are copied to a list first, because assigning through
                                    // the indexer while enumerating Keys would invalidate the
                                    // enumerator.
                                    foreach (int key in item.ItemIdAndQty.Keys)
                                    {
                                        nyordliste.Add(key);
                                    }
                                    foreach (int key in nyordliste)
                                    {
                                        item.ItemIdAndQty[key] = 0;
                                    }

                                    changeWhileCalculating = false;
                                    break;
                                }

                                changeWhileCalculating = false;


                                // A repeated item adds to its quantity and keeps the price stored
                                // first; a new item records both its price and its quantity.
                                if (item.ItemIdAndQty.ContainsKey(itemId))
                                {
                                    item.ItemIdAndQty[itemId] += qty;
                                }
                                else
                                {
                                    item.ItemIdAndPrice.Add(itemId, price);
                                    item.ItemIdAndQty.Add(itemId, qty);
                                }

                                //Calculate sum of item quantities in current sale
                                foreach (var obj in item.ItemIdAndQty)
                                {
                                    // listQty is the total number of units across all items in
                                    // this offer, and totalOffer is their regular value at the
                                    // stored prices.
                                    listQty += obj.Value;
                                    //Calculate sum of item price in current sale
                                    foreach (var obj2 in item.ItemIdAndPrice)
                                    {
                                        if (obj2.Key == obj.Key)
                                        {
                                            totalOffer += obj2.Value * obj.Value;
                                        }
                                    }
                                }

                                //Offer quantity, how many times the amount customer is acquiring fits into offer
                                mult = listQty / item.OfferMinQtySamm;
                                // mult counts whole bundles and restQtyTemporary the units left
                                // over. Once at least one bundle is reached, the result is bundle
                                // price × mult, minus the regular value of everything counted,
                                // plus the leftover units at this call's price. Example: offer 3
                                // for 100 with two units at 40 already counted and one more added
                                // gives listQty 3, totalOffer 120, mult 1 and rest 0, so 100 − 120
                                // = −20. Below one bundle the result stays 0 and the units wait in
                                // the entry.
                                restQtyTemporary = listQty % item.OfferMinQtySamm;

                                //If offer requires more the 1 item dont calculate if enough items is in sale yet
                                //Calculate offer only when customer has required item amount in current sale
                                if ((item.OfferMinQtySamm >= item.OfferMinQtyDiff) && (listQty >= item.OfferMinQtySamm))
                                {
                                    //Total offer minus (times offer "fits") * (offer quantity)  * regular price +
                                    //rest quantity * regular price
                                    returnValue = item.OfferTotalPrice * mult - totalOffer +
                                        (listQty % item.OfferMinQtySamm) * price;

                                    //If item amount is more than offer quantity then clear current sale from items
                                    //and then add rest quantity only (quantity is higher than in offer) 
                                    if (restQtyTemporary > 0)
                                    {
                                        // Leftover units carry forward: all quantities are set to
                                        // zero and the leftover is booked on the item just added,
                                        // so the next bundle counts from there. Example: four
                                        // units of a 3-for-100 offer leave 1 on itemId. Stored
                                        // prices are kept in this case.
                                        List<int> nyordliste = new List<int>();
                                        foreach (int key in item.ItemIdAndQty.Keys)
                                        {
                                            nyordliste.Add(key);
                                        }
                                        foreach (int key in nyordliste)
                                        {
                                            item.ItemIdAndQty[key] = 0;
                                        }

                                        item.ItemIdAndQty[itemId] = restQtyTemporary;
                                    }
                                    else
                                    {
                                        // An exact fit empties both dictionaries, so the next unit
                                        // of any item is added as a new item with its current
                                        // price.
                                        item.ItemIdAndQty.Clear();
                                        item.ItemIdAndPrice.Clear();
                                    }
                                }

                                break;
                            }
                        }
                    }

                    //If offer isn't past in current sale yet then add it to offer list
                    if (changeWhileCalculating)
                    {
                        // First time this offer appears in the sale: a new entry is made holding
                        // only this item, with both minimum quantities taken from offer.Quantity
                        // and the bundle price parsed from the offer's price text.
                        Dictionary<int, decimal> idAndPrice = new Dictionary<int, decimal>();
                        Dictionary<int, int> idAndQty = new Dictionary<int, int>();
                        idAndPrice.Add(itemId, price);
                        idAndQty.Add(itemId, qty);

                        offerList.Add(new Pos_dk.Models.OfferItems
                        {
                            OfferId = offer.Id.GetValueOrDefault(),
                            OfferMinQtyDiff = offer.Quantity,
                            OfferMinQtySamm = offer.Quantity,
                            OfferTotalPrice = TryParse.Return2DecimalFromText(offer.OfferPrice),
                            ItemIdAndPrice = idAndPrice,
                            ItemIdAndQty = idAndQty

                        });

                        // Only the entry just added can match here, because an existing entry
                        // would have cleared changeWhileCalculating. If this single call already
                        // covers a bundle, the leftover replaces the stored quantity and the
                        // discount is bundle price × mult minus the bundled units at the regular
                        // price. Example: 7 units at 40 under a 3-for-100 offer give mult 2 and
                        // keep 1 unit, so 200 − 6 × 40 = −40.
                        foreach (var item in offerList.Where(x => x.OfferId == offerId))
                        {
                            if ((item.OfferMinQtySamm >= item.OfferMinQtyDiff) && (qty >= item.OfferMinQtySamm))
                            {
                                int mult = qty / item.OfferMinQtySamm;
                                item.ItemIdAndQty[itemId] = (qty % item.OfferMinQtySamm);
                                returnValue = item.OfferTotalPrice * mult - (mult * item.OfferMinQtySamm) * item.ItemIdAndPrice[itemId];


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CalculateOffer", "Error", ex.Message);
                new View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return 0;
            }

            // A bundle price above the regular value would give a positive figure; it is cut to 0,
            // so a plain offer never raises the sale total.
            if (returnValue > 0) returnValue = 0;

            return returnValue;
        }

        /// <summary>
        /// Returns the extra discount, as a negative number, that adding qty units of one item
        /// brings under a tiered offer. The running count per offer and item lives in _tierQty. The
        /// method works out the best total discount for the old and the new count and returns the
        /// negated difference.
        /// </summary>
        private decimal CalculateTierOffer(Pos_dk.Models.OfferModel offer,int itemId, int qty, decimal price)
        {
            // Dynamic programming over unit counts: best[i] is the lowest price for i units,
            // either one more unit at the regular price or any tier bundle added to the best price
            // of the units before it, so tiers may repeat and mix. Example: price 10 and a tier of
            // 3 for 25 give best[3] = 25 and best[4] = min(35, best[1] + 25) = 35, so Discount(3)
            // and Discount(4) are both 5.
            decimal Discount(int q)
            {
                var best = new decimal[q + 1];

                for (int i = 1; i <= q; i++)
                {
                    best[i] = best[i - 1] + price;
                    foreach (var tier in offer.Tiers)
                    {
                        // Tiers with a size of zero or less are skipped, which also keeps the
                        // index i − MinQuantity inside the array.
                        if (tier.MinQuantity <= 0 || tier.MinQuantity > i)
                            continue;

                        best[i] = Math.Min(best[i], best[i - tier.MinQuantity] + tier.TotalPrice);
                    }
                }

                // Discount(0) is 0, because the loop does not run and best[0] stays 0.
                return q * price - best[q];
            }

            // Keyed by offer and item, so each item under the same offer counts toward its tiers
            // separately.
            var key = (offer.Id.GetValueOrDefault(), itemId);
            _tierQty.TryGetValue(key, out int oldQty);
            int newQty = oldQty + qty;

            _tierQty[key] = newQty;

            // Example with the tier above: going from 2 to 3 units gives 5 − 0 = 5 and returns −5,
            // and going from 3 to 4 gives 0, so the fourth unit adds no discount. The current
            // price is applied to every unit in both calls.
            decimal diff = Discount(newQty) - Discount(oldQty);
            return -diff; // negative because negative = discount
        }

        /// <summary>
        /// Clears both offer trackers; without this, counts from a finished sale would carry into
        /// the next one and could complete a bundle early.
        /// </summary>
        public void ResetOfferIndo()
        {
            offerList.Clear();
            _tierQty.Clear();
        }

        /// <summary>
        /// Checks an e-mail address in two regex passes, each with a timeout that returns false
        /// when hit. The first pass converts the domain after the @ to its ASCII form through
        /// DomainMapper, which flags a failure in the invalid field; the second matches the whole
        /// address against the pattern. Null or empty input returns false.
        /// </summary>
        public bool IsValidEmail(string strIn)
        {
            // Reset before each call, because DomainMapper only ever sets the flag to true.
            invalid = false;
            if (String.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                strIn = Regex.Replace(strIn, @"(@)(.+)$", this.DomainMapper,
                    RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            if (invalid)
                return false;

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The conditional groups accept either a quoted local part or a dotted atom ending
                // in a letter or digit before the @, and after it either a bracketed numeric
                // address or dotted domain labels; IgnoreCase lets the [a-z] ranges match capitals
                // too.
                return Regex.IsMatch(strIn,
                    @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Match evaluator for the first pass of IsValidEmail: group 1 is the @ and group 2 the
        /// domain, which IdnMapping turns into its ASCII punycode form. When the conversion fails,
        /// the domain is returned unchanged and invalid is set for IsValidEmail to check after the
        /// replace.
        /// </summary>
        private string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// One-time setup guarded by a marker file; when the file exists nothing runs. Otherwise it
        /// installs LocalDB, writes the marker through an elevated shell, then deletes and
        /// recreates the named instance, with -s starting it. The marker is written before the
        /// instance steps, so a failure in them is not retried on a later run. The sleeps hold the
        /// calling thread for 3 and then 10 seconds on top of the commands' own run time.
        /// </summary>
        public void CreateDBInstansAndInstallSoftware()
        {
            if (File.Exists(@"C:\Windows\System32\dal.txt")) return;

            InstallLocalDb();

            string cmdText = "echo local > C:\\Windows\\System32\\dal.txt";

            RunCmdCommandAsAdmin(cmdText);

            Thread.Sleep(3 * 1000);

            string instanceName = "MSSQLLocalDB";

            //stop & delete existing instance if any (ignore errors):
            var stop = "SqlLocalDb delete " + instanceName;

            RunCmdCommandAsAdmin(stop);

            Thread.Sleep(10 * 1000);

            var create = "SqlLocalDb create " + instanceName + " -s";

            RunCmdCommandAsAdmin(create);
        }

        /// <summary>
        /// Runs the LocalDB installer quietly through msiexec with no restart, accepting the
        /// licence through its property. The shell-based runner lets Windows raise the elevation
        /// prompt and waits for cmd.exe to exit.
        /// </summary>
        public void InstallLocalDb()
        {
            string quietCommand = @"C:\evmebexpos\SqlLocalDB_2025_x64.msi";

            RunCmdCommandAsAdminNew("msiexec /i \"" + quietCommand + "\" /quiet /norestart IACCEPTSQLLOCALDBLICENSETERMS=YES");
        }

        public void InstallSoftware()
        {
        }

        /// <summary>
        /// Installs LocalDB from a package in the DB subfolder and picks its result message from
        /// msiexec's exit code, where 0 means success. A missing package returns before any process
        /// starts, and a failure to start is logged.
        /// </summary>
        void InstallSqlLocalDb()
        {
            new View.MessageBoxCustom("start install..", View.MessageType.Info, View.MessageButtons.Ok);

            string msiPath = @"C:\evmebexpos\DB\SqlLocalDB_2025_x64.msi";

            if (!File.Exists(msiPath))
            {
                new View.MessageBoxCustom("ERROR: MSI file not found at " + msiPath, View.MessageType.Error, View.MessageButtons.Ok);
                return;
            }
            new View.MessageBoxCustom("file exsits", View.MessageType.Info, View.MessageButtons.Ok);
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/i \"{msiPath}\" /quiet /norestart",
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };
            try
            {
                new View.MessageBoxCustom("start 1", View.MessageType.Info, View.MessageButtons.Ok);

                using (Process process = Process.Start(startInfo))
                {
                    new View.MessageBoxCustom("start 2", View.MessageType.Info, View.MessageButtons.Ok);
                    process.WaitForExit();
                    new View.MessageBoxCustom("start 3", View.MessageType.Info, View.MessageButtons.Ok);
                    if (process.ExitCode == 0)
                    {
                        new View.MessageBoxCustom("SQL LocalDB installed successfully.", View.MessageType.Success, View.MessageButtons.Ok);
                    }
                    else
                    {
                        new View.MessageBoxCustom($"Installation failed with exit code: {process.ExitCode}", View.MessageType.Error, View.MessageButtons.Ok);
                    }
                }
                new View.MessageBoxCustom("done", View.MessageType.Info, View.MessageButtons.Ok);
                return;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("InstallSqlLocalDb", "Error", ex.Message);
                new View.MessageBoxCustom("Error starting installer: " + ex.Message, View.MessageType.Info, View.MessageButtons.Ok);
                return;
            }
        }

        

        /// <summary>
        /// Runs one command line through cmd.exe /C with no window and waits for it to finish. A
        /// failure to start is logged under the command text and not passed on, so the caller gets
        /// no sign of it.
        /// </summary>
        public void RunCmdCommandAsAdmin(string command)
        {
            try
            {
                Process proc = new Process();

                ProcessStartInfo startInfo = new()
                {
                    CreateNoWindow = true,
                    FileName = "cmd.exe",
                    Verb = "runas", // This forces CMD to be elevated
                    Arguments = "/C " + command,
                };
                proc.StartInfo = startInfo;
                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("RunCmdCommandAsAdmin", command, ex.Message);
            }

        }

        /// <summary>
        /// Same as RunCmdCommandAsAdmin but with UseShellExecute on, which the runas verb needs in
        /// order to request elevation. Process.Start can return null when no new process is made,
        /// hence the null-conditional wait. A declined elevation prompt throws and is only logged.
        /// </summary>
        public void RunCmdCommandAsAdminNew(string command)
        {
            try
            {
                // Use UseShellExecute and Verb so Windows prompts for elevation
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/C " + command,
                    UseShellExecute = true,
                    Verb = "runas",      // triggers UAC prompt
                    CreateNoWindow = true
                };

                using (var proc = Process.Start(psi))
                {
                    proc?.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("RunCmdCommandAsAdmin", command, ex.Message);
            }
        }

        /// <summary>
        /// Runs a command through cmd.exe /C without elevation and waits for it; unlike the two
        /// runners above, exceptions reach the caller.
        /// </summary>
        public void RunCmdCommand(string command)
        {
            Process proc = new Process();

            ProcessStartInfo startInfo = new()
            {
                CreateNoWindow = true,
                FileName = "cmd.exe",
                Arguments = "/C " + command,
            };
            proc.StartInfo = startInfo;
            proc.Start();
            proc.WaitForExit();

        }

        /// <summary>
        /// Runs a PowerShell command with the execution policy bypassed and no profile, waits for
        /// it to exit, then reads both redirected streams to the end and writes them to the
        /// console.
        /// </summary>
        static void RunScriptAsAdmin(string script)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"-ExecutionPolicy Bypass -NoProfile -NoExit -Command \"{script}\"",
                Verb = "runas", // This is the key to run as Admin
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process process = new()
            {
                StartInfo = psi
            };

            process.Start();

            process.WaitForExit();

            // Optionally, you can handle output and error streams
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();

            Console.WriteLine("Output: " + output);
            Console.WriteLine("Error: " + error);
        }

        /// <summary>
        /// Returns the time from GetBiosDate, or DateTime.Now if that gives null. Nothing is
        /// awaited, so the task completes synchronously.
        /// </summary>
        public async Task<DateTime> GetPcDate()
        {
            var biosDate = GetBiosDate();

            if (biosDate != null)
            {
                return biosDate.GetValueOrDefault();
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Reads the clock through GetSystemTime, which reports UTC, and builds a DateTime of
        /// unspecified kind from its fields; any exception is logged and gives null.
        /// </summary>
        public DateTime? GetBiosDate()
        {
            try
            {
                GetSystemTime(out SYSTEMTIME biosTime);

                return new DateTime(
                    biosTime.Year, biosTime.Month, biosTime.Day,
                    biosTime.Hour, biosTime.Minute, biosTime.Second, biosTime.Milliseconds);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBiosDate", "Error", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Asks a public time service for the current time and parses the datetime field of its
        /// JSON reply; any network, JSON or parse error is logged and gives null.
        /// </summary>
        public async Task<DateTime?> GetDateTimeFromInternet()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(await client.GetStringAsync("http://worldtimeapi.org/api/ip"));
                    DateTime return_ = DateTime.Parse(json.datetime.ToString()); 
                    return return_;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetDateTimeFromInternet", "Error", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF image by saving it as BMP into memory. The stream is
        /// rewound before it is handed to the image and is left open for the image to read.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ConvertBitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            MemoryStream ms = new();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            System.Windows.Media.Imaging.BitmapImage image = new ();
            image.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// Loads a file and scales it to fit a 200 × 200 box with the aspect ratio kept, using the
        /// smaller of the two scale factors; small images are enlarged as well. Example: 800 × 400
        /// gives factors 0.25 and 0.5, so 200 × 100, and 100 × 50 gives 2 and 4, also 200 × 100.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetSmallImage(string path)
        {
            System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(path);

            //Keep aspect ratio
            System.Drawing.Size _minSize = new System.Drawing.Size(200, 200);
            int sourceWidth = sourceImage.Width;
            int sourceHeight = sourceImage.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)_minSize.Width / (float)sourceWidth);
            nPercentH = ((float)_minSize.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            int newWidth = (int)(sourceWidth * nPercent);
            int newHeight = (int)(sourceHeight * nPercent);


            System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(newWidth, newHeight);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(destImage);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            graphics.DrawImage(sourceImage, 0, 0, newWidth, newHeight);
            graphics.Dispose();

            // The scaled bitmap reaches WPF as BMP through a memory stream that stays open for the
            // image.
            MemoryStream ms = new();
            destImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            System.Windows.Media.Imaging.BitmapImage image = new();
            image.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// Same 200 × 200 fit as GetSmallImage, then encoded again as PNG bytes for storing in the
        /// database.
        /// </summary>
        public byte[] GetSmallDBImage(string path)
        {
            System.Drawing.Image sourceImage = System.Drawing.Image.FromFile(path);

            //Keep aspect ratio
            System.Drawing.Size _minSize = new System.Drawing.Size(200, 200);
            int sourceWidth = sourceImage.Width;
            int sourceHeight = sourceImage.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            nPercentW = ((float)_minSize.Width / (float)sourceWidth);
            nPercentH = ((float)_minSize.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            int newWidth = (int)(sourceWidth * nPercent);
            int newHeight = (int)(sourceHeight * nPercent);


            System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(newWidth, newHeight);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(destImage);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            graphics.DrawImage(sourceImage, 0, 0, newWidth, newHeight);
            graphics.Dispose();

            MemoryStream ms = new();
            destImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            System.Windows.Media.Imaging.BitmapImage image = new();
            image.BeginInit();
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();

            //Simple PNG encoder
            ms = new();
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
            encoder.Save(ms);

            return ms.GetBuffer();
        }

        /// <summary>
        /// Makes a 70 × 70 PNG thumbnail stretched to that exact size, without keeping the aspect
        /// ratio. An empty path or any failure leaves the returned stream empty. After a successful
        /// save the position is at the end, so readers must rewind the stream first.
        /// </summary>
        public MemoryStream ResizeImageLowPng(string imagePath)
        {
            MemoryStream result = new MemoryStream();
            try
            {
                if (!string.IsNullOrEmpty(imagePath))
                {
                    var imageStreamSource = new MemoryStream(File.ReadAllBytes(imagePath));
                    int newWidthDouble = 70;
                    int newHeightDouble = 70;
                    var frame = GetBitmapFrame(imageStreamSource, newWidthDouble, newHeightDouble, System.Windows.Media.BitmapScalingMode.LowQuality);
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(frame);
                    encoder.Save(result);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ResizeImageLowPng", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }
            return result;
        }

        /// <summary>
        /// Encodes a WPF image as PNG and returns a copy of exactly the bytes written.
        /// </summary>
        public byte[] GetByteFromBitmapImage(System.Windows.Media.Imaging.BitmapImage imageSource)
        {
            byte[] imageData;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(imageSource));
                encoder.Save(memoryStream);

                imageData = memoryStream.ToArray();
            }

            return imageData;
        }

        /// <summary>
        /// Builds an image over a stream that is not disposed, so the image can still read from it
        /// after EndInit.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            var stream = new MemoryStream(bytes);
            System.Windows.Media.Imaging.BitmapImage image = new();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Scales the first frame to width × height pixels. Each factor divides by the frame size
        /// in device-independent units and then multiplies by 96/DPI, which works out to the target
        /// size over the pixel size. Example: a 300-pixel-wide source at 144 DPI is 200 units wide,
        /// so 70/200 × 96/144 = 0.233 = 70/300. Resize then redraws the result onto a canvas of
        /// exactly that size. Errors are logged and shown and give null.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapFrame GetBitmapFrame(MemoryStream original, int width, int height, System.Windows.Media.BitmapScalingMode mode)
        {
            try
            {
                //create frame from the original, with no cache...
                var frame0 = System.Windows.Media.Imaging.BitmapDecoder.Create(original, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.None).Frames[0];
                var scaled = new System.Windows.Media.Imaging.TransformedBitmap(frame0, new System.Windows.Media.ScaleTransform((width / frame0.Width) * 96 / frame0.DpiX, (height / frame0.Height) * 96 / frame0.DpiY, 0, 0));

                //create a new frame, this time with a cache, so we can dispose of the old frame
                var frame1 = System.Windows.Media.Imaging.BitmapFrame.Create(scaled);

                //encode and return
                return Resize(frame1, width, height, mode);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBitmapFrame", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return null;
            }
        }
        /// <summary>
        /// Draws the frame stretched into a width × height rectangle with the given scaling mode,
        /// then renders it at 96 DPI, so the pixel size of the output equals the requested size
        /// whatever the screen DPI is.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapFrame Resize(System.Windows.Media.Imaging.BitmapFrame photo, int width, int height, System.Windows.Media.BitmapScalingMode scalingMode)
        {
            try
            {
                System.Windows.Media.DrawingGroup drawingGroup = new System.Windows.Media.DrawingGroup();

                System.Windows.Media.RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
                drawingGroup.Children.Add(new System.Windows.Media.ImageDrawing(photo, new System.Windows.Rect(0, 0, width, height)));

                var visual = new System.Windows.Media.DrawingVisual();
                var context = visual.RenderOpen();
                context.DrawDrawing(drawingGroup);

                context.Close();

                //Dont scale to DPI of the screen, because we now scale to the size we want!
                System.Windows.Media.Imaging.RenderTargetBitmap resizedImage = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    width, // Width of the new image
                    height, // Height of the new image
                    96, // Horizontal DPI of the new image
                    96, // Vertical DPI of the new image
                    System.Windows.Media.PixelFormats.Default // Default pixel format
                    );

                resizedImage.Render(visual);

                return System.Windows.Media.Imaging.BitmapFrame.Create(resizedImage);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Resize", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return null;
            }
        }

        /// <summary>
        /// Turns stored image bytes into a frozen WPF image decoded to 200 pixels wide, with the
        /// height kept in proportion. Null data, or data of 5 bytes or fewer, gives the add-image
        /// placeholder instead. Errors are logged and shown and give null.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetImageFromDBImage(System.Data.Linq.Binary binaryImage)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage result;

                if (binaryImage != null && binaryImage.Length > 5)
                {
                    var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();

                    using (var stream = new MemoryStream(binaryImage.ToArray()))
                    {
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        // OnLoad decodes everything during EndInit, which is what allows the
                        // stream to be disposed when the using block ends; Freeze then makes the
                        // image usable from other threads.
                        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapImage.DecodePixelWidth = 200;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }

                    result = bitmapImage;
                }
                else
                {
                    result = GetBitmapImageFromPath("pack://application:,,,/Pos_dk;component/Images/add_image.png");
                }

                return result;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetImageFromDBImage", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return null;
            }
        }

        /// <summary>
        /// Same as GetImageFromDBImage, but the fallback for missing data is the no-image picture
        /// instead of the add-image one.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetImageFromDBImageEleseEmpty(System.Data.Linq.Binary binaryImage)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage result;

                if (binaryImage != null && binaryImage.Length > 5)
                {
                    var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();

                    using (var stream = new MemoryStream(binaryImage.ToArray()))
                    {
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = stream;
                        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapImage.DecodePixelWidth = 200;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }

                    result = bitmapImage;
                }
                else
                {
                    result = GetBitmapImageFromPath("pack://application:,,,/Pos_dk;component/Images/no_image.png");
                }

                return result;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetImageFromDBImageEleseEmpty", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return null;
            }
        }

        public System.Windows.Media.Imaging.BitmapImage GetEmptyImage()
        {
            return GetBitmapImageFromPath("pack://application:,,,/Pos_dk;component/Images/add_image.png");
        }

        /// <summary>
        /// Picks a background: an image brush stretched to fill when there are more than 10 image
        /// bytes, else a solid brush from the colour text, else transparent. ColorConverter throws
        /// on text it cannot read, and that is not caught here.
        /// </summary>
        public System.Windows.Media.Brush GetBackgroundBrushOld(byte[] imageBytes, string backgroundColor)
        {
            System.Windows.Media.Brush background;

            if (imageBytes != null && imageBytes.Length > 10)
            {
                using (var ms = new MemoryStream(imageBytes))
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                    bitmap.Freeze();

                    background = new System.Windows.Media.ImageBrush(bitmap)
                    {
                        Stretch = System.Windows.Media.Stretch.Fill
                    };
                }
            }
            else if (!string.IsNullOrWhiteSpace(backgroundColor))
            {
                background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backgroundColor)
                );
            }
            else
            {
                background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Transparent")
                );
            }

            return background;
        }

        public string GetIEmptyImagePath()
        {
            return $"pack://application:,,,/Pos_dk;component/Images/add_image.png";
        }

        /// <summary>
        /// Loads an image from a file path or a pack URI; RelativeOrAbsolute lets either form
        /// through. Any failure is logged and shown, and the destination object is still returned.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetBitmapImageFromPath(string imagePath, int newWidth = 96, int newHeight = 96)
        {
            var _sourceBitmap = new System.Windows.Media.Imaging.BitmapImage();
            var _destinationBitmap = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                //Using the initial BitmapImage constructor will keep the bitmap locked
                //so it cannot be moved or deleted. Use BeginInit() and EndInit() methods
                //to load the bitmap source without locking the file:
                _sourceBitmap.BeginInit();
                _sourceBitmap.UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                _sourceBitmap.DecodePixelWidth = 200;
                _sourceBitmap.EndInit();

                _destinationBitmap.BeginInit();
                _destinationBitmap.DecodePixelWidth = newWidth;
                _destinationBitmap.DecodePixelHeight = newHeight;
                _destinationBitmap.UriSource = _sourceBitmap.UriSource;
                _destinationBitmap.EndInit();


                _destinationBitmap = new System.Windows.Media.Imaging.BitmapImage(_sourceBitmap.UriSource);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBitmapImageFromPath", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }

            return _destinationBitmap;
        }

        /// <summary>
        /// Scales a file to a fixed width of maxWidth with the height kept in proportion and
        /// returns it as a frozen WPF image, encoded as PNG in memory. The width is always
        /// maxWidth, so smaller sources are enlarged: 1000 × 600 and 250 × 150 both become 500 ×
        /// 300.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetBitmapImageResizeAndCompressImage(
    string filePath,
    int maxWidth = 500,
    long quality = 100L)
        {
            using (var originalImage = System.Drawing.Image.FromFile(filePath))
            {
                int width = maxWidth;
                int height = (int)(originalImage.Height * ((float)width / (float)originalImage.Width));

                // Graphics resizing - high quality, no upscaling
                using (var resizedBitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(resizedBitmap))
                    {
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(originalImage, 0, 0, width, height);
                    }

                    var encoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Png);
                    var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                        System.Drawing.Imaging.Encoder.Quality, quality);

                    using (var memoryStream = new MemoryStream())
                    {
                        // Save as compressed PNG
                        resizedBitmap.Save(memoryStream, encoder, encoderParams);
                        memoryStream.Seek(0, SeekOrigin.Begin);

                        var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memoryStream;
                        // OnLoad decodes during EndInit, so the image stays valid after the using
                        // block disposes the memory stream.
                        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();

                        return bitmapImage;
                    }
                }
            }
        }
        /// <summary>
        /// Same resizing as GetBitmapImageResizeAndCompressImage, but it returns the PNG bytes
        /// instead of a displayable image.
        /// </summary>
        public byte[] GetByteImageResizeAndCompressImage(
    string filePath,
    int maxWidth = 500,
    long quality = 100L)
        {
            using (var originalImage = System.Drawing.Image.FromFile(filePath))
            {
                int width = maxWidth;
                int height = (int)(originalImage.Height * ((float)width / (float)originalImage.Width));

                // Graphics resizing - high quality, no upscaling
                using (var resizedBitmap = new System.Drawing.Bitmap(width, height))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(resizedBitmap))
                    {
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(originalImage, 0, 0, width, height);
                    }

                    var encoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Png);
                    var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                    encoderParams.Param[0] = new System.Drawing.Imaging.EncoderParameter(
                        System.Drawing.Imaging.Encoder.Quality, quality);

                    using (var memoryStream = new MemoryStream())
                    {
                        // Save as compressed PNG
                        resizedBitmap.Save(memoryStream, encoder, encoderParams);

                        return memoryStream.ToArray();
                    }
                }
            }
        }

        // Helper method to get the encoder for a specific image format
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            // Returns the first codec whose format id matches the requested format, or null when
            // none matches.
            var codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads an image from a URI and scales it to newWidth pixels wide. The newHeight argument
        /// is replaced by a height worked out from the aspect ratio and cut to a whole number; for
        /// example a 400 × 300 source with newWidth 96 gives 72. Returns the PNG bytes, or null
        /// after the error is logged and shown.
        /// </summary>
        public byte[] GetByteFromPathAndResize(string imagePath, double newWidth = 96, double newHeight = 96)
        {
            try
            {
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
                newHeight = (int)(bitmapImage.Height / bitmapImage.Width * newWidth);

                var transformedBitmap = new System.Windows.Media.Imaging.TransformedBitmap(bitmapImage, new System.Windows.Media.TransformGroup
                {
                    Children = new System.Windows.Media.TransformCollection
                    {
                        new System.Windows.Media.ScaleTransform(
                            newWidth / bitmapImage.PixelWidth,
                            newHeight / bitmapImage.PixelHeight
                        )
                    }
                });

                using (var stream = new MemoryStream())
                {
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(transformedBitmap));
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetByteFromPathAndResize", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }

            return null;
        }

        /// <summary>
        /// Decodes bytes into a frozen image. On failure the error is only logged, and an image
        /// object that never finished initializing is returned.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetBitmapImageFromByte(byte[] image)
        {
            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                using (var stream = new MemoryStream(image))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBitmapImageFromByte", "Error", ex.Message);
            }

            return bitmapImage;
        }

        /// <summary>
        /// Downloads the body of a URL as text. The TLS 1.2 and Expect100Continue settings on
        /// ServicePointManager apply to the whole process, so later requests elsewhere get them
        /// too. Any failure is logged and returns an empty string.
        /// </summary>
        public string RunWebService(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            string result = "";

            try
            {
                result = "";

                using (WebClient webClient = new WebClient())
                {
                    result = webClient.DownloadString(string.Format(url));
                    return result;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("RunWebService", "Error", ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Builds a machine fingerprint from three parts joined by |: the BIOS serial numbers, the
        /// volume serial number of drive C and the creation time of the Windows folder reduced to
        /// digits. If a step throws, the fields filled so far are kept and CombinationId may stay
        /// unset.
        /// </summary>
        public Pos_dk.Models.HardwareModel GetHardwareData()
        {
            var hardwareModel = new Pos_dk.Models.HardwareModel();

            try
            {
                string motherboard = string.Empty;
                ManagementObjectSearcher manBIOSSearch = new ManagementObjectSearcher("Select * From Win32_BIOS");
                foreach (ManagementObject mo in manBIOSSearch.Get())
                {
                    // Appended rather than assigned, so several BIOS entries join their serials in
                    // enumeration order.
                    hardwareModel.PcMotherboardId += mo["SerialNumber"].ToString();
                }

                string diskSerialNumber;

                // Reads the logical-disk record for drive C by its key before taking its volume
                // serial number.
                ManagementObject device = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
                device.Get();

                diskSerialNumber = device["VolumeSerialNumber"].ToString();

                hardwareModel.PcSerialNumber = diskSerialNumber;

                var folderDate = Directory.GetCreationTime(@"C:\Windows")

                    .ToString("dd-MM-yyyy HH:mm:ss");

                // Removing every non-digit leaves 14 digits in day, month, year, hour, minute,
                // second order.
                hardwareModel.PcFolderDate = Regex.Replace(folderDate.ToString(), @"\D", "");

                hardwareModel.CombinationId = hardwareModel.PcMotherboardId + @"|" + hardwareModel.PcSerialNumber + @"|" + hardwareModel.PcFolderDate;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetHardwareData", "Error", ex.Message);
            }

            return hardwareModel;
        }

        /// <summary>
        /// Maps the language the operating system was installed with, not the current user's UI
        /// setting, to one of eight names by its two-letter culture prefix; anything else becomes
        /// English.
        /// </summary>
        public string GetWindowsLanguage()
        {
            CultureInfo ci = CultureInfo.InstalledUICulture;

            if (ci.Name.StartsWith("en"))
            {
                return "English";
            }
            else if (ci.Name.StartsWith("da"))
            {
                return "Danish";
            }
            else if (ci.Name.StartsWith("de"))
            {
                return "German";
            }
            else if (ci.Name.StartsWith("fi"))
            {
                return "Finnish";
            }
            else if (ci.Name.StartsWith("sv"))
            {
                return "Swedish";
            }
            else if (ci.Name.StartsWith("ar"))
            {
                return "Arabic";
            }
            else if (ci.Name.StartsWith("tr"))
            {
                return "Turkish";
            }
            else if (ci.Name.StartsWith("ur"))
            {
                return "Urdu";
            }

            return "English";
        }

        /// <summary>
        /// Builds one rights row per menu for ids 1 through 15 of SupportedMenus, skipping 7 and
        /// 13, which gives 13 rows. Every row has its first tab enabled, and some menus get more
        /// tabs enabled below. Then Tab1 to Tab5 are copied from the stored rights with the same
        /// MenuName; a menu with no stored row keeps the default Tab values.
        /// </summary>
        public List<Pos_dk.Models.UserRightModel> CreateUserRights(int userId, List<Pos_dk.Models.UserRightModel> dbUserRights)
        {
            var userRightsList = new List<Pos_dk.Models.UserRightModel>();

            for (int i = 1; i < 16; i++)
            {
                if (i != 13 && i != 7) // 13 is just a dummy object
                {
                    userRightsList.Add(new Pos_dk.Models.UserRightModel()
                    {
                        UserId = userId,
                        MenuName = Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), i),
                        DisplayName = Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), i),
                        Icon = ((Pos_dk.Enums.SupportedMenus)i).GetDisplayName(),
                        IsEnableTab1 = true,
                    });
                }
            }

            // Sale Menu
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Sale)).Update(x => x.IsEnableTab2 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Sale)).Update(x => x.IsEnableTab3 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Sale)).Update(x => x.IsEnableTab4 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Sale)).Update(x => x.IsEnableTab5 = true);

            // DailyReport
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.DailyReport)).Update(x => x.IsEnableTab2 = true);

            // Group
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Group)).Update(x => x.IsEnableTab2 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Group)).Update(x => x.IsEnableTab3 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Group)).Update(x => x.IsEnableTab4 = true);

            // Item
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Item)).Update(x => x.IsEnableTab2 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Item)).Update(x => x.IsEnableTab3 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Item)).Update(x => x.IsEnableTab4 = true);

            // Reporting
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Reporting)).Update(x => x.IsEnableTab2 = true);
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Reporting)).Update(x => x.IsEnableTab3 = true);

            // Customer
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Customer)).Update(x => x.IsEnableTab2 = true);

            // Employee
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Employee)).Update(x => x.IsEnableTab2 = true);

            // PaymentRegistration
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.PaymentRegistration)).Update(x => x.IsEnableTab2 = true);

            // Common
            userRightsList.Where(x => x.MenuName == Enum.GetName(typeof(Pos_dk.Enums.SupportedMenus), Pos_dk.Enums.SupportedMenus.Item)).Update(x => x.IsEnableTab5 = true);

            // Stored rows are matched by the names Enum.GetName produced above. A stored row whose
            // name is not among the generated menus changes nothing, and duplicates are applied in
            // order, so the last one wins.
            foreach (var item in dbUserRights)
            {
                userRightsList.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab1 = item.Tab1);
                userRightsList.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab2 = item.Tab2);
                userRightsList.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab3 = item.Tab3);
                userRightsList.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab4 = item.Tab4);
                userRightsList.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab5 = item.Tab5);
            }

            return userRightsList;
        }

        /// <summary>
        /// Fills GlobalInfo.FiskalySetting from the database for this computer. If the computer id
        /// is not yet known, it is looked up first and saved globally; when no computer record is
        /// found the method returns and the setting is left as it was. Each successful call
        /// replaces the whole settings object.
        /// </summary>
        public async Task GetFiskalySetting()
        {
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

            if (GlobalInfo.ComputerId < 1)
            {
                var computer = await _getData.ComputerByNameAsync();

                if (computer != null)
                {
                    GlobalInfo.ComputerId = computer.Id;
                }
                else
                {
                    return;
                }
            }

                var model = await _getData.FiskalySettingAsync(GlobalInfo.ComputerId);
            GlobalInfo.FiskalySetting = new Pos_dk.Models.Fiskaly.FiskalySettingModel();
            GlobalInfo.FiskalySetting.Token = model.Token;
            GlobalInfo.FiskalySetting.Id = model.Id;
            GlobalInfo.FiskalySetting.AdminPuk = model.AdminPuk;
            GlobalInfo.FiskalySetting.AdminPin = model.AdminPin;
            GlobalInfo.FiskalySetting.API_KEY = model.API_KEY;
            GlobalInfo.FiskalySetting.API_SECRET = model.API_SECRET;
            GlobalInfo.FiskalySetting.BaseUrl = model.BaseUrl;
            GlobalInfo.FiskalySetting.ClientId = model?.ClientId;
            GlobalInfo.FiskalySetting.Tss_Id = model.Tss_Id;
        }

        /// <summary>
        /// Reads the version attribute from the .manifest file named after the executing assembly,
        /// taking the first child of the document's second top-level node. A missing file or node
        /// is logged and gives an empty string.
        /// </summary>
        public string GetCurrentVersion()
        {
            var result = string.Empty;

            try
            {
                XmlDocument doc = new XmlDocument();

                string executingFileName = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;

                doc.Load(executingFileName + ".manifest");

                if (doc.HasChildNodes)
                {
                    result = doc.ChildNodes[1].ChildNodes[0].Attributes.GetNamedItem("version").Value.ToString();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCurrentVersion", "Error", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Formats an amount with group separators and exactly DecimalPlace decimals, cash-rounded
        /// first when asked and rounding is on. Example: DecimalPlace 2 builds #,0.00, so 1234.5
        /// shows as 1,234.50 in a culture with comma grouping and point decimals; DecimalPlace 0
        /// builds #,0. and shows no decimals. Separators follow the current culture.
        /// </summary>
        public string ShowAmount(decimal number, bool roundNumber = false)
        {
            string format = "#,0.";

            for (int i = 0; i < GlobalInfo.CompanyInfo.DecimalPlace; i++)
            {
                format += "0";
            }

            if (roundNumber && GlobalInfo.CompanyInfo.IsRounding)
            {
                number = Afrunding(number);
            }

            string.Format("{0:" + format + "}", number);

            return string.Format("{0:" + format + "}", number);
        }

        /// <summary>
        /// Turns the accounting rows for a period into one BugforingModel per sale. Rows must
        /// arrive grouped by Id: a change of Id closes the model being filled, and the last row
        /// closes the final one. Tax rows add negated amounts and tax pairs, a DIF row sets the
        /// difference, and every other row is summed per account into the payment list. Errors are
        /// logged and shown and give an empty list.
        /// </summary>
        public async Task<List<Pos_dk.Models.BugforingModel>> GetSalesForAccounting(DateTime start, DateTime end, bool withSalesReconciliation)
        {
            try
            {
                if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

                List<Pos_dk.Models.BugforingModel> AccountingList = new List<Pos_dk.Models.BugforingModel>();
                Pos_dk.Models.BugforingModel bugforingClass = new Pos_dk.Models.BugforingModel();

                List<Pos_dk.Models.AccountCSVModel> resultList = new List<Pos_dk.Models.AccountCSVModel>();

                if (withSalesReconciliation)
                {
                    resultList = await _getData.AccountSalesWithReconciliationForCSVAsync(start, end);
                }
                else
                {
                    resultList = await _getData.AccountSalesAsIsForCSVAsync(start, end);
                }

                int salesId = 1;
                var n = resultList.Count;

                foreach (var line in resultList)
                {
                    n--;

                    // A new Id closes the model being filled; it is added before being replaced,
                    // so the list keeps the sales in row order.
                    if (salesId != line.Id)
                    {
                        salesId = line.Id;
                        AccountingList.Add(bugforingClass);
                        bugforingClass = new Pos_dk.Models.BugforingModel();
                    }

                    // Only the first ten characters of the date text are parsed, which drops any
                    // time part.
                    bugforingClass.Date = TryParse.ReturnDateTimeFromText(line.Date.Substring(0, 10));
                    bugforingClass.Description = line.Description;
                    if (line.TaxId > 0)
                    {
                        // Amounts on tax rows are negated before they are stored. Example: a row
                        // with Amount -80 and TaxValue 20 adds the pairs (title, 80) and (tax
                        // name, 20) and raises the model's Amount by 80 and TaxValue by 20.
                        var am = line.Amount * decimal.MinusOne;
                        bugforingClass.TaxKeyValueList.Add(new KeyValuePair<string, string>(line.TaxValueTitle, am.ToString()));
                        bugforingClass.TaxKeyValueList.Add(new KeyValuePair<string, string>(line.TaxName, line.TaxValue.ToString()));

                        bugforingClass.TaxValue += line.TaxValue;
                        bugforingClass.Amount += am;
                    }
                    else if (bugforingClass.Description == "DIF")
                    {
                        bugforingClass.Dif = decimal.MinusOne * line.Amount;
                    }
                    else
                    {
                        // Payment values are kept as text, so a repeated account is summed by
                        // parsing the stored text, removing the old pair and appending the new
                        // total at the end of the list. Example: 100 and then 50 for one account
                        // leave a single pair holding 150.
                        if (bugforingClass.PaymentKeyValueList.Any(kv => kv.Key == line.Account))
                        {
                            decimal count = TryParse.Return2DecimalFromText(bugforingClass.PaymentKeyValueList.FirstOrDefault(kv => kv.Key == line.Account).Value);
                            bugforingClass.PaymentKeyValueList.RemoveAll(kv => kv.Key == line.Account);
                            bugforingClass.PaymentKeyValueList.Add(new KeyValuePair<string, string>(line.Account, (line.Amount + count).ToString()));
                        }
                        else
                        {
                            bugforingClass.PaymentKeyValueList.Add(new KeyValuePair<string, string>(line.Account, line.Amount.ToString()));
                        }

                    }

                    // n counts the rows left; at zero the last sale is added, because no later
                    // change of Id would close it. An empty result never enters the loop and
                    // returns an empty list.
                    if (n == 0)
                    {
                        salesId = line.Id;
                        AccountingList.Add(bugforingClass);
                        bugforingClass = new Pos_dk.Models.BugforingModel();
                    }
                }

                return AccountingList;
            }

            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSalesForAccounting", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return new List<Pos_dk.Models.BugforingModel>();
            }
        }

        /// <summary>
        /// Writes the accounting list to a PDF with PdfSharp. Each page carries the company line
        /// and period, a VAT summary, the total per payment method, column headings and up to 45
        /// entries, plus a page number when there is more than one page. Payment totals are
        /// collected over the whole list first. Errors, an empty list among them, are logged and
        /// shown, and no file is written.
        /// </summary>
        public void CreateAccountingPDF(string fileName, List<Pos_dk.Models.BugforingModel> AccountingList, DateTime start, DateTime end)
        {
            try
            {
                List<Pos_dk.Models.PaymentModel> paymentList = new List<Pos_dk.Models.PaymentModel>();

                foreach (var accounting in AccountingList)
                {
                    foreach (var pay in accounting.PaymentKeyValueList)
                    {
                        if (!paymentList.Any(x => x.Name == pay.Key))
                        {
                            paymentList.Add(new Pos_dk.Models.PaymentModel()
                            {
                                Name = pay.Key,
                            });
                        }

                        // Adds the parsed value of each pair to its method's running total, so one
                        // method used across many sales sums into a single figure.
                        paymentList.Where(x => x.Name == pay.Key).Update(x => x.Amount += TryParse.Return2DecimalFromText(pay.Value));
                    }
                }

                // temp caps the entries per page, and rows is the per-page line budget that src50
                // counts, header lines included. pageMax is the number of pages; for example 100
                // entries give ceiling(100 / 45) = 3 pages.
                int canRead = 7;  //def value
                int temp = 45;       //def value

                int rows = canRead + temp;
                int src = 0;

                int page = 0;

                int src50 = 0;

                int pageMax;
                int pageMaxAll;

                pageMax = (int)Math.Ceiling((decimal)AccountingList.Count() / (decimal)temp);
                pageMaxAll = pageMax;
                string font_ = "Times New Roman";

                int n = AccountingList.FirstOrDefault().TaxKeyValueList.Count;
                float fontsize = 10;

                if (n == 2)
                {
                    fontsize = 10;
                }


                // k is the line height. top1 to top3 are the x positions of the left-aligned Id,
                // date and description columns, top4 is where the right-aligned tax and payment
                // columns start, top5 + 40 is the Amount column, and top6 with top7 place the page
                // number.
                int k = 15;
                int top1 = 20;
                int top2 = 60;
                int top3 = 120;
                int top4 = 230;
                int top5 = 530;
                int top6 = 530;
                int top7 = 820;

                XStringFormat format = new XStringFormat();
                format.Alignment = XStringAlignment.Far;
                XFont font = new XFont(font_, fontsize);
                XPen pen = new XPen(XColor.FromArgb(0, 0, 0), 1);

                // Create new PDF document
                using (PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument())
                {
                    // Each pass draws one page; the loop ends when the entries run out or pageMax
                    // pages have been drawn.
                    while (AccountingList.Skip(src).Count() > 0 && pageMax > 0)
                    {
                        int top = 30;

                        // Create an empty page
                        PdfSharp.Pdf.PdfPage pdfPage = document.AddPage();

                        // Get an XGraphics object for drawing
                        XGraphics gfx = XGraphics.FromPdfPage(pdfPage);

                        top += k;
                        gfx.DrawString(GlobalInfo.CountryLanguage["RegistrationNo"] + " " + GlobalInfo.CompanyInfo.CVR + @", " + GlobalInfo.CompanyInfo.Navn, font, XBrushes.Black, top1, top);
                        string hh = start.ToShortDateString() + @"   " + end.ToShortDateString();
                        gfx.DrawString(GlobalInfo.CountryLanguage["DateFrom"] + " " + hh, font, XBrushes.Black, 380, top);


                        // Entries with Id 0 give the turnover and sales-tax figures, entries with
                        // Id above 0 the purchase figures, and total VAT is sales tax minus
                        // purchase VAT. The string names do not follow the sums: cont31_ and
                        // cont32_ hold the Id 0 sums under the first two headings, and cont21_ and
                        // cont22_ the Id above 0 sums. The same figures are drawn on every page.
                        decimal cont11 = AccountingList.Where(x => x.Id > 0).Sum(x => x.Amount);
                        decimal cont12 = AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue);
                        decimal cont21 = AccountingList.Where(x => x.Id == 0).Sum(x => x.Amount);
                        decimal cont22 = AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue);
                        decimal cont31 = AccountingList.Where(x => x.Id == 0).Sum(x => x.TaxValue) - AccountingList.Where(x => x.Id > 0).Sum(x => x.TaxValue);

                        string cont21_ = String.Format("{0:0.00}", cont11);
                        string cont22_ = String.Format("{0:0.00}", cont12);
                        string cont31_ = String.Format("{0:0.00}", cont21);
                        string cont32_ = String.Format("{0:0.00}", cont22);
                        string cont33_ = String.Format("{0:0.00}", cont31);

                        src50++;

                        // Draw header
                        top += k;
                        gfx.DrawString(GlobalInfo.CountryLanguage["Turnover"].ToString(), font, XBrushes.Black, 20, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["SalesTax"].ToString(), font, XBrushes.Black, 140, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Purchase"].ToString(), font, XBrushes.Black, 260, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["PurchaseVat"].ToString(), font, XBrushes.Black, 380, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["TotalVat"].ToString(), font, XBrushes.Black, 500, top);

                        // Draw tax
                        src50++;
                        top += k;
                        gfx.DrawString(cont31_, font, XBrushes.Black, 20, top);
                        gfx.DrawString(cont32_, font, XBrushes.Black, 140, top);
                        gfx.DrawString(cont21_, font, XBrushes.Black, 260, top);
                        gfx.DrawString(cont22_, font, XBrushes.Black, 380, top);
                        gfx.DrawString(cont33_, font, XBrushes.Black, 500, top);



                        int rrt = 0;
                        // Payment totals are set out five to a line at x = 20, 140, 260, 380 and
                        // 500, each name with its amount one line below; the sixth moves down two
                        // lines and starts again at 20. Every step of src50 counts one line
                        // against the page budget.
                        foreach (var p in paymentList)
                        {
                            if (rrt == 0)
                            {
                                rrt = 20;
                                src50++;
                                top += k;
                            }
                            else if (rrt > 500)
                            {
                                rrt = 20;
                                src50++;
                                src50++;
                                top += k;
                                top += k;
                            }
                            gfx.DrawString(p.Name, font, XBrushes.Black, rrt, top);
                            gfx.DrawString(p.Amount.ToString(), font, XBrushes.Black, rrt, top + k);

                            rrt += 120;
                        }

                        src50++;
                        src50++;
                        top += k;
                        top += k;
                        gfx.DrawString(GlobalInfo.CountryLanguage["Id"], font, XBrushes.Black, top1, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Date"], font, XBrushes.Black, top2, top);
                        gfx.DrawString(GlobalInfo.CountryLanguage["Description"], font, XBrushes.Black, top3, top);

                        int top8 = 0;
                        // Tax headings come from the entry with the most tax pairs and payment
                        // headings from the entry with the most payment pairs, each column 60
                        // points right of the one before and right-aligned at its x. Payment
                        // positions are kept in lst by name.
                        foreach (var pair in AccountingList.OrderByDescending(m => m.TaxKeyValueList.Count).FirstOrDefault().TaxKeyValueList)
                        {
                            gfx.DrawString(pair.Key, font, XBrushes.Black, new XPoint(top4 + top8, (top - 9)), format);

                            top8 += 60;
                        }

                        List<NameAndPosition> lst = new List<NameAndPosition>();

                        foreach (var pair in AccountingList.OrderByDescending(m => m.PaymentKeyValueList.Count).FirstOrDefault().PaymentKeyValueList)
                        {
                            gfx.DrawString(pair.Key, font, XBrushes.Black, new XPoint(top4 + top8, (top - 9)), format);
                            lst.Add(new NameAndPosition() { Name = pair.Key, Position = top8 });
                            top8 += 60;
                        }

                        gfx.DrawString(GlobalInfo.CountryLanguage["Amount"], font, XBrushes.Black, new XPoint(top5 + 40, (top - 9)), format);

                        src50++;

                        top += 3;
                        gfx.DrawLine(pen, 20, top, 600, top);

                        top += k;


                        foreach (var x in AccountingList.Skip(src).Take(temp))
                        {
                            src++;

                            gfx.DrawString(x.Id.ToString(), font, XBrushes.Black, top1, top);
                            gfx.DrawString(x.Date.ToString(GlobalInfo.DateOnlyFormat), font, XBrushes.Black, top2, top);
                            gfx.DrawString(x.Description, font, XBrushes.Black, top3, top);

                            // Tax values are placed by their order in this entry, so they sit
                            // under the matching headings only when the pairs come in the same
                            // order as in the widest entry.
                            int tp = 0;
                            foreach (var pair in x.TaxKeyValueList)
                            {
                                gfx.DrawString(pair.Value, font, XBrushes.Black, new XPoint(top4 + tp, (top - 9)), format);
                                tp += 60;
                            }

                            foreach (var kvp in x.PaymentKeyValueList)
                            {
                                // Payment values are placed by name under their heading; a payment
                                // name that the widest entry lacks has no heading and is not
                                // drawn.
                                int? count22 = lst.FirstOrDefault(kv => kv.Name == kvp.Key)?.Position;

                                if (count22 != null)
                                {
                                    gfx.DrawString(kvp.Value, font, XBrushes.Black, new XPoint(top4 + count22.Value, (top - 9)), format);
                                }
                            }

                            gfx.DrawString(x.Amount.ToString(), font, XBrushes.Black, new XPoint(top5 + 40, (top - 9)), format);

                            src50++;
                            top += k;

                            // Ends the page once the line budget is used, so a page whose header
                            // took extra payment lines holds fewer than 45 entries; src already
                            // counts the drawn entries, so the next page continues after them.
                            if (src50 == rows)
                            {
                                break;
                            }
                        }
                        src50 = 0;

                        if (pageMax > 0)
                        {
                            page++;
                            // The page number is drawn as page(total), and not at all for a
                            // single-page document.
                            if ((page == 1 && pageMaxAll > 1) || page > 1)
                            {
                                gfx.DrawString(page.ToString() + @"(" + pageMaxAll.ToString() + ")", font, XBrushes.Black, top6, top7);
                            }
                        }

                        pageMax--;
                        if (pageMax == 0)
                        {
                            page = 0;
                            pageMaxAll = 0;
                        }
                    }

                    document.Save(fileName);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateAccountingPDF", "Error", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Writes the accounting rows for a period to a semicolon-separated file: a header of the
        /// AccountCSVModel property names except TaxValueTitle, then one line per distinct
        /// combination of Id, tax, date, account and description with tax and amount summed,
        /// ordered by Id. The header write creates or overwrites the file, and every later line is
        /// appended.
        /// </summary>
        public async Task CreateAccountantCsv(string filePath, DateTime start, DateTime end, bool withSalesReconciliation)
        {
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

            Pos_dk.Models.AccountCSVModel model = new Pos_dk.Models.AccountCSVModel();
            var props = model.GetType().GetProperties().Where(p => p.Name != "TaxValueTitle").ToArray();
            WriteToCsv(filePath,false, props.Select(p => p.Name).ToArray());


            List<Pos_dk.Models.AccountCSVModel> tempRows = new List<Pos_dk.Models.AccountCSVModel>();

            if (withSalesReconciliation)
            {
                tempRows = await _getData.AccountSalesWithReconciliationForCSVAsync(start, end);
            }
            else
            {
                tempRows = await _getData.AccountSalesAsIsForCSVAsync(start, end);
            }



            // Rows that differ only in their amounts merge here. Example: two rows for sale 12 on
            // the same account and tax with amounts 50 and 25 become one line with 75.00.
            // TaxValueTitle is part of the key even though it is not written.
            var rows = tempRows
                .GroupBy(x => new { x.Id, x.TaxName, x.TaxValueTitle, x.Date, x.Account, x.TaxId, x.Description })
                .Select(g => new
                           {
                               Id = g.Key.Id,
                               TaxId = g.Key.TaxId,
                               TaxName = g.Key.TaxName,
                               Date = g.Key.Date,
                               TotalTax = g.Sum(x=>x.TaxValue),
                               Account = g.Key.Account,
                               TotalAmount = g.Sum(x => x.Amount),
                               Description = g.Key.Description
                           })
                .OrderBy(x=>x.Id)
                .ToList();

            foreach (var row in rows)
            {
                WriteToCsv(filePath, true,
                           row.Id.ToString(), row.TaxId.ToString(), row.TaxName, row.Date,
                           row.TotalTax.ToString(), row.Account, row.TotalAmount.ToString("F2"), row.Description);
            }

            Console.WriteLine("CSV file created successfully.");
        }

        /// <summary>
        /// Opens the file, writes one line and closes it on every call; append false truncates the
        /// file first. Values are joined as they are, with no quoting.
        /// </summary>
        private void WriteToCsv(string filePath, bool append, params string[] data)
        {
            using (StreamWriter sw = new StreamWriter(filePath, append))
            {
                sw.WriteLine(string.Join(";", data));
            }
        }

        /// <summary>
        /// Drops the fraction of a second by formatting to whole seconds and parsing back with the
        /// same pattern and culture, so 14:05:09.734 becomes 14:05:09; the result has an
        /// unspecified Kind.
        /// </summary>
        public DateTime CreateInvoiceDate(DateTime date)
        {
            return DateTime.ParseExact(date.ToString("yyyy-MM-dd HH:mm:ss"), "yyyy-MM-dd HH:mm:ss", null);
        }

        /// <summary>
        /// Reports true when any interface is up, is neither loopback nor tunnel, and has a gateway
        /// address. No traffic is sent, so it does not prove the internet can be reached. Errors
        /// while listing interfaces give false.
        /// </summary>
        public bool CheckInternetConnection()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only check connected interfaces that have real gateway addresses.
                    if (ni.OperationalStatus == OperationalStatus.Up
                        && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && ni.GetIPProperties().GatewayAddresses.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The compiler fills methodName with the calling member's name when the argument is left
        /// out.
        /// </summary>
        public string GetCurrentFunctionName([CallerMemberName] string methodName = "")
        {
            return methodName;
        }

        /// <summary>
        /// Validates a new gift card and returns an empty string when it passes, or a message
        /// otherwise. The number must be given and must not already belong to an item, the expiry
        /// date must be after today, and the amount must be above zero. An exception during the
        /// lookup returns its message.
        /// </summary>
        public async Task<string> GiftCardValidation(Pos_dk.Models.GiftCardModel giftCardModel)
        {
            var message = string.Empty;

            try
            {
                if (string.IsNullOrWhiteSpace(giftCardModel?.Number))
                {
                    return "Card number is empty";
                }

                if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

                var result = await _getData.ItemByIdentityAsync(giftCardModel.Number);

                // A found item means the number is already in use.
                if (result.Id > 0)
                {
                    return "Card number is not valid";
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GiftCardValidation", "GiftCardView", ex.Message);

                return ex.Message;
            }

            // The expiry and amount checks run only after the lookup passes, and a card that
            // expires today is rejected.
            if (giftCardModel.ExpirationDate <= DateTime.Today)
            {
                return "Expiry date must be Greater Than today";
            }
            else if (!string.IsNullOrWhiteSpace(giftCardModel.Number) && giftCardModel.AmountDecimal > 0)
            {
                return "";
            }
            else
            {
                return "Error";
            }
        }

        /// <summary>
        /// Captures the primary screen, shrinks it to a quarter of each side (1920 × 1080 becomes
        /// 480 × 270) and saves it as PNG named after the current Unix time in milliseconds, inside
        /// the data folder, which is joined by plain concatenation. Returns the file path, or an
        /// empty string on any failure.
        /// </summary>
        public string TakeScreenshot()
        {
            try
            {
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); // For UTC 
                var in_memory_file_name = GlobalInfo.EvmeBexDataFolder + timestamp.ToString() + ".png";

                var screenRectangle = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

                using (var bitmap = new System.Drawing.Bitmap(screenRectangle.Width, screenRectangle.Height))
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(screenRectangle.X, screenRectangle.Y, 0, 0, screenRectangle.Size);
                    }

                    using (System.Drawing.Bitmap resized = ResizeBitMap(bitmap, 0.25))
                    {
                        resized.Save(in_memory_file_name, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }

                return in_memory_file_name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller must dispose; sizes are truncated, so 1366 × 0.25 =
        /// 341.5 becomes 341.
        /// </summary>
        private static System.Drawing.Bitmap ResizeBitMap(System.Drawing.Bitmap original, double scale)
        {
            int newWidth = (int)(original.Width * scale);
            int newHeight = (int)(original.Height * scale);
            System.Drawing.Bitmap resized = new System.Drawing.Bitmap(newWidth, newHeight);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(original, 0, 0, newWidth, newHeight);
            }
            return resized;
        }

        /// <summary>
        /// Replaces the app's MaterialDesign theme with a dark or a light base, each with its own
        /// fixed primary and secondary colours.
        /// </summary>
        public void ApplyTheme(bool isDark)
        {
            var paletteHelper = new MaterialDesignThemes.Wpf.PaletteHelper();


            if (isDark)
            {
                var _dark = MaterialDesignThemes.Wpf.Theme.Create(
                    MaterialDesignThemes.Wpf.Theme.Dark, // base theme
                    (Color)ColorConverter.ConvertFromString("#FFFFFF"),
                    (Color)ColorConverter.ConvertFromString("#FFFFFF")
                );

                paletteHelper.SetTheme(_dark);
            }
            else
            {
                var _light = MaterialDesignThemes.Wpf.Theme.Create(
                    MaterialDesignThemes.Wpf.Theme.Light, // base theme
                    (Color)ColorConverter.ConvertFromString("#000000"),
                    (Color)ColorConverter.ConvertFromString("#673AB7")
                );

                paletteHelper.SetTheme(_light);
            }
        }

        /// <summary>
        /// Parses the JSON text and returns a top-level numeric property as a decimal. A missing
        /// property or a non-number value throws, and the document is disposed on return.
        /// </summary>
        public static decimal GetDecimalElementFromJason(string json, string elementName)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            System.Text.Json.JsonElement root = document.RootElement;

            System.Text.Json.JsonElement element = root.GetProperty(elementName);

            return element.GetDecimal();
        }

        /// <summary>
        /// Asks the touch-keyboard window, found by its class name, to close by posting WM_CLOSE;
        /// nothing happens when no such window exists.
        /// </summary>
        public static void Close()
        {

            nint hWnd = FindWindow("IPTip_Main_Window", null);

            if (hWnd != IntPtr.Zero)
            {

                PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            }

        }

        /// <summary>
        /// Toggles the touch keyboard through its COM interface, passing the handle of the given
        /// window or else of the main window; Toggle hides the keyboard when it is already shown.
        /// If the COM call fails it starts TabTip.exe, and if that is missing or fails, osk.exe. An
        /// error from that last start is not caught.
        /// </summary>
        public static void ShowKeyboard(Window wpfWindow = null)
        {
            try
            {
                // The handle stays zero when no window is available, and WindowInteropHelper also
                // gives zero for a window that has not been shown yet.
                nint parentHandle = IntPtr.Zero;

                if (wpfWindow != null)
                {
                    var helper = new WindowInteropHelper(wpfWindow);
                    parentHandle = helper.Handle;
                }
                else if (Application.Current?.MainWindow is not null)
                {
                    var helper = new WindowInteropHelper(Application.Current.MainWindow);
                    parentHandle = helper.Handle;
                }

                var invocation = (ITipInvocation)new TipInvocation();
                invocation.Toggle(parentHandle);
            }
            catch
            {
                // لو فشل ITipInvocation – جرب الطريقة القديمة كخطة ب
                var tabTip = GetTabTipPath();
                if (!string.IsNullOrEmpty(tabTip))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(tabTip)
                        {
                            UseShellExecute = true
                        });
                        return;
                    }
                    catch { /* تجاهل */ }
                }

                // خطة ج: on-screen keyboard
                Process.Start(new ProcessStartInfo("osk.exe")
                {
                    UseShellExecute = true
                });
            }
        }

        /// <summary>
        /// Looks for TabTip.exe under the common program files folder and then under its x86
        /// counterpart, and returns null when neither has it.
        /// </summary>
        private static string GetTabTipPath()
        {
            string progFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string progFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);

            string path1 = Path.Combine(progFiles, @"Microsoft Shared\ink\TabTip.exe");
            if (File.Exists(path1)) return path1;

            string path2 = Path.Combine(progFilesX86, @"Microsoft Shared\ink\TabTip.exe");
            if (File.Exists(path2)) return path2;

            return null;
        }


        /// <summary>
        /// COM interface of the touch-keyboard invocation object; it derives from IUnknown, so
        /// Toggle is reached through its slot in the interface and the member order must not
        /// change.
        /// </summary>
        [ComImport, Guid("37C994E7-432B-4834-A2F7-DCE1F13B834B"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITipInvocation
        {
            void Toggle(nint hwnd);
        }

        /// <summary>
        /// Creating this class with new makes the runtime instantiate the COM object registered
        /// under this Guid, which ShowKeyboard then casts to ITipInvocation.
        /// </summary>
        [ComImport, Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376")]
        private class TipInvocation
        {
        }

        /// <summary>
        /// Closes the day automatically. Unless the register is already reconciled, it writes the
        /// daily report through AutomaticDailyReport, logs a Z-report event, locks the sale view so
        /// that it is rebuilt, sends the end-of-day request to the payment terminal chosen by
        /// TerminalId, and shows a closing notice. If the report step fails, nothing after it runs.
        /// Terminal branches catch only ArgumentException, so other terminal errors reach the
        /// caller and skip the notice.
        /// </summary>
        public async Task CloseSaleAndCreateDailyReport()
        {
            // All three repositories are created here because AutomaticDailyReport uses them
            // without creating them.
            if (_addData == null) { _addData = new Pos_dk.Repository.AddData(); }
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }
            if (_updateData == null) { _updateData = new Pos_dk.Repository.UpdateData(); }

            var kasseAfstemning = await _getData.KasseAfstemningTableAsync();

            if (kasseAfstemning.KasseBlevStemet.GetValueOrDefault())
            {
                return;
            }

            if (!await AutomaticDailyReport(kasseAfstemning)) //daily report done
            {
                return;
            }

            Pos_dk.Models.SAFT.EventModel eventModel = new Pos_dk.Models.SAFT.EventModel();

            eventModel.EventTypeID = (int)Pos_dk.Enums.SupportedSAFTEventTypes.Z_report; // daily report
            eventModel.EventText = Pos_dk.Enums.SupportedSAFTEventTypes.Z_report.GetDisplayName();
            eventModel.TransID = kasseAfstemning.KasserapportId;

            await _addData.EventAsync(eventModel);

            // Unregistering the view and removing it from the control cache means a new SaleView
            // is built on next use, with the lock icon shown meanwhile.
            GlobalInfo.SaleStartEndIcon = "LockOutline";
            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));


            // Automatic End Z Report
            if (GlobalInfo.CompanyInfo.TerminalId == 2) // 2 - Dankort
            {
                // For terminal 2 the end-of-day command returns text, and any non-empty reply is
                // shown as an error.
                Pos_dk.Dankort.PointWareEkspedient pointWareEkspedient = new Pos_dk.Dankort.PointWareEkspedient();

                string r = pointWareEkspedient.AdministrationCommand("endofday", GlobalInfo.CompanyInfo.DanPassword);

                if (!string.IsNullOrWhiteSpace(r))
                {
                    new Pos_dk.View.MessageBoxCustom(r, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                }
            }
            else if (GlobalInfo.CompanyInfo.TerminalId == 1)
            {
                try
                {
                    // For terminal 1 an administration request carrying this register's ECR id is
                    // built and handed to Messenger; an ArgumentException from the builder is
                    // shown as an error.
                    var adminParam = new Verifone.Vim.Api.Parameters.AdminParameters.Builder()
                        .EcrId(GlobalInfo.EcrId)
                        .ServiceIdentification(Verifone.Vim.Api.Common.ServiceIdentificationType.Administration)
                        .Build();

                    Messenger.Send(adminParam);
                }
                catch (ArgumentException ex)
                {
                    new Pos_dk.View.MessageBoxCustom("Payment Terminal Error: " + ex.Message,
                                                    View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                }
            }
            else if (GlobalInfo.CompanyInfo.TerminalId == 3)// 3 - FlatPay
            {
                try
                {
                    // For terminal 3 a Z report request is sent with terminal printing left on,
                    // and the reply is discarded.
                    Pos_dk.FlatPayApi.FlatPayConnectApiClient client = new Pos_dk.FlatPayApi.FlatPayConnectApiClient();
                    Pos_dk.Models.FlatPay.FlatPayConnectXZCancelTransactionRequest model = new Pos_dk.Models.FlatPay.FlatPayConnectXZCancelTransactionRequest();
                    model.disableTerminalPrints = false;
                    model.objectType = "zreport";

                    _ = await client.XZCancelTransactionAsync(model);
                }
                catch (ArgumentException ex)
                {
                    new Pos_dk.View.MessageBoxCustom("Payment Terminal Error: " + ex.Message,
                                                    View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                }
            }
            else if (GlobalInfo.CompanyInfo.TerminalId == 4) //PAX
            {
                try
                {
                    Pos_dk.Services.DALVARIO.DALVARIOPaxTerminalApi pax = new Pos_dk.Services.DALVARIO.DALVARIOPaxTerminalApi();

                    // For terminal 4 the Z report is fetched with the negated
                    // IsPrintZReportFromTermial flag, and its gratuityAmount is read in minor
                    // units and divided by 100, so 1250 becomes 12.50. The raw report and that tip
                    // are stored on the daily report.
                    var response = await pax.GetReportAsync("ZReport", !GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);

                    var tipAmount = GetDecimalElementFromJason(response.report, "gratuityAmount");

                    tipAmount /= 100;

                    await _updateData.DailyReport_UpdateZereportAsync(kasseAfstemning.KasserapportId,
                                                                      response.report,
                                                                      tipAmount);
                }
                catch (ArgumentException ex)
                {
                    new Pos_dk.View.MessageBoxCustom("Payment Terminal Error: " + ex.Message,
                                                    View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                }
            }
            else if (GlobalInfo.CompanyInfo.TerminalId == 5) // 5 - Flight Pos
            {
                try
                {
                    Pos_dk.Services.DALVARIO.SwitchIo.SwitchIoGsaApi switchIoGsaApi = new Pos_dk.Services.DALVARIO.SwitchIo.SwitchIoGsaApi();

                    // For terminal 5 the Z report is stored as serialized JSON with a tip of 0.
                    var response = await switchIoGsaApi.GetZReportAsync(!GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);

                    await _updateData.DailyReport_UpdateZereportAsync(kasseAfstemning.KasserapportId,
                                                                      Newtonsoft.Json.JsonConvert.SerializeObject(response),
                                                                      0);

                }
                catch (ArgumentException ex)
                {
                    new Pos_dk.View.MessageBoxCustom("Payment Terminal Error: " + ex.Message,
                                                    View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                }
            }
            new Pos_dk.View.MessageBoxCustom("Klokken er nu 23:59" + Environment.NewLine + "Kassen er automatisk blevet lukket",
                View.MessageType.Info, View.MessageButtons.Ok).ShowDialog();
        }

        /// <summary>
        /// Writes the end-of-day records for an open register and returns true on success. It waits
        /// for company info, ends the daily report, writes the closing record for the current user,
        /// creates a money count, adds one row per cash denomination of the country and one per
        /// active payment method with that method's total, then announces DailyReportCreated. Any
        /// failure is logged and shown and returns false, leaving the steps already done in place.
        /// </summary>
        private async Task<bool> AutomaticDailyReport(Pos_dk.Models.KasseAfstemningTableModel kasseOpen)
        {
            if (kasseOpen.KasseBlevStemet.GetValueOrDefault()) //Closed at 23.89 or earlier
            {
                return false;
            }

            List<Pos_dk.Models.MoneyModel> moneyList = new List<Pos_dk.Models.MoneyModel>();

            try
            {
                // Polls every second with no limit until company info is loaded with a country,
                // because the denomination list depends on it.
                while (GlobalInfo.CompanyInfo == null || GlobalInfo.CompanyInfo?.CountryId == 0)
                {
                    await Task.Delay(1000);
                }

                var tempList = await _getData.MoneyByCountryIdAsync();

                foreach (var item in tempList)
                {
                    // Only Id, Name, Value and IsCoin are copied, so the Qty and Amount written
                    // below are whatever a new MoneyModel starts with; spaces and dots are removed
                    // from the name.
                    moneyList.Add(new Pos_dk.Models.MoneyModel()
                    {
                        Id = item.Id,
                        Name = item.Name.Replace(" ", "").Replace(".", ""),
                        Value = item.Value,
                        IsCoin = item.IsCoin,
                    });
                }

                await _updateData.DailyReportEndAsync();

                await _addData.KasseAlEnd(kasseOpen.KasserapportId, GlobalInfo.UserId, GlobalInfo.Fuldnavn);

                // The new count id links every row written below to this closing.
                var id = await _addData.PengOptalingAsync();

                foreach (var item in moneyList)
                {
                    var model = new Pos_dk.Models.PengOptalingMoneyModel()
                    {
                        PengOptalingId = id,
                        MoneyId = item.Id,
                        Qty = item.Qty,
                        Amount = item.Amount,
                        PaymentId = 0 //Egentlig ORIG_RETAIL_CASH_ID
                    };

                    await _addData.PengOptalingMoneyAsync(model);
                }

                var payments = await _getData.KasseAfstemningPaymentAsync(kasseOpen.KasserapportId, GlobalInfo.ComputerId);



                // The active payment list is loaded here when nothing has filled it yet.
                if (GlobalInfo.ActivePayments == null)
                {
                    BackGroundFunctions backGroundFunctions = new BackGroundFunctions();
                    await backGroundFunctions.GetPayments();
                }

                foreach (var item in GlobalInfo.ActivePayments)
                {
                    // A method with no total in this register gets a row with amount 0, so every
                    // active method appears in the count.
                    var payAmount = payments.FirstOrDefault(x => x.Id == item.Id)?.Amount ?? 0;

                    var model = new Pos_dk.Models.PengOptalingMoneyModel()
                    {
                        PengOptalingId = id,
                        MoneyId = 0,
                        Qty = 1,
                        Amount = payAmount,
                        PaymentId = item.Id,
                    };

                    await _addData.PengOptalingMoneyAsync(model);
                }

                Messenger.Send(Pos_dk.Enums.SupportedDailyReportStatus.DailyReportCreated);

                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AutomaticDailyReport", "Master", ex.Message);
                new Pos_dk.View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Static, so the image brushes are shared by all instances. Keys are GetStableHashCode
        /// values, and the queue keeps their insertion order so the oldest can be evicted once more
        /// than 500 are stored.
        /// </summary>
        private static readonly Dictionary<int, System.Windows.Media.Brush> _brushCache = new();
        private static readonly Queue<int> _brushCacheOrder = new();
        private const int MaxCachedBrushes = 500;

        /// <summary>
        /// Adds or replaces a brush. Only a new key is queued, and once more than 500 keys are
        /// queued the oldest one is removed from both collections; replacing an existing key keeps
        /// its place in the queue.
        /// </summary>
        private static void CacheBrush(int key, System.Windows.Media.Brush brush)
        {
            if (!_brushCache.ContainsKey(key))
            {
                _brushCacheOrder.Enqueue(key);

                if (_brushCacheOrder.Count > MaxCachedBrushes)
                {
                    var oldestKey = _brushCacheOrder.Dequeue();
                    _brushCache.Remove(oldestKey);
                }
            }

            _brushCache[key] = brush;
        }

        /// <summary>
        /// Returns a frozen image brush when there are more than 10 image bytes, reusing the cached
        /// brush when the sampled hash is already present. Otherwise it returns a new solid brush
        /// from the colour text, or a transparent one.
        /// </summary>
        public System.Windows.Media.Brush GetBackgroundBrush(byte[] imageBytes, string backgroundColor)
        {
            if (imageBytes != null && imageBytes.Length > 10)
            {
                var hash = GetStableHashCode(imageBytes);

                if (_brushCache.TryGetValue(hash, out var cachedBrush))
                {
                    return cachedBrush;
                }

                using var ms = new MemoryStream(imageBytes);

                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmap.StreamSource = ms;
                // Decoding to 200 pixels wide keeps the cached bitmaps small; the height follows
                // the aspect ratio.
                bitmap.DecodePixelWidth = 200;
                bitmap.EndInit();
                bitmap.Freeze(); // Make it safe for multi-thread use

                var brush = new System.Windows.Media.ImageBrush(bitmap)
                {
                    Stretch = System.Windows.Media.Stretch.Fill
                };
                // Freezing the brush lets one cached instance be used by many elements and
                // threads.
                brush.Freeze();

                CacheBrush(hash, brush);

                return brush;
            }
            else
            {
                // Return fallback solid color brush
                return !string.IsNullOrWhiteSpace(backgroundColor)
                    ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backgroundColor))
                    : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Transparent"));
            }
        }

        /// <summary>
        /// Samples the array at a fixed step and then mixes in the length. Example: 1000 bytes give
        /// step 15, so indices 0, 15, … 990, which is 67 bytes, feed the hash; arrays under 128
        /// bytes use step 1 and every byte. The arithmetic wraps on overflow in the default
        /// unchecked context.
        /// </summary>
        private static int GetStableHashCode(byte[] bytes)
        {
            int hash = 17;
            int step = Math.Max(1, bytes.Length / 64); // Sample up to 64 positions

            for (int i = 0; i < bytes.Length; i += step)
            {
                hash = (hash * 31) + bytes[i];
            }

            // Add length to avoid collisions with similar arrays
            hash = (hash * 31) + bytes.Length;

            return hash;
        }

        /// <summary>
        /// Gets the next id for a table column. Without cloud credentials the local next id is
        /// returned. With them the cloud is asked; while the local id is ahead of the cloud's, it
        /// asks again up to 10 times, 500 ms apart, and a cloud answer of 0 on a retry shows an
        /// error and returns 0. In the end the cloud id is returned, even if it is still below the
        /// local one. Example: local 120 with cloud answers 118 and then 121 gives 121.
        /// </summary>
        public async Task<int> GetId(string tableName, string columnName)
        {
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }

            int serverOrLocalId = await _getData.TableNewIdAsync(tableName, columnName);

            int localId = serverOrLocalId;

            if (GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId > 0
                && !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.Computer.ApiKey)
                && !string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.Computer.ApiSecret))
            {
                if (_dalvaRioApi == null) { _dalvaRioApi = new Pos_dk.Services.DALVARIO.DALVARIOApi(); }

                serverOrLocalId = await _dalvaRioApi.GetTableNewIdFromCouldAsync(tableName, columnName, GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId);

                int serverId = serverOrLocalId;

                int count = 0;

                while (localId > serverId && count < 10)
                {
                    count++;
                    serverOrLocalId = await _dalvaRioApi.GetTableNewIdFromCouldAsync(tableName, columnName, GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId);

                    serverId = serverOrLocalId;

                    if (serverId == 0)
                    {
                        // No connection to cloud, there could be overlap with other POS in a chain/network. ABORT
                        new Pos_dk.View.MessageBoxCustom("Failed, Unable to connect to cloud service", View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();

                        return 0;
                    }

                    await Task.Delay(500);
                }

                localId = serverId;
            }

            return localId;
        }

        /// <summary>
        /// Shows or hides one tab by index, selecting it when asked and made visible; an index
        /// outside the tab list does nothing.
        /// </summary>
        private void SetTabVisibility(TabControl tabControl, int index, Visibility visibility, bool select = false)
        {
            if (index < 0 || index >= tabControl.Items.Count)
                return;

            if (tabControl.Items[index] is TabItem tab)
            {
                tab.Visibility = visibility;

                if (select && visibility == Visibility.Visible)
                    tabControl.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Applies the current user's Tab1 to Tab5 rights to the first five tabs of a menu, found
        /// by the enum name as stored by CreateUserRights, and selects the first allowed tab. Tabs
        /// after the fifth are not touched, a menu with no rights row is left as it is, and when no
        /// tab is allowed the selection is kept.
        /// </summary>
        public void ApplyUserRightsToTabs(TabControl tabControl, Pos_dk.Enums.SupportedMenus menu)
        {
            var userRight = GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == menu.ToString());
            if (userRight == null)
                return;

            var allowed = new[]
            {
            userRight.Tab1,
            userRight.Tab2,
            userRight.Tab3,
            userRight.Tab4,
            userRight.Tab5
        };

            int firstEnabled = -1;

            for (int i = 0; i < tabControl.Items.Count && i < allowed.Length; i++)
            {
                if (tabControl.Items[i] is TabItem tab)
                {
                    tab.Visibility = allowed[i] ? Visibility.Visible : Visibility.Collapsed;

                    if (firstEnabled == -1 && allowed[i])
                        firstEnabled = i;
                }
            }

            if (firstEnabled >= 0)
                tabControl.SelectedIndex = firstEnabled;
        }

        /// <summary>
        /// Maps a payment to a SAF-T payment code. No payment id or a zero digital amount means
        /// cash. Id 1 is a card: credit only when the info text contains credit and not debit,
        /// otherwise debit. Ids 2, 3, 6 and 7 have fixed codes, and any other id falls back to
        /// cash. Example: VISA CREDIT gives CreditCard, while Debit/Credit gives DebitCard.
        /// </summary>
        public int GetPaymentCodeId(decimal digitalPayment, int paymentId, string paymentInfo)
        {
            if (paymentId < 1 || digitalPayment == 0)
            {
                return (int)Enums.SupportedSAFTPaymentCode.Cash;
            }
            else if (paymentId == 1) // TypeOfPayment is card
            {
                // Add debit or credit
                if (paymentInfo.ToLower().Contains("debit"))
                {
                    return (int)Enums.SupportedSAFTPaymentCode.DebitCard;
                }
                else if (paymentInfo.ToLower().Contains("credit"))
                {
                    return (int)Enums.SupportedSAFTPaymentCode.CreditCard;
                }
                else
                {
                    return (int)Enums.SupportedSAFTPaymentCode.DebitCard;
                }
            }
            else if (paymentId == 2)
            {
                // Add ApplePay from VIPPS
                return (int)Enums.SupportedSAFTPaymentCode.MobilePhoneApps;
            }
            else if (paymentId == 3)
            {
                return (int)Enums.SupportedSAFTPaymentCode.BankAccount;
            }
            else if (paymentId == 6)
            {
                return (int)Enums.SupportedSAFTPaymentCode.Other;
            }
            else if (paymentId == 7)
            {
                return (int)Enums.SupportedSAFTPaymentCode.GiftToken;
            }
            else
            {
                return (int)Enums.SupportedSAFTPaymentCode.Cash;
            }
        }

        /// <summary>
        /// Rounds a cash amount by country, with midpoints going away from zero: Denmark to half
        /// units (4.25 → 8.5 → 9 → 4.50, and 4.24 → 4.00), Norway to whole units (4.50 → 5), and
        /// every other country to two decimals.
        /// </summary>
        public decimal RoundCash(decimal amount)
        {
            switch (GlobalInfo.CompanyInfo.CountryId)
            {
                case 1: // DK

                    return Math.Round(amount * 2, MidpointRounding.AwayFromZero) / 2;

                case 2:  // Norway

                    return Math.Round(amount, MidpointRounding.AwayFromZero);

                case 3:
                case 5:  // UK
                case 125:

                    return Math.Round(amount, 2, MidpointRounding.AwayFromZero);

                default:
                    return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Prints the Danish note for the given message on the receipt printer.
        /// </summary>
        public async Task PrintDanishMessage(OfflineMessage message)
        {
            // Only Alder has a fixed text; any other value prints its enum name.
            string text = message switch
            {
                OfflineMessage.Alder => "Salg under aldersgrænse - kundens alder er ikke kontrolleret",
                _ => message.ToString()
            };
            // The print service is created on first use and kept, and the text goes out as a
            // one-line list.
            if (_printServices == null) { _printServices = new Pos_dk.Services.Print.PrintServices(); }
            await _printServices.PrintCardTerminalResultBackground(new List<string> { text });
        }

        /// <summary>
        /// The item's price at the special price level of the current sale (GlobalInfo.SpecialPriceLevel).
        /// </summary>
        public async Task<string> PriceForCurrentSaleAsync(int itemId)
        {
            // Levels 1 to 10 select the matching special price, and 0 or any other level gives the
            // regular price; the value comes back as the item's stored text.
            if (_getData == null) { _getData = new Pos_dk.Repository.GetData(); }
            Pos_dk.Models.ItemModel item = await _getData.ItemByIdAsync(itemId);
            return GlobalInfo.SpecialPriceLevel switch
            {
                1 => item.SpecialPrice1,
                2 => item.SpecialPrice2,
                3 => item.SpecialPrice3,
                4 => item.SpecialPrice4,
                5 => item.SpecialPrice5,
                6 => item.SpecialPrice6,
                7 => item.SpecialPrice7,
                8 => item.SpecialPrice8,
                9 => item.SpecialPrice9,
                10 => item.SpecialPrice10,
                _ => item.Price
            };
        }
    }
}
