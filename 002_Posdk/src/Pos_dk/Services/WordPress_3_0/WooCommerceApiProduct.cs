/*
 * Pushes local items to WooCommerce as products on a dispatcher timer, only on the configured PC.
 * On each tick it skips items that have no category id or whose group has no matching category.
 * For the rest it uploads the item images to FTP and reads the ids of the product's current
 * images. It then creates or updates the product. On success it marks the item as sent and deletes
 * the old media, then removes the staged files. The product SKU is the item Id. It also offers a
 * SKU lookup and a bulk stock-status update across all products.
 */
namespace Pos_dk.Services.WordPress_3_0
{
    using Helper;
    using Models;
    using Models.WordPress;
    using Newtonsoft.Json;
    using Repository;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    internal class WooCommerceApiProduct
    {
        private UpdateData _updateData;
        private GetData _getData;
        /// <summary>
        /// Used only to check, by slug, that an item's group exists as a WooCommerce category.
        /// </summary>
        private WooCommerceApiCategory _category;
        private readonly HttpClient _client;
        private readonly WooCommerceApiCore _core;
        DispatcherTimer timer;
        /// <summary>
        /// Keeps ticks from overlapping while a previous async tick is still awaiting; see the same
        /// guard in WooCommerceApiCategory.
        /// </summary>
        private bool _isTickRunning;

        public WooCommerceApiProduct()
        {
            // Encode your API key and secret
            var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WcApiKey}:{GlobalInfo.WordPressInfo.WcApiSecret}"));

            // Initialize HttpClient with default headers
            _client = new HttpClient();
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            _core = new WooCommerceApiCore();
            _updateData = new UpdateData();
            _getData = new GetData();
            _category = new WooCommerceApiCategory();
        }

        public void StartProductWorker()
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Initialize and start the timer
                timer = new DispatcherTimer();
                // The interval comes from the same WpApiRunsInSeconds setting as the category
                // timer.
                timer.Interval = TimeSpan.FromSeconds(GlobalInfo.WordPressInfo.WpApiRunsInSeconds);
                timer.Tick += Timer_Tick;
                timer.Start();
            }));
        }
        private async void Timer_Tick(object sender, EventArgs e)
        {
            if (_isTickRunning)
            {
                return;
            }
            _isTickRunning = true;
            try
            {
                var items = await _getData.WordPress_ItemAsync();
                foreach (var itemModel in items)
                {
                    // Items without a category id are skipped and stay pending for a later tick.
                    if (itemModel.WordPressCategoryId == 0)
                    {
                        continue;
                    }

                    // The group must exist remotely under its slug, but the payload still uses
                    // itemModel.WordPressCategoryId, not category.id.
                    var category = await _category.GetCategoryBySlug(itemModel.GroupId);
                    if (category == null)
                    {
                        continue;
                    }

                    List<WP_ImageModel> ftpImageUrls = new List<WP_ImageModel>();
                    List<ImageModel> images = await _getData.ItemImageByItemIdAsync(itemModel.Id);
                    foreach (ImageModel item in images)
                    {
                        // A failed or empty upload adds a null entry. It is sent in the images
                        // list and skipped later by DeleteImageFromFtp.
                        ftpImageUrls.Add(await _core.UploadImageToFTP(item.Image, itemModel.Name, "item"));

                    }
                    List<int> oldImages = new List<int>();
                    if (itemModel.WordPressId > 0)
                    {
                        // Old image ids are read before the update, so they are the ones being
                        // replaced.
                        oldImages = await GetProductImages(itemModel.WordPressId);
                    }


                    int wordPressid = await CreateOrUpdateProduct(itemModel, ftpImageUrls);
                    if (wordPressid > 0)
                    {
                        await _updateData.WP_ItemWordPressIsSentAsync(itemModel.Id, wordPressid, true);
                        // GetProductImages returns null when its GET fails, hence the null-aware
                        // check.
                        if (oldImages?.Count > 0)
                        {
                            await _core.DeleteWordPressImages(oldImages);
                        }
                    }
                    // The staged files are removed whether or not the product call succeeded.
                    await _core.DeleteImageFromFtp(ftpImageUrls);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining items for this tick. It is only logged; no
                // dialog is shown here.
                GlobalInfo.WriteLog("Timer_Tick", "WooCommerceApiProduct", ex.Message);
            }
            finally
            {
                _isTickRunning = false;
            }
        }

        /// <summary>
        /// Unlike categories, there is no existence check. A WordPressId of 0 posts a new product,
        /// and any other value is PUT to that id. The returned product id is given back, or 0 on a
        /// failed status or exception.
        /// </summary>
        public async Task<int> CreateOrUpdateProduct(ItemLightModel itemModel, List<WP_ImageModel> images)
        {
            try
            {

                var product = ConvertItemToWPProduct(itemModel, images);
                var jsonContent = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");
                HttpResponseMessage response;
                if (itemModel.WordPressId == 0)
                {
                    response = await _client.PostAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products", jsonContent);


                }
                else
                {
                    response = await _client.PutAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/{itemModel.WordPressId}", jsonContent);
                }

                if (response.IsSuccessStatusCode)
                {
                    var wp_itemModel = JsonConvert.DeserializeObject<WP_ProductModel>(await response.Content.ReadAsStringAsync());
                    return wp_itemModel.id;
                }
                else
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to create product. Response: {responseContent}");
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("CreateOrUpdateProduct", "WooCommerceApiProduct", e.Message);
            }

            return 0;
        }

        /// <summary>
        /// SKU equals the item Id. A non-unique or missing match, a failed status, or another PC
        /// gives an empty model rather than null. Exceptions are not caught here.
        /// </summary>
        public async Task<WP_ProductModel> GetProductBySku(int itemId)
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return new WP_ProductModel();
            }

            var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products?sku={itemId}");
            if (response.IsSuccessStatusCode)
            {
                var product = JsonConvert.DeserializeObject<List<WP_ProductModel>>(await response.Content.ReadAsStringAsync());
                if (product.Count == 1)
                {
                    return product.FirstOrDefault();
                }
            }
            return new WP_ProductModel();
        }

        /// <summary>
        /// Walks the product pages from 1 and PUTs the given stock_status on each product. It
        /// returns true only after reaching an empty page with every update succeeding. For
        /// example, two full pages followed by an empty third page give true. The first failed
        /// request returns false, and products updated before it keep the new status.
        /// </summary>
        public async Task<bool> UpdateStockStatusForAllItems(string status)
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return false;
            }

            try
            {
                int page = 1;
                while (true)
                {
                    var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products?page={page}");
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
                    }

                    var products = JsonConvert.DeserializeObject<List<WP_ProductModel>>(await response.Content.ReadAsStringAsync());
                    if (products == null || products.Count == 0)
                    {
                        return true;
                    }

                    foreach (var product in products)
                    {
                        var jsonContent = new StringContent(JsonConvert.SerializeObject(new { id = product.id, stock_status = status }), Encoding.UTF8, "application/json");
                        response = await _client.PutAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/{product.id}", jsonContent);
                        if (!response.IsSuccessStatusCode) { return false; }
                    }
                    page++;
                }

            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("UpdateStockStatusForAllItems", "WooCommerceApiProduct", e.Message);
                // Exceptions are logged and shown in a modal dialog before false is returned.
                new View.MessageBoxCustom(e.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// The price is formatted with the invariant culture, so 12.5 becomes "12.5" on any PC
        /// culture. A null description falls back to the name. The status is "publish" when the
        /// item is shown in the web shop and "private" otherwise.
        /// </summary>
        private object ConvertItemToWPProduct(ItemLightModel item, List<WP_ImageModel> images)
        {
            return new
            {
                id = item.WordPressId,
                name = item.Name,
                type = "simple",
                regular_price = Convert.ToString(item.Price, System.Globalization.CultureInfo.InvariantCulture) ?? "",
                description = item.Description ?? item.Name,
                short_description = item.Description ?? item.Name,
                sku = item.Id.ToString() ?? "",
                categories = new List<object>
                {
                    new
                    {
                        id = item.WordPressCategoryId
                    }
                },
                images = images,
                status = item.IsShowInWebShop ? "publish" : "private",
            };
        }

        /// <summary>
        /// Collects every image id of an existing product. A failed status returns null. An
        /// exception returns the ids collected so far.
        /// </summary>
        private async Task<List<int>> GetProductImages(int id)
        {
            List<int> oldImageIds = new List<int>();
            try
            {
                var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/{id}");
                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to retrieve product. Response: {responseContent}");
                    return null;
                }

                var product = Newtonsoft.Json.JsonConvert.DeserializeObject<WP_ProductModel>(await response.Content.ReadAsStringAsync());
                if (product.images != null)
                {
                    foreach (var img in product.images)
                    {
                        oldImageIds.Add(img.id);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetProductImages", "WooCommerceApiProduct", e.Message);
            }


            return oldImageIds;
        }
    }
}
