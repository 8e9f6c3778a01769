/*
 * Backs up the shop's data folder to a shared drive through Microsoft Graph when the local
 * database backup file is newer than the cloud copy. UploadDataToCloud drives the flow: it picks
 * the local or server .bak file and gets an app-only token through the OAuth client-credentials
 * grant. It then has ShouldUploadAsync compare the file's write time with the cloud item's
 * lastModifiedDateTime. When an upload is due, it zips the whole data folder, creates the company
 * folder and sends the zip in chunks through an upload session. A fresh token is fetched before
 * each later step, and every request uses its own HttpClient. The upload icon in GlobalInfo is
 * shown while work runs and collapsed at the end; errors are logged rather than thrown to the
 * caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Pos_dk.Helper;
using System.Collections.Generic;
using System.Net.Http;

namespace Pos_dk.Services.BackUp
{
    public static class BackUpService
    {
        /// <summary>
        /// The tenant, client id and secret feed the token request; the .default scope asks for the
        /// application permissions already granted to that registration.
        /// </summary>
        private static readonly string tenantId = "YOUR_TENANT_ID";
        private static readonly string clientId = "YOUR_CLIENT_ID";
        private static readonly string clientSecret = "YOUR_CLIENT_SECRET";
        private static readonly string scope = "https://graph.microsoft.com/.default";
        /// <summary>
        /// This drive id goes into every Graph URL; ShouldUploadAsync and GetCloudLastModifiedAsync
        /// receive it as a parameter that UploadDataToCloud fills from this field.
        /// </summary>
        private static readonly string driveId = "YOUR_DRIVE_ID";

        private static readonly string tempDir = GlobalInfo.EvmeBexFolder;
        private static readonly string dataFolder = GlobalInfo.EvmeBexDataFolder;
        /// <summary>
        /// The zip is rebuilt at this fixed path on every upload.
        /// </summary>
        private static readonly string zipPath = Path.Combine(tempDir, "evmebexpos_data.zip");
        private static readonly string dalPath = @"C:\Windows\System32\dal.txt";


        public static async Task UploadDataToCloud()
        {
            try
            {
                GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", "Start UploadDataToCloud");
                // Matching the machine name ignores case, and the return comes before the icon is
                // shown, so nothing needs to be reset.
                if (Environment.MachineName.ToLower() == "devbox")
                {
                    return;
                }
                // Navn, CVR, Postnr and AppTitle are joined with underscores, and only Navn passes
                // through MakeValidFileName. A null CVR or Postnr short-circuits the ?. chain and
                // interpolates as empty text, leaving two underscores side by side.
                var folderName = $"{MakeValidFileName(GlobalInfo.CompanyInfo.Navn?.Trim())}_{GlobalInfo.CompanyInfo.CVR?.Trim()}_{GlobalInfo.CompanyInfo.Postnr?.Trim().Trim()}_{GlobalInfo.AppTitle}"; // Only uploading inside this folder
                // The cloud file name is the folder name with "_DataBackup.zip" appended, so
                // folder X holds X_DataBackup.zip.
                string cloudFileName = folderName + "_DataBackup.zip"; // Final cloud file
                var localBakFilePath = Path.Combine(dataFolder, "local_Pos_dk.bak");
                // Any Server value other than "local", in any case, switches to the server backup
                // file. Only this .bak file's time decides whether to upload, even though the zip
                // holds the whole folder.
                if (GlobalInfo.Server.ToLower() != "local")
                {
                    localBakFilePath = Path.Combine(dataFolder, "server_Pos_dk.bak");
                }

                // A missing backup ends the run before the icon is shown or any token is
                // requested.
                if (!File.Exists(localBakFilePath))
                {
                    GlobalInfo.WriteLog("UploadDataToCloud","BackUpService", $"Missing backup file: {localBakFilePath}");
                    return;
                }

                GlobalInfo.UploadBackUpIconVisibility = System.Windows.Visibility.Visible;

                // GetAccessTokenAsync logs its failures and returns null rather than throwing.
                var accessToken = await GetAccessTokenAsync();
                GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", $"GET accessToken");

                var shouldUpload = await ShouldUploadAsync(accessToken, driveId, folderName, cloudFileName, localBakFilePath);
                GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", "shouldUpload:" + shouldUpload.ToString());

                // If you decide to upload, zip then upload

                if (shouldUpload)
                {
                    GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", "zip start");

                    // The old zip must be removed because ZipFile.CreateFromDirectory throws
                    // IOException when the destination file already exists.
                    if (File.Exists(zipPath))
                        File.Delete(zipPath);

                    ZipFile.CreateFromDirectory(dataFolder, zipPath);

                    GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", $"zip completed");

                    // A new token is requested before each Graph step, so each step runs with a
                    // token issued just before it, even after a long zip.
                    var accessToken1 = await GetAccessTokenAsync();
                    // The folder is created first so the path in the session URL exists. A failure
                    // here is only logged or printed, and the upload is still attempted.
                    await EnsureFolderExistsAsync(accessToken1, folderName);

                    GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", $"EnsureFolderExistsAsync");

                    var accessToken2 = await GetAccessTokenAsync();
                    await UploadViaUploadSessionAsync(accessToken2, folderName, cloudFileName, zipPath);


                    GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService", $"Backup uploaded done: ✅ Backup uploaded via upload session as {cloudFileName} to SharePoint folder: {folderName}");
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed status from the cloud lookup or from session
                // creation, ends the run here with only its message logged.
                GlobalInfo.WriteLog("UploadDataToCloud", "BackUpService" , ex.Message);
            }
            // This runs after both the normal path and the catch, so the icon is hidden again; the
            // early returns inside the try skip it.
            GlobalInfo.UploadBackUpIconVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Posts the client-credentials form to the tenant's v2.0 token endpoint and reads
        /// access_token from the JSON reply; any HTTP error or missing property is logged and turns
        /// into null.
        /// </summary>
        private static async Task<string?> GetAccessTokenAsync()
        {
            try
            {
                using var http = new HttpClient();
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientId),
                    new KeyValuePair<string, string>("scope", scope),
                    new KeyValuePair<string, string>("client_secret", clientSecret),
                    new KeyValuePair<string, string>("grant_type", "client_credentials")
                });

                var url = $"https://login.microsoftonline.com/{tenantId}/oauth2/v2.0/token";
                var resp = await http.PostAsync(url, content);
                resp.EnsureSuccessStatusCode();
                using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
                return doc.RootElement.GetProperty("access_token").GetString();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetAccessTokenAsync", "BackUpService", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Creates the folder under the drive root with conflictBehavior "fail", so an existing
        /// folder returns a non-success status instead of a renamed copy. Every non-success status,
        /// not only 409, simply ends the method.
        /// </summary>
        private static async Task EnsureFolderExistsAsync(string accessToken, string folderName)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // An empty "folder" object is what marks the new item as a folder rather than a file.
            var body = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["name"] = folderName,
                ["folder"] = new Dictionary<string, object>(),
                ["@microsoft.graph.conflictBehavior"] = "fail"
            });

            var url = $"https://graph.microsoft.com/v1.0/drives/{driveId}/root/children";

            var req = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json")
            };

            try
            {
                var resp = await http.SendAsync(req);
                if (!resp.IsSuccessStatusCode)
                {
                    // 409 conflict (folder exists) or other message
                    Console.WriteLine($"ℹ️ Folder may already exist or failed to create. Status: {(int)resp.StatusCode}");
                    return;
                }
                Console.WriteLine($"📁 Folder '{folderName}' created.");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("EnsureFolderExistsAsync", "BackUpService", ex.Message);
                Console.WriteLine($"ℹ️ Folder '{folderName}' may already exist or failed to create. Error: {ex.Message}");
            }
        }
        /// <summary>
        /// Opens an upload session at the folder/file path with conflictBehavior "replace", so each
        /// run overwrites the previous zip, then PUTs the file to the returned uploadUrl in
        /// consecutive byte ranges.
        /// </summary>
        private static async Task UploadViaUploadSessionAsync(string accessToken, string folderName, string fileName, string filePath)
        {
            GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", $"start upload");
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", $"start upload");

            // 1) Create upload session
            var sessionBody = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["item"] = new Dictionary<string, object>
                {
                    ["@microsoft.graph.conflictBehavior"] = "replace"
                }
            });

            // Folder and file names are escaped one segment at a time, so the slash between them
            // stays a path separator; the colons mark Graph's path-addressed item syntax.
            var sessionUrl = $"https://graph.microsoft.com/v1.0/drives/{driveId}/root:/{Uri.EscapeDataString(folderName)}/{Uri.EscapeDataString(fileName)}:/createUploadSession";
            GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", $"start upload");

            var sessionResp = await http.PostAsync(sessionUrl, new StringContent(sessionBody, System.Text.Encoding.UTF8, "application/json"));

            GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", $"end upload");

            var sessionJson = await sessionResp.Content.ReadAsStringAsync();
            
            sessionResp.EnsureSuccessStatusCode();
            using var sessionDoc = JsonDocument.Parse(sessionJson);
            // GetProperty throws KeyNotFoundException when the reply has no uploadUrl, and the
            // caller's catch logs it.
            string? uploadUrl = sessionDoc.RootElement.GetProperty("uploadUrl").GetString();

            if (string.IsNullOrEmpty(uploadUrl))
                GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", "Upload session URL not returned.");

            // 2) Upload in chunks
            var file = new FileInfo(filePath);
            long fileSize = file.Length;
            // 5 MB is 5,242,880 bytes = 16 × 327,680, a whole number of 320 KiB units; upload
            // sessions require this for every chunk except the last.
            const int chunkSize = 5 * 1024 * 1024; // 5MB, must be multiple of 320KB

            using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            long offset = 0L;
            // One buffer is reused for every chunk, and ByteArrayContent sends only the first read
            // bytes of it.
            byte[] buffer = new byte[chunkSize];

            while (offset < fileSize)
            {
                // Each read asks for at most the bytes still left. A 12,582,912-byte zip goes as
                // two chunks of 5,242,880 bytes and a last chunk of 2,097,152 bytes.
                int read = await fs.ReadAsync(buffer, 0, (int)Math.Min(chunkSize, fileSize - offset));
                using var content = new ByteArrayContent(buffer, 0, read);
                // Content-Range uses inclusive ends and gives the total size, so the first chunk
                // in the example is sent as bytes 0-5242879/12582912.
                content.Headers.ContentRange = new ContentRangeHeaderValue(offset, offset + read - 1, fileSize);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                using var putReq = new HttpRequestMessage(HttpMethod.Put, uploadUrl)
                {
                    Content = content
                };

                var putResp = await http.SendAsync(putReq);
                var result = await putResp.Content.ReadAsStringAsync();

                // 202 Accepted for intermediate chunks, 200/201 for final
                if (!putResp.IsSuccessStatusCode && putResp.StatusCode != HttpStatusCode.Accepted)
                {
                    GlobalInfo.WriteLog("UploadViaUploadSessionAsync", "BackUpService", $"Upload failed at offset {offset}. Status {(int)putResp.StatusCode}: {result}");
                    throw new HttpRequestException($"Upload failed at offset {offset}. Status {(int)putResp.StatusCode}");
                }

                // The offset advances by the bytes actually read, so the next range starts right
                // after this one.
                offset += read;
            }
        }
        /// <summary>
        /// Replaces every character from Path.GetInvalidFileNameChars with an underscore, trims
        /// surrounding spaces and trailing dots, then cuts the result to 100 characters. For
        /// example, "A/B Shop. " becomes "A_B Shop. ", then "A_B Shop".
        /// </summary>
        private static string MakeValidFileName(string input)
        {
            // Replace invalid characters with safe ones
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // All invalid characters go into one character class, and Regex.Escape makes sure
            // characters such as the backslash are matched literally inside it.
            string pattern = "[" + Regex.Escape(new string(invalidChars)) + "]";
            string result = Regex.Replace(input, pattern, "_");

            // Also clean up the ending if it's weird
            result = result.Trim().TrimEnd('.');

            // Limit the length to 100 characters to avoid path issues
            const int maxLength = 100;
            if (result.Length > maxLength)
                result = result.Substring(0, maxLength);

            return result;
        }
        /// <summary>
        /// Holds only the fields named in $select. JsonPropertyName maps Graph's camel-case names,
        /// since System.Text.Json matches property names case-sensitively by default.
        /// </summary>
        private class DriveItemLite
        {
            [System.Text.Json.Serialization.JsonPropertyName("id")]
            public string? Id { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("name")]
            public string? Name { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("size")]
            public long? Size { get; set; }

            [System.Text.Json.Serialization.JsonPropertyName("lastModifiedDateTime")]
            public DateTimeOffset? LastModifiedDateTime { get; set; }
        }

        /// <summary>
        /// Why DateTimeOffset? Graph returns UTC times with an offset, e.g. "2025-09-09T12:34:56Z". DateTimeOffset preserves the offset nicely for comparison.
        /// </summary>
        private static async Task<DateTimeOffset?> GetCloudLastModifiedAsync(string accessToken, string driveId, string folderName, string fileName)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // Get path-based metadata (no need to resolve cloud item id)
            var url =
                $"https://graph.microsoft.com/v1.0/drives/{driveId}/root:/{Uri.EscapeDataString(folderName)}/{Uri.EscapeDataString(fileName)}?$select=lastModifiedDateTime,name,size,id";

            using var resp = await http.GetAsync(url);

            // A 404 means no backup exists at that path yet, and null makes ShouldUploadAsync
            // upload; any other non-success status throws from EnsureSuccessStatusCode.
            if (resp.StatusCode == HttpStatusCode.NotFound)
                return null;                 // no file in target folder yet

            resp.EnsureSuccessStatusCode();

            var json = await resp.Content.ReadAsStringAsync();
            var item = JsonSerializer.Deserialize<DriveItemLite>(json);
            // A reply without lastModifiedDateTime, or with it set to null, also yields null and
            // so counts as having no cloud copy.
            return item?.LastModifiedDateTime;
        }

        /// <summary>
        /// It decides whether to upload by comparing the local backup file's LastWriteTime with the cloud’s lastModifiedDateTime.
        /// "localFilePath": local backup file in the data folder
        /// "folderName" : company folder
        /// "cloudFileName" : back-up file in the cloud
        /// </summary>
        private static async Task<bool> ShouldUploadAsync(string accessToken, string driveId, string folderName, string cloudFileName, string localFilePath, TimeSpan? skewTolerance = null)
        {
            // default skew tolerance
            skewTolerance ??= TimeSpan.FromSeconds(2);

            // A missing file throws FileNotFoundException, which UploadDataToCloud's catch logs.
            if (!File.Exists(localFilePath))
                throw new FileNotFoundException("Local file not found", localFilePath);

            // This DateTime has kind Utc, so subtracting the cloud DateTimeOffset converts it with
            // a zero offset and compares both sides in UTC.
            var localUtc = File.GetLastWriteTimeUtc(localFilePath);
            var cloudUtc = await GetCloudLastModifiedAsync(accessToken, driveId, folderName, cloudFileName);

            // No cloud copy → upload
            if (cloudUtc == null)
            {
                Console.WriteLine("☁️ No cloud copy found — will upload.");
                return true;
            }

            Console.WriteLine($"🕒 Local: {localUtc:O}  |  Cloud: {cloudUtc:O}");

            // Upload only if local is newer than cloud by more than skew
            bool upload = localUtc - cloudUtc.Value > skewTolerance.Value;
            // Only a lead beyond the tolerance counts. With the default 2 s, a local time of
            // 12:00:03 against a cloud time of 12:00:00 uploads, while 12:00:02 does not, and an
            // older local time gives a negative difference and skips. The cloud item's time is set
            // when the zip arrives, so the next upload normally waits until the .bak is written
            // again.
            Console.WriteLine(upload ? "⬆️ Local file is newer — will upload." : "✅ Cloud file is up-to-date — skipping upload.");
            return upload;
        }
    }
}
