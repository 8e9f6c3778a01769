/*
 * Polls a WooCommerce REST API for orders in "processing" status and stores each one as a local
 * order, plus a receipt when it was paid online. StartOrderWorker runs only on the computer whose
 * id matches the configured PcId, and it starts a UI-dispatcher timer. On each tick the timer
 * checks the certificate and the till status, then fetches orders. Each order is moved to
 * "on-hold" before saving, so later ticks do not fetch it again, and it is moved back to
 * "processing" when saving fails. The customer is matched by billing email and is then updated or
 * created.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.WordPress;
using Pos_dk.Repository;
using Pos_dk.SAFT;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Pos_dk.Services.WordPress_3_0
{
    public class WooCommerceApiOrder
    {
        private readonly UpdateData _updateData;
        private readonly GetData _getData;
        private readonly AddData _addData;

        /// <summary>
        /// Every request from this instance carries Basic authentication built from the configured
        /// key and secret, joined by a colon.
        /// </summary>
        private readonly HttpClient _client;
        private DBConnection dBConnection = new DBConnection();

        DispatcherTimer timer;
        /// <summary>
        /// Guards against overlapping ticks: the async handler yields at each await, so the timer
        /// can fire again before the previous run has finished.
        /// </summary>
        private bool _isTickRunning;
        public WooCommerceApiOrder()
        {
            _client = new HttpClient();

            var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo?.WcApiKey}:{GlobalInfo.WordPressInfo?.WcApiSecret}"));
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);

            _updateData= new UpdateData();
            _getData= new GetData();
            _addData= new AddData();
        }

        public void StartOrderWorker()
        {
            if (GlobalInfo.ComputerId == GlobalInfo.WordPressInfo?.PcId)
            {
                // Invoke creates the DispatcherTimer on the UI thread, so ticks and the guard flag
                // are handled on that thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(GlobalInfo.WordPressInfo.WpApiRunsInSeconds);
                    timer.Tick += async (s, e) =>
                    {
                        bool signOK = Pos_dk.SAFT.DigitalSignature.ValidateCertificate();
                        if (!signOK) return;

                        if (_isTickRunning) return;
                        _isTickRunning = true;
                        try
                        {
                            KasseAfstemningTableModel ksm = await _getData.KasseAfstemningStatusAsync();

                            // A false status skips the whole tick; the finally block still clears
                            // the guard.
                            if(!ksm.Status)
                                return;

                            var orders = await GetOrders();
                            foreach (WP_OrderModel order in orders)
                            {
                                // Setting "on-hold" first removes the order from the next
                                // "processing" query while it is being saved.
                                var wo = await UpdateOrderStatus(order.id, "on-hold");

                                // When the status change fails, the result is null and the order
                                // is skipped; it stays in "processing" and is picked up on a later
                                // tick.
                                if (wo?.id > 0)
                                {
                                    try
                                    {
                                        await SaveCustomerAndOrderInDB(order);
                                    }
                                    catch (Exception ex)
                                    {
                                        GlobalInfo.WriteLog("SaveCustomerAndOrderInDB", "WooCommerceApiOrder", ex.Message);
                                        // Back to processing, so the next tick fetches the unsaved order again.
                                        await UpdateOrderStatus(order.id, "processing");
                                    }
                                }
                            }
                        }
                        finally
                        {
                            _isTickRunning = false;
                        }
                    };

                    timer.Start();
                });


            }
        }

        /// <summary>
        /// Sends one GET for processing orders; dates are read as ISO and converted to local time.
        /// A failed response or an exception gives an empty list, so the tick simply does nothing.
        /// </summary>
        public async Task<List<WP_OrderModel>> GetOrders()
        {
            try
            {
                var response = await _client.GetAsync(GlobalInfo.WordPressInfo.WcApiBaseUrl + "orders?status=processing");
                if (response.IsSuccessStatusCode)
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local
                    };

                    var jsonResponseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<WP_OrderModel>>(jsonResponseString, settings);
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Failed get orders. Response: " + errorContent);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetOrders", "WooCommerceApiOrder", ex.Message);
            }
            return new List<WP_OrderModel>();
        }

        /// <summary>
        /// PUTs {"status": status} and returns the updated order; it returns null on a non-success
        /// response or an exception, and the caller checks the returned id.
        /// </summary>
        public async Task<WP_OrderModel?> UpdateOrderStatus(int orderId, string status)
        {
            try
            {
                var requestBody = new { status = status };
                var jsonPayload = JsonConvert.SerializeObject(requestBody);
                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                var response = await _client.PutAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}orders/{orderId}", content);
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<WP_OrderModel>(jsonResponseString);
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Failed to UpdateOrderStatus. Response: " + errorContent);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UpdateOrderStatus", "WooCommerceApiOrder", ex.Message);
            }
            return null;
        }
       
        /// <summary>
        /// Builds sale lines from the order items, resolves the customer, saves the order and, for
        /// prepaid orders, a receipt. It throws when the order save returns 0, which lets the tick
        /// put the order back into "processing".
        /// </summary>
        private async Task SaveCustomerAndOrderInDB(WP_OrderModel order)
        {
            var lines = new ObservableCollection<SaleLineModel>();
            int lineNumber = 0;

            foreach (WP_LineItemModel item in order.line_items)
            {
                string comment = "";
                if (item.meta_data.Count > 0)
                {
                    foreach (WP_MetaDatumModel metaItem in item.meta_data)
                    {
                        // Example: key "Extra" with value "true, 5.00" (10 characters) adds " +
                        // Extra,", and value exactly "false" adds " - Extra,"; values of other
                        // shapes are ignored.
                        if (metaItem.value.ToString().StartsWith("true") && metaItem.value.ToString().Length > 8)
                            comment += " + " + metaItem.key + ",";
                        else if (metaItem.value.ToString() == "false")
                            comment += " - " + metaItem.key + ",";
                    }
                }

                // Drops the trailing comma, so " + Extra, - Onion," becomes " + Extra, - Onion".
                if (comment.Length > 0)
                    comment = comment.Substring(0, comment.Length - 1);

                lineNumber += 1;

                // The SKU text is parsed as an integer item id, both for this lookup and for
                // ItemId below.
                ItemModel? itemModel = await _getData.ItemByIdAsync(TryParse.ReturnIntFromText(item.sku));

                lines.Add(new SaleLineModel
                {
                    Id = lineNumber,
                    ItemId = TryParse.ReturnIntFromText(item.sku),
                    Description = item.name,
                    Quantity = item.quantity,
                    PriceAsIs = TryParse.Return2DecimalFromText(item.price.ToString().Replace(',', '.')).ToString() ?? "",
                    PriceWithTax = TryParse.Return2DecimalFromText(item.price.ToString().Replace(',', '.')),
                    TotalPriceAsIs = TryParse.Return2DecimalFromText(item.price.ToString().Replace(',', '.')) * item.quantity,
                    TotalPriceWithTax = TryParse.Return2DecimalFromText(item.price.ToString().Replace(',', '.')) * item.quantity,
                    IsChanged = true,
                    IsItemIncluded = true,
                    TotalTaxValue = TryParse.Return2DecimalFromText(item.total_tax.Replace(',', '.')),
                    UnitId = itemModel.UnitId,
                    Modelnr = itemModel.ItemNumber.ToString() ?? "",
                    TaxId = itemModel.TaxId,
                    TaxPercent = 1,
                    ItemNumber = itemModel.ItemNumber,
                    Kommentar = comment
                });

            }

            // Customers are matched only by billing email; a missing email is looked up as "".
            CustomerModel? customer = await _getData.CustomerByEmailAsync(order.billing.email ?? "");

            if (customer?.Id > 0)//exists customer
            {
                var cModel = UpdateDBCustomerModel(order.billing, order.shipping, customer);
                await _updateData.CustomerAsync(cModel);
                // Reloads the customer after the update so the order is saved with the stored
                // values.
                customer = await _getData.CustomerByEmailAsync(order.billing.email ?? "");
            }
            else//Not exists customer
            {
                var crModel = WPCustomerToCustomerModel(order.billing, order.shipping);

                customer = await _addData.CustomerAsync(crModel);
            }

            // Any payment method other than "cod" is treated as already paid in the shop.
            bool isOrderPayedInWP = order.payment_method != "cod";

            // Stored reference in the form "id|yyyy-MM-ddTHH:mm:ss|customer note".
            string ordeId = order.id + "|" + order.date_created.ToString("yyyy-MM-ddTHH:mm:ss") + "|" + order.customer_note;

            // Dots are turned into commas before parsing, so a total of "149.50" is passed as
            // "149,50".
            decimal dankort = TryParse.ReturnDecimalFromText(order.total.Replace('.', ','));
            if (await dBConnection.SaveOrder(0, dankort, customer, lines, ordeId, "Online order", 0, false, isOrderPayedInWP) == 0)
                throw new InvalidOperationException("Order " + order.id + " was not saved.");

            if (isOrderPayedInWP)
            {
                // A receipt is written only when an active payment named "WebShop" exists;
                // otherwise only the order is saved.
                int wpPayId = GlobalInfo.ActivePayments.FirstOrDefault(x => x.Name == "WebShop")?.Id ?? 0;

                if (wpPayId > 0)
                {
                    // Formatting and reparsing the current time drops the fractions of a second.
                    DateTime SaleDate = DateTime.ParseExact(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "yyyy-MM-dd HH:mm:ss", null);
                    await dBConnection.SaveRecept(0, dankort, customer, lines.ToList(), 0, false, "", wpPayId, "", "", SaleDate, "", false);
                }
            }
        }

        /// <summary>
        /// Maps billing data to a new customer; shipping details go into Comment on a single line,
        /// joined by spaces, and only when the shipping address_1 is set.
        /// </summary>
        private CustomerModel WPCustomerToCustomerModel(WP_BillingModel wpCustomer, WP_ShippingModel shippingModel)
        {
            var customer = new CustomerModel();

            customer.Name = wpCustomer.first_name + " " + wpCustomer.last_name;
            customer.Address = wpCustomer.address_1 + " " + wpCustomer.address_2;
            customer.City = wpCustomer.city ?? "";
            customer.PostalCode = wpCustomer.postcode ?? "";
            customer.Email = wpCustomer.email ?? "";
            customer.PhoneNo = wpCustomer.phone ?? "";

            if (!String.IsNullOrEmpty(shippingModel.address_1))
            {
                customer.Comment = shippingModel.first_name + " " + shippingModel.last_name + " " + shippingModel.address_1 + " " + shippingModel.address_2 + " " + shippingModel.city + " " + shippingModel.postcode;
            }
            return customer;
        }

        /// <summary>
        /// Returns a new model that carries the Id and CustomerId and sets only the fields that
        /// differ from the stored customer; unchanged fields keep their defaults, and Email is not
        /// copied.
        /// </summary>
        private CustomerModel UpdateDBCustomerModel(WP_BillingModel billingModel, WP_ShippingModel shippingModel, CustomerModel customerModel)
        {
            var customer = new CustomerModel();

            customer.Id = customerModel.Id;
            customer.CustomerId = customerModel.CustomerId;
            customer.IsActive = true;

            if (customerModel.Name != billingModel.first_name + " " + billingModel.last_name) customer.Name = billingModel.first_name + " " + billingModel.last_name;
            if (customerModel.Address != billingModel.address_1 + " " + billingModel.address_2) customer.Address = billingModel.address_1 + " " + billingModel.address_2;
            if (customerModel.City != (billingModel.city ?? "")) customer.City = billingModel.city ?? "";
            if (customerModel.PostalCode !=(billingModel.postcode ?? "")) customer.PostalCode = billingModel.postcode ?? "";
            if (customerModel.PhoneNo != (billingModel.phone ?? "")) customer.PhoneNo = billingModel.phone ?? "";

            // Unlike WPCustomerToCustomerModel, the shipping comment here is split over several
            // lines with Environment.NewLine.
            if (!String.IsNullOrEmpty((shippingModel.address_1))) customer.Comment = shippingModel.first_name + " " + shippingModel.last_name + System.Environment.NewLine + 
                    shippingModel.address_1 + System.Environment.NewLine + 
                    shippingModel.address_2 + System.Environment.NewLine + 
                    shippingModel.city + " " + shippingModel.postcode;

            return customer;
        }
    }
}
