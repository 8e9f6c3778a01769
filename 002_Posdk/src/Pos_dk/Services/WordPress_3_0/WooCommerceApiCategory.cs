/*
 * Pushes locally stored product groups to WooCommerce as product categories. The sync runs on a
 * dispatcher timer, and only on the PC whose ComputerId matches the configured PcId. On each tick
 * it reads pending groups and uploads each group's image to FTP. It then reads the ids of the
 * images the existing category currently has, and creates or updates the category. On success it
 * marks the group as sent with the returned WooCommerce id and deletes the old media. The staged
 * FTP file is then removed. A group is tied to its category by using the group Id as the category
 * slug.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.WordPress;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Pos_dk.Services.WordPress_3_0
{
    internal class WooCommerceApiCategory
    {
        private UpdateData _updateData;
        private GetData _getData;
        /// <summary>
        /// Carries a Basic auth header built from the WooCommerce key and secret. Every category
        /// request in this class goes through it. The credentials are read once, in the
        /// constructor.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Stages images on FTP and deletes WordPress media for the tick handler.
        /// </summary>
        private readonly WooCommerceApiCore _core;
        DispatcherTimer timer;
        /// <summary>
        /// Timer_Tick is async void, so the DispatcherTimer can fire again while a previous tick is
        /// still awaiting network calls. This flag makes such overlapping ticks return at once.
        /// </summary>
        private bool _isSyncRunning;

        public WooCommerceApiCategory()
        {
            _client = new HttpClient();
            _core = new WooCommerceApiCore();

            // Encode your API key and secret
            var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WcApiKey}:{GlobalInfo.WordPressInfo.WcApiSecret}"));

            // Initialize HttpClient with default headers

            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            _updateData = new UpdateData();
            _getData = new GetData();
        }

        public void StartCategoryWorker()
        {
            // Only the configured PC runs the sync, so on any other PC no timer is ever created.
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return;
            }

            // The timer is created through the application dispatcher, so Tick runs on the UI
            // thread and the catch block can show a dialog. A WpApiRunsInSeconds of 30 gives a
            // tick every 30 seconds.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Initialize and start the timer
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(GlobalInfo.WordPressInfo.WpApiRunsInSeconds);
                timer.Tick += Timer_Tick;
                timer.Start();
            }));
        }
        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Tick runs on the dispatcher thread, and the awaits below resume there, so the flag
            // is read and written on one thread.
            if (_isSyncRunning)
            {
                return;
            }
            _isSyncRunning = true;
            try
            {
                var categories = await _getData.WordPress_GroupAsync();
                foreach (var category in categories)
                {
                    // Returns null when the group has no image bytes or the upload fails. A null
                    // image is then sent with the category.
                    var ftpImage = await _core.UploadImageToFTP(category.Image, "", "category");
                    List<int> oldImages = new List<int>();
                    // Old image ids are read before the update, so they still refer to the image
                    // that is about to be replaced.
                    if (category.WordPressId > 0)
                    {
                        oldImages = await GetCategoryImages(category.WordPressId);
                    }

                    int wordPressid = await CreateOrUpdateCategory(category, ftpImage);
                    if (wordPressid > 0)
                    {
                        // The group is marked as sent and its old media deleted only when the
                        // create or update returned an id. A failed call leaves the group pending
                        // for the next tick and keeps its current image.
                        await _updateData.WP_GroupWordPressIsSentAsync(category.Id, wordPressid, true);
                        await _core.DeleteWordPressImages(oldImages);
                    }
                    // The staged FTP copy is deleted whether or not the category call succeeded. A
                    // null ftpImage is skipped by DeleteImageFromFtp.
                    var items = new List<WP_ImageModel>();
                    items.Add(ftpImage);
                    await _core.DeleteImageFromFtp(items);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Timer_Tick", "WooCommerceApiCategory", ex.Message);
                // An exception stops the remaining groups for this tick. The flag stays true while
                // this modal dialog is open, so ticks that fire meanwhile return at once.
                new View.MessageBoxCustom("Error: " + ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                _isSyncRunning = false;
            }
        }

        /// <summary>
        /// Uses PUT only when the group already has a WordPressId and a slug lookup finds exactly
        /// one category; otherwise it uses POST. For example, if WordPressId is 15 but the category
        /// no longer exists remotely, the lookup returns null, a new category is posted, and its
        /// new id is returned for storing. Failures and exceptions give 0.
        /// </summary>
        public async Task<int> CreateOrUpdateCategory(WP_DB_GroupsModel categoryModel, WP_ImageModel image)
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return 0;
            }
            try
            {
                var category = ConvertVareGruppeToCategory(categoryModel);
                category.image = image;
                var jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(category), Encoding.UTF8, "application/json");
                HttpResponseMessage response;
                // Because of the && short-circuit, the slug lookup is made only for groups that
                // already have an id.
                if (categoryModel.WordPressId > 0 && await GetCategoryBySlug(categoryModel.Id) != null)
                {
                    response = await _client.PutAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories/{categoryModel.WordPressId}", jsonContent);
                }
                else
                {
                    response = await _client.PostAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories", jsonContent);
                }

                if (response.IsSuccessStatusCode)
                {
                    // The id of the created or updated category is read from the response body.
                    var wp_categoryModel = Newtonsoft.Json.JsonConvert.DeserializeObject<WP_CategoryModel>(await response.Content.ReadAsStringAsync());
                    return wp_categoryModel.id;
                }
                else
                {
                    var category_name = categoryModel.Name;
                    var responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to create category:{category_name}, Response: {responseContent}");
                }

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateOrUpdateCategory", "WooCommerceApiCategory", ex.Message);
                Console.WriteLine(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Deletes the category with force=true. A failed status is only written to the console,
        /// and an exception is only logged; neither reaches the caller.
        /// </summary>
        public async Task DeleteCategory(int id)
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return;
            }

            try
            {
                var delResponse = await _client.DeleteAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories/{id}?force=true");
                if (delResponse.IsSuccessStatusCode)
                {
                    var responseContent = await delResponse.Content.ReadAsStringAsync();
                    Console.WriteLine($"Product updated successfully. Response: {responseContent}");
                }
                else
                {
                    var responseContent = await delResponse.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to update product. Response: {responseContent}");
                }

            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("DeleteCategory", "WooCommerceApiCategory", e.Message);
            }
        }

        /// <summary>
        /// Looks the category up by slug, which is the group Id as text. Only an exactly-one match
        /// is returned. Zero or several matches, a failed status, or an exception all give null.
        /// </summary>
        public async Task<WP_CategoryModel> GetCategoryBySlug(int groupId)
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return new WP_CategoryModel();
            }


            try
            {
                // The group id is the slug because ConvertVareGruppeToCategory sets slug from
                // categoryModel.Id.
                var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories?slug={groupId}");
                if (response.IsSuccessStatusCode)
                {
                    var product = Newtonsoft.Json.JsonConvert.DeserializeObject<List<WP_CategoryModel>>(await response.Content.ReadAsStringAsync());
                    if (product?.Count == 1)
                    {
                        return product.FirstOrDefault();
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetCategoryBySlug", "WooCommerceApiCategory", e.Message);
            }
            return null;
        }

        /// <summary>
        /// No page or per_page parameter is sent, so the result holds only what the API returns for
        /// its default first page. On other PCs, failure or exception, the result is an empty list.
        /// </summary>
        public async Task<List<WP_CategoryModel>> GetCategories()
        {
            if (GlobalInfo.ComputerId != GlobalInfo.WordPressInfo.PcId)
            {
                return new List<WP_CategoryModel>();
            }
            try
            {
                var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories");
                if (response.IsSuccessStatusCode)
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<WP_CategoryModel>>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCategories", "WooCommerceApiCategory", ex.Message);
            }
            return new List<WP_CategoryModel>();
        }


        /// <summary>
        /// Maps a group to the category payload. For example, a group with Id 42 and WordPressId 0
        /// gives slug "42" and id 0.
        /// </summary>
        private WP_CategoryModel ConvertVareGruppeToCategory(WP_DB_GroupsModel categoryModel)
        {
            return new WP_CategoryModel()
            {
                id = categoryModel.WordPressId,
                name = categoryModel.Name,
                slug = categoryModel.Id.ToString() ?? "",
                display = "default",
                description = categoryModel.Description
            };
        }
        /// <summary>
        /// A category has at most one image, so the list holds zero or one id. A failed status
        /// returns null, which DeleteWordPressImages tolerates. An exception returns the list as
        /// collected so far.
        /// </summary>
        private async Task<List<int>> GetCategoryImages(int id)
        {
            List<int> oldImageIds = new List<int>();
            try
            {
                var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}products/categories/{id}");
                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to retrieve product. Response: {responseContent}");
                    return null;
                }
                var product = Newtonsoft.Json.JsonConvert.DeserializeObject<WP_CategoryModel>(await response.Content.ReadAsStringAsync());
                if (product.image != null)
                {
                    oldImageIds.Add(product.image.id);
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetCategoryImages", "WooCommerceApiCategory", e.Message);
            }

            return oldImageIds;
        }
    }
}
