/*
 * Stages images on FTP so WooCommerce can reach them over HTTP, and removes images afterwards. An
 * upload writes a uniquely named file into the configured FTP folder. It returns a WP_ImageModel
 * whose src is the same file name under the HTTP image URL. DeleteImageFromFtp later finds the
 * staged file again from that src by file name only. DeleteWordPressImages removes media items
 * through the WordPress REST API using a user name and application password. Each new instance
 * first tries to create the FTP folder.
 */
using Pos_dk.Helper;
using Pos_dk.Models.WordPress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Pos_dk.Services.WordPress_3_0
{
    internal class WooCommerceApiCore
    {
        private readonly HttpClient _clientWooCommerce;
        /// <summary>
        /// Authenticates with the WordPress user name and application password, and is used only
        /// for media deletion under WpApiBaseUrl.
        /// </summary>
        private readonly HttpClient _clientWordPress;

        public WooCommerceApiCore()
        {
            // Encode your API key and secret
            var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WcApiKey}:{GlobalInfo.WordPressInfo.WcApiSecret}"));

            // Initialize HttpClient with default headers
            _clientWooCommerce = new HttpClient();
            _clientWooCommerce.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);


            var authTokenWp = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WpUserName}:{GlobalInfo.WordPressInfo.WpApplicationPassword}"));

            // Initialize HttpClient with default headers
            _clientWordPress = new HttpClient();
            _clientWordPress.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authTokenWp);

            // This is a blocking FTP call made on every construction. WooCommerceApiProduct
            // creates one instance itself and a second through its WooCommerceApiCategory, so that
            // constructor issues two directory requests.
            CreateFtpImageDirectoryIfNotExists();
        }


        /// <summary>
        /// Returns null for an empty array or any failure; a null array throws inside the try and
        /// is caught the same way. The name looks like "category_&lt;guid&gt;.png" or
        /// "item_&lt;guid&gt;.png", so concurrent uploads never share a file. The .png extension is
        /// used whatever the real image format is.
        /// </summary>
        internal async Task<WP_ImageModel> UploadImageToFTP(byte[] fileContents, string alt, string type)
        {

            try
            {
                if (fileContents.Length == 0)
                {
                    return null;
                }

                // The file name is appended directly to both URLs. Both must therefore end with a
                // separator and point at the same folder for src to resolve to the uploaded file.
                string ftpServerUrl = GlobalInfo.WordPressInfo.FTPImageUrl;
                string httpServerUrl = GlobalInfo.WordPressInfo.HttpImageUrl;

                string fileName = (type + "_" + Guid.NewGuid() + ".png");
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl + fileName);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(GlobalInfo.WordPressInfo.FtpUsername, GlobalInfo.WordPressInfo.FtpPassword);
                request.ContentLength = fileContents.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    await requestStream.WriteAsync(fileContents, 0, fileContents.Length);
                }

                return new WP_ImageModel
                {
                    src = httpServerUrl + fileName,
                    alt = alt,
                    name = ""
                };
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UploadImageToFTP", "WooCommerceApiCore", ex.Message);
                Console.WriteLine("Error occurred while uploading files: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Null entries, left by failed uploads, are skipped. A single try wraps the loop, so the
        /// first failing deletion stops the rest and is only logged.
        /// </summary>
        internal async Task DeleteImageFromFtp(List<WP_ImageModel> ftpUris)
        {
            if (ftpUris.Count == 0)
            {
                return;
            }


            string ftpServerUrl = GlobalInfo.WordPressInfo.FTPImageUrl;
            try
            {
                foreach (var ftpUri in ftpUris)
                {
                    if (ftpUri == null)
                    {
                        continue;
                    }
                    // Only the file name is taken from the HTTP src. For example, a src ending in
                    // item_x.png deletes item_x.png under FTPImageUrl.
                    var fn = Path.GetFileName(ftpUri.src);
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl + fn);
                    request.Method = WebRequestMethods.Ftp.DeleteFile;
                    request.Credentials = new NetworkCredential(GlobalInfo.WordPressInfo.FtpUsername, GlobalInfo.WordPressInfo.FtpPassword);
                    using (FtpWebResponse response = (FtpWebResponse)await request.GetResponseAsync())
                    {
                        Console.WriteLine($"Delete status: {response.StatusDescription}");
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DeleteImageFromFtp", "WooCommerceApiCore", ex.Message);
            }
        }

        /// <summary>
        /// A null or empty list does nothing. Each id is deleted with force=true in its own try
        /// block, so one failure does not stop the others.
        /// </summary>
        internal async Task DeleteWordPressImages(List<int> oldImageIds)
        {
            if (oldImageIds?.Count > 0)
            {
                foreach (var imageId in oldImageIds)
                {
                    try
                    {
                        var request = new HttpRequestMessage(HttpMethod.Delete, $"{GlobalInfo.WordPressInfo.WpApiBaseUrl}media/{imageId}?force=true");
                        var response = await _clientWordPress.SendAsync(request);
                        if (response.IsSuccessStatusCode)
                        {
                            Console.WriteLine($"Image {imageId} deleted successfully.");
                        }
                        else
                        {
                            var responseContent = await response.Content.ReadAsStringAsync();
                            Console.WriteLine($"Failed to delete image {imageId} . Response: " + responseContent);
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalInfo.WriteLog("DeleteWordPressImages", "WooCommerceApiCore", e.Message);
                    }
                }
            }
        }

        internal void CreateFtpImageDirectoryIfNotExists()
        {
            try
            {
                // Removes the trailing character from FTPImageUrl, so a URL ending in images/
                // creates the folder images.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(GlobalInfo.WordPressInfo.FTPImageUrl.Substring(0, GlobalInfo.WordPressInfo.FTPImageUrl.Length - 1));
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.Credentials = new NetworkCredential(GlobalInfo.WordPressInfo.FtpUsername, GlobalInfo.WordPressInfo.FtpPassword);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    Console.WriteLine($"Directory created successfully. Status: {response.StatusDescription}");
                }
            }
            catch (WebException ex)
            {
                // A 550 ActionNotTakenFileUnavailable reply is taken as the folder already
                // existing and is not reported. Other WebExceptions are printed, and exceptions of
                // any other type reach the constructor's caller.
                var response = (FtpWebResponse)ex.Response;
                if (response?.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
        }



    }
}
