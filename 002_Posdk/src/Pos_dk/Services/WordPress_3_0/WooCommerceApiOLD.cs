/*
 * Keeps the shop's product categories in step with the local product groups, and creates or
 * updates shop products from local items, over the WooCommerce REST API with Basic authentication.
 * Creating an instance starts a background loop. On each pass it pushes every group as a category,
 * matched through a slug holding the group Id, then deletes every shop category whose slug matches
 * no group. Pictures are first written over FTP under a fresh GUID file name and handed to the API
 * as a public URL. The FTP copy is removed after a create or update call, and media ids read from a
 * category before an update are deleted afterwards. Most failures are only written to the console or
 * swallowed, so callers usually get null, an empty list or nothing instead of an exception.
 */
using Dapper;
using Pos_dk.Models;
using Pos_dk.Models.WordPress;
using Pos_dk.Repository;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Text;
using System.Windows.Controls;
using System;
using File = System.IO.File;
using Pos_dk.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Pos_dk.Services.WordPress_3_0
{
    class WooCommerceApiOLD
    {

        /// <summary>
        /// Converts item bitmaps into the byte arrays that UploadFiles sends over FTP.
        /// </summary>
        GlobalFunctions gf;
        /// <summary>
        /// Source of the local product groups read at the start of each category sync pass.
        /// </summary>
        GetData getData;
        /// <summary>
        /// Shared client carrying the Basic header set in the constructor. UpdateCategory and the
        /// image lookup and delete helpers use it, while the other calls build their own HttpClient
        /// with the same header.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Runs UploadCategories; its CancellationPending flag is the only exit condition of that
        /// loop.
        /// </summary>
        private BackgroundWorker backgroundWorkerCategory;
        /// <summary>
        /// FTP login used for both uploading and deleting picture files.
        /// </summary>
        private string ftpUsername = "shop-ftp-user";
        private string ftpPassword = "<FTP_PASSWORD>";

        private string consumerKey = "<WOOCOMMERCE_CONSUMER_KEY>";
        private string consumerSecret = "<WOOCOMMERCE_CONSUMER_SECRET>";
        /// <summary>
        /// Every request path below is appended directly to this value, for example
        /// products/categories or products?sku=; media deletes go to the wp/v2 route beside it.
        /// </summary>
        private string baseUrl = "https://shop.example/webshop/wp-json/wc/v3/";
        /// <summary>
        /// Filled by the constructor and reused for the Authorization header of every client in
        /// this class.
        /// </summary>
        private string base64Credentials = "";
        /// <summary>
        /// The order matters: the credentials string must exist before any header is built, and
        /// getData must be ready before the worker starts, because RunWorkerAsync begins
        /// UploadCategories on a pool thread at once.
        /// </summary>
        public WooCommerceApiOLD()
        {
            gf = new GlobalFunctions();
            // Basic authentication value: the ASCII bytes of key, colon and secret, encoded as
            // Base64.
            base64Credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(consumerKey + ":" + consumerSecret));
           
            _client = new HttpClient();
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
            getData = new GetData();
            
            backgroundWorkerCategory = new BackgroundWorker();
            backgroundWorkerCategory.DoWork += UploadCategories;
            // Starting the worker here means that merely creating the object begins syncing
            // categories.
            backgroundWorkerCategory.RunWorkerAsync();
        }
        /// <summary>
        /// A picture is uploaded for every group on every pass, even when the category already
        /// exists and nothing about it changed.
        /// </summary>
        public async void UploadCategories(object sender, DoWorkEventArgs e)
        {
            while (!backgroundWorkerCategory.CancellationPending)
            {
                try
                {
                List<WP_DB_GroupsModel> categories = await getData.WordPress_GroupAsync();              
                foreach (var category in categories)
                {
                    // Null here means the lookup did not return exactly one category, which sends
                    // the group down the create path.
                    WP_CategoryModel responsCategory = await GetCategoryBySku(category.Id);
                    // Uploaded before the branch so both create and update can attach it. If the
                    // group has no picture bytes, the upload fails inside UploadFile and image is
                    // null.
                    WP_ImageModel image = await UploadFile(category.Image, "");

                    if (responsCategory == null)
                    {
                        await CreateCategory(category, image);                       
                    }
                    else
                    {
                        // The old media ids are read before the update, since afterwards the
                        // category would report the new picture. Deleting them only after the
                        // update keeps the category from pointing at a removed image. Example:
                        // category 12 shows media 40, the update attaches a new upload, then media
                        // 40 is deleted.
                        List<int> oldimages = await GetCategoryImages(responsCategory.id);
                        await UpdateCategory(category, image);
                        if (image != null)
                        {
                            await DeleteFileFromFtp(new List<WP_ImageModel> { image });
                        }
                        await DeleteWordPressImages(oldimages);
                    }
                }




                // Removal pass: shop categories are compared against the same group list fetched
                // at the top of this pass.
                List<WP_CategoryModel> wpCategories = await GetCategories();
                if (wpCategories != null)
                {
                    foreach (var wpCategory in wpCategories)
                    {
                        // Slugs are written from group Ids in ConvertVareGruppeToCategory, so each
                        // slug is turned back into a number to compare with the groups.
                        bool match = categories.Any(x => x.Id == TryParse.ReturnIntFromText(wpCategory.slug));
                        if (!match) // Category is not present in the current categories list
                        {
                            // Image ids are collected before the category is deleted, because the
                            // lookup needs the category to still exist.
                            List<int> oldimages = await GetCategoryImages(wpCategory.id);
                            await DeleteCategory(wpCategory.id);
                            await DeleteWordPressImages(oldimages);
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error occurred while syncing categories: " + ex.Message);
                }
                // Blocks the worker thread for 60 seconds between passes; a pending cancellation
                // is only noticed after this pause.
                System.Threading.Thread.Sleep(60000);
            }
        }
        /// <summary>
        /// Posts a new category built from the group, with the uploaded picture attached.
        /// Non-success responses are only logged and exceptions are swallowed, so the caller cannot
        /// tell whether the category was created.
        /// </summary>
        public async Task CreateCategory(WP_DB_GroupsModel categoryModel, WP_ImageModel image)
        {
            try
            {
                string apiUrl = baseUrl+ "products/categories";
                WP_CategoryModel category = ConvertVareGruppeToCategory(categoryModel);
                category.image = image;
                
                string jsonBody = JsonConvert.SerializeObject(category);

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(apiUrl, content);

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Product created successfully. Response: " + await response.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Failed to create product. Response: " + errorResponse);
                    }
                }
                // The FTP copy is removed after the POST whether or not the shop accepted it; a
                // null image means nothing was uploaded and nothing is deleted.
                if (image != null)
                {
                    List<WP_ImageModel> imagesToDelete = new List<WP_ImageModel>();
                    imagesToDelete.Add(image);
                    await DeleteFileFromFtp(imagesToDelete);
                }
            }
            catch(Exception ex)
            { }
        }
        /// <summary>
        /// Looks the category up again by group Id and only sends the PUT when exactly one match
        /// comes back. Unlike CreateCategory it has no try block, so network errors reach the
        /// caller.
        /// </summary>
        public async Task UpdateCategory(WP_DB_GroupsModel categoryModel, WP_ImageModel image)
        {
            WP_CategoryModel existingCategory = await GetCategoryBySku(categoryModel.Id);
            if (existingCategory != null)
            {
                WP_CategoryModel category = ConvertVareGruppeToCategory(categoryModel);
                category.image = image;

                string jsonBody = JsonConvert.SerializeObject(category);
                var content1 = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                // The PUT targets the shop's own category id, not the group Id held in the slug.
                HttpResponseMessage response = await _client.PutAsync($"{baseUrl}products/categories/{existingCategory.id}", content1);

                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Product updated successfully. Response: " + await response.Content.ReadAsStringAsync());
                }
                else
                {
                    string errorResponse = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Failed to update product. Response: " + errorResponse);
                }
            }
        }
        /// <summary>
        /// Deletes by the shop's category id; the outcome is only written to the console.
        /// </summary>
        public async Task DeleteCategory(int id)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                var response = await client.DeleteAsync(baseUrl + "products/categories/" + id + "?force=true");

                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Product updated successfully. Response: " + await response.Content.ReadAsStringAsync());
                }
                else
                {
                    string errorResponse = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Failed to update product. Response: " + errorResponse);
                }
            }
        }

        /// <summary>
        /// Pictures are uploaded first so their public URLs can go into the product body. The item
        /// Id becomes the SKU, which GetProductBySku later searches on.
        /// </summary>
        public async Task CreateItem(ItemModel item, List<ItemImageModel> itemImages)
        {         
            string apiUrl = baseUrl + "products";
            // If an upload fails part-way, only the pictures uploaded before the failure end up
            // attached to the product.
            List<WP_ImageModel> imageUrls = await UploadFiles(itemImages, item.Modelnr);




            WP_CategoryModel category = await GetCategoryBySku(item.SelectedGroup.Id);

            // Beskrivelse fills both the long and the short description; unlike
            // ConvertItemToWPProduct, there is no fallback to Modelnr when it is null.
            WP_ProductModel product = new WP_ProductModel
            {
                name = item.Modelnr,
                type = "simple",
                regular_price = item.Price,           
                description = item.Beskrivelse, 
                short_description = item.Beskrivelse,            
                sku = item.Id.ToString(),
                images = imageUrls,
                categories = category == null ? null : new List<object> { new { id = category.id } },
            };

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                var content = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(apiUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Product created successfully");
                    Console.WriteLine("Response: " + responseBody);
                }
                else
                {
                    Console.WriteLine("Failed to create product");
                    var errorResponseBody = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("Response: " + errorResponseBody);
                }
            }
            // Removes the temporary FTP files once the POST has returned, whatever its status.
            await DeleteFileFromFtp(imageUrls);
        }
        /// <summary>
        /// Finds the product by item Id and, when exactly one is found, PUTs a product body built
        /// from the item and its uploaded pictures to its shop id.
        /// </summary>
        public async Task UpdateItem(ItemModel item, List<ItemImageModel> itemImages)
        {
            WP_ProductModel product = await GetProductBySku(item.Id);
            if (product != null)
            {
                WP_ProductModel updatedProduct = ConvertItemToWPProduct(item);
                updatedProduct.images = await UploadFiles(itemImages, item.Modelnr);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                    var content = new StringContent(JsonConvert.SerializeObject(updatedProduct), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PutAsync($"{baseUrl}products/{product.id}", content);

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Product updated successfully. Response: " + await response.Content.ReadAsStringAsync());
                    }
                    else
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Failed to update product. Response: " + errorResponse);
                    }
                }
                await DeleteFileFromFtp(updatedProduct.images);
            }
        }
        /// <summary>
        /// Returns a product only when the SKU query yields exactly one; zero, several or a failed
        /// status all give null. Exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<WP_ProductModel> GetProductBySku(int itemId)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                var response = await client.GetAsync($"{baseUrl}products?sku={itemId}");
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    List<WP_ProductModel> products = JsonConvert.DeserializeObject<List<WP_ProductModel>>(responseBody);

                    if (products.Count == 1)
                    {

                        WP_ProductModel product = products.FirstOrDefault();

                        return product;
                    }                   
                }
                return null;
            }
        }
        /// <summary>
        /// Same single-match rule as GetProductBySku, but every exception is swallowed and turned
        /// into null. The ?. covers a body that deserializes to null.
        /// </summary>
        public async Task<WP_CategoryModel> GetCategoryBySku(int groupId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                    var response = await client.GetAsync($"{baseUrl}products/categories?slug={groupId}");
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        List<WP_CategoryModel> products = JsonConvert.DeserializeObject<List<WP_CategoryModel>>(responseBody);

                        if (products?.Count == 1)
                        {                        
                            return products.FirstOrDefault();
                        }
                    }
                }
            }catch(Exception ex)
            { }
            return null;
        }
        /// <summary>
        /// One GET of the category list. UploadCategories treats null, which comes from a failed
        /// status or an exception, as a reason to skip the removal pass.
        /// </summary>
        public async Task<List<WP_CategoryModel>> GetCategories()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64Credentials);
                    var response = await client.GetAsync($"{baseUrl}products/categories");
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<WP_CategoryModel>>(responseBody);                       
                    }
                }
            }
            catch (Exception ex)
            { }
            return null;
        }
        /// <summary>
        /// Each image gets a new GUID .png name, is written over FTP from its bitmap bytes, and is
        /// returned as the matching public HTTP URL with the given alt text. Uploads run one after
        /// another; on the first exception the loop stops and the list holds only the images done
        /// so far. For example, three images with the second one failing yield a single entry.
        /// </summary>
        private async Task<List<WP_ImageModel>> UploadFiles(List<ItemImageModel> itemImages, string alt)
        {
            List<WP_ImageModel> imageUrls = new List<WP_ImageModel>();
            try
            {




                string ftpServerUrl = "ftp://ftp.shop.example:21/webshop/wp-includes/images/";
                string httpServerUrl = "https://shop.example/webshop/wp-includes/images/";
                string fileName = "";

                foreach (var item in itemImages)
                {

                    // A fresh GUID per file keeps uploads from overwriting each other and lets
                    // DeleteFileFromFtp find each file by name later.
                    fileName = Guid.NewGuid().ToString() + ".png";
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl + fileName);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
                    byte[] fileContents = gf.GetByteFromBitmapImage(item.Image);


                    request.ContentLength = fileContents.Length;

                    using (Stream requestStream = request.GetRequestStream())
                    {
                        await requestStream.WriteAsync(fileContents, 0, fileContents.Length);
                    }

                    imageUrls.Add(new WP_ImageModel
                    {
                        src = httpServerUrl + fileName,
                        alt = alt
                    });
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while uploading files: " + ex.Message);
            }
            return imageUrls;
        }
        /// <summary>
        /// Single-picture version of UploadFiles, used for categories. It returns null on any
        /// failure, including null bytes, whose Length access throws inside the try block.
        /// </summary>
        private async Task<WP_ImageModel> UploadFile(byte[] fileContents, string alt)
        {
            try
            {
                string ftpServerUrl = "ftp://ftp.shop.example:21/webshop/wp-includes/images/";
                string httpServerUrl = "https://shop.example/webshop/wp-includes/images/";
                string fileName = "";
                fileName = Guid.NewGuid().ToString() + ".png";
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl + fileName);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);
                request.ContentLength = fileContents.Length;

                // Write the file content to the FTP server
                using (Stream requestStream = request.GetRequestStream())
                {
                    await requestStream.WriteAsync(fileContents, 0, fileContents.Length);
                }
                return new WP_ImageModel
                {
                    src = httpServerUrl + fileName,
                    alt = alt
                };
              
               
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while uploading files: " + ex.Message);
            }
            return null;
           
        }
        /// <summary>
        /// Each FTP path is built from the file name at the end of the image URL; for example, an
        /// src ending in /images/abc.png deletes abc.png in the FTP folder. Files are removed one
        /// by one, and the first exception silently ends the loop, leaving the rest in place.
        /// </summary>
        private async Task DeleteFileFromFtp(List<WP_ImageModel> ftpUris)
        {
            string ftpServerUrl = "ftp://ftp.shop.example:21/webshop/wp-includes/images/";
            try
            {               
                foreach (WP_ImageModel imageModel in ftpUris)
                {
                    string fileName = System.IO.Path.GetFileName(imageModel.src);
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl+ fileName);
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                    using (FtpWebResponse response = await request.GetResponseAsync() as FtpWebResponse)
                    {
                        Console.WriteLine("Delete status: " + response.StatusDescription);
                    }
                }
            }
            catch(Exception ex)
            { }
        }
        /// <summary>
        /// Maps an item to a product body, falling back to Modelnr when Beskrivelse is null; sku is
        /// the item Id as text.
        /// </summary>
        private WP_ProductModel ConvertItemToWPProduct(ItemModel item)
        {
            var wpProduct = new WP_ProductModel
            {
                name = item.Modelnr,
                type = "simple",
                regular_price = item.Price,
                description = item.Beskrivelse ?? item.Modelnr,
                short_description = item.Beskrivelse ?? item.Modelnr,
                sku = item.Id.ToString() ?? ""
            };

            return wpProduct;
        }
        /// <summary>
        /// The slug carries the group Id as text. UploadCategories relies on this to match shop
        /// categories back to groups, so changing it changes which categories the removal pass
        /// deletes.
        /// </summary>
        private WP_CategoryModel ConvertVareGruppeToCategory(WP_DB_GroupsModel categoryModel)
        {

            WP_CategoryModel category = new WP_CategoryModel
            {
                name = categoryModel.Name,
                description = categoryModel.Description,
                slug = categoryModel.Id.ToString() ?? "",
            };

            return category;
        }
        /// <summary>
        /// Collects the media ids of a product's images. A failed status gives null, an exception
        /// gives an empty list, and a product without images also gives an empty list.
        /// </summary>
        private async Task<List<int>> GetProductImages(int id)
        {
            List<int> oldImageIds = new List<int>();
            try
            {
                HttpResponseMessage response = await _client.GetAsync($"{baseUrl}products/{id}");
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Failed to retrieve product. Response: " + await response.Content.ReadAsStringAsync());
                    return null;
                }


                var productModel = JsonConvert.DeserializeObject<WP_ProductModel>(await response.Content.ReadAsStringAsync());
                if (productModel.images != null)
                {
                    foreach (WP_ImageModel image in productModel.images)
                    {
                        oldImageIds.Add(image.id);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return oldImageIds;
        }
        /// <summary>
        /// Category counterpart of GetProductImages: the list holds at most one id, the category's
        /// single image. A failed status gives null and an unreadable body gives an empty list;
        /// DeleteWordPressImages accepts both.
        /// </summary>
        private async Task<List<int>> GetCategoryImages(int id)
        {
            List<int> oldImageIds = new List<int>();
            try
            {
                HttpResponseMessage response = await _client.GetAsync($"{baseUrl}products/categories/{id}");
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Failed to retrieve product. Response: " + await response.Content.ReadAsStringAsync());
                    return null;
                }


                var categoryModel= JsonConvert.DeserializeObject<WP_CategoryModel>(await response.Content.ReadAsStringAsync());
                if (categoryModel.image != null)
                {
                    oldImageIds.Add(categoryModel.image.id);

                }
            }
            catch (Exception ex)
            {
            }
            return oldImageIds;
        }
        /// <summary>
        /// Sends one DELETE per media id. Each call has its own try block, so one failing id does
        /// not stop the rest, and a null list does nothing.
        /// </summary>
        private async Task DeleteWordPressImages(List<int> oldImageIds)
        {
            if (oldImageIds != null)
            {
                foreach (int imageId in oldImageIds)
                {                   
                    try
                    {
                        HttpResponseMessage deleteResponse = await _client.DeleteAsync($"{baseUrl.Replace("wc/v3/", "wp/v2/")}media/{imageId}?force=true");
                        if (deleteResponse.IsSuccessStatusCode)
                        {
                            Console.WriteLine($"Image {imageId} deleted successfully.");
                        }
                        else
                        {
                            string errorResponse = await deleteResponse.Content.ReadAsStringAsync();
                            Console.WriteLine($"Failed to delete image {imageId} . Response: " + errorResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }
            }
            
           
        }
    }
}
