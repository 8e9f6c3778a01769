/*
 * Turns one product file into a list of imported item records by asking a chat completions service
 * to extract them. ExtractItemsAsync picks a content block by file extension: CSV text and the
 * first sheet of an XLSX workbook are sent as plain text, while PDFs and images are sent as base64
 * data URLs. It pairs that block with a fixed instruction and a strict JSON schema from
 * BuildSchema, and posts the request through PostAsync. It then parses the reply's message content
 * as JSON and fills in defaults for null fields. The class keeps no state between calls beyond its
 * constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using Pos_dk.Helper;
using Pos_dk.Models.AI;

namespace Pos_dk.Services.AI
{
    /// <summary>
    /// Static and stateless, so concurrent imports share nothing but the constants below.
    /// </summary>
    public static class ItemImportChatGptAiService
    {
        private const string ApiUrl = "https://api.openai.com/v1/chat/completions";
        private const string Model = "gpt-5.6-luna";

        /// <summary>
        /// Entries carry the leading dot and are lowercase, so they compare directly with the
        /// lowercased result of Path.GetExtension.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".webp", ".gif" };

        // Sends the whole file (image, PDF, CSV or XLSX) to ChatGPT in one call and
        // returns every item the model could identify, using a strict JSON schema.
        public static async Task<List<ImportedItemModel>> ExtractItemsAsync(string filePath)
        {
            string apiKey = "YOUR_OPENAI_API_KEY";
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                throw new InvalidOperationException("OpenAiApiKey environment variable is not set.");
            }

            // GetExtension keeps the dot and lowercasing makes ".JPG" match ".jpg". A path with no
            // extension yields an empty string, which falls to the default branch and throws
            // NotSupportedException.
            string extension = Path.GetExtension(filePath).ToLowerInvariant();

            JObject contentBlock;
            switch (extension)
            {
                case ".csv":
                    contentBlock = BuildTextBlock(File.ReadAllText(filePath));
                    break;
                case ".xlsx":
                    // Only the first worksheet is flattened to comma-joined text, so the model
                    // sees a spreadsheet the same way it sees a CSV.
                    contentBlock = BuildTextBlock(ExcelToText(filePath));
                    break;
                case ".pdf":
                    contentBlock = BuildPdfBlock(filePath);
                    break;
                default:
                    // Anything that is not CSV, XLSX or PDF must be one of the listed image
                    // extensions, which guarantees BuildImageBlock receives a known extension.
                    if (!ImageExtensions.Contains(extension))
                    {
                        throw new NotSupportedException("Unsupported file type: " + extension);
                    }
                    contentBlock = BuildImageBlock(filePath, extension);
                    break;
            }

            // The instruction block is placed before the file block in the content array, so the
            // model reads the rules before the data.
            JObject textBlock = new JObject
            {
                ["type"] = "text",
                ["text"] = "Extract every distinct item from the provided file into the schema. The file may be a CSV file, spreadsheet, image, or PDF. For a menu image or PDF, each dish or drink is one item, and its listed price already includes tax/VAT. For spreadsheets and tables, map columns to the schema regardless of column names, order, or language. Process every page of a PDF. Skip section headers, page headers, page footers, page totals, subtotals, and non-item rows. Do not duplicate an item merely because it appears on multiple pages. Only set taxPercent when the file explicitly states a tax/VAT rate; otherwise return null."
            };

            JObject requestPayload = new JObject
            {
                ["model"] = Model,
                ["max_completion_tokens"] = 16000,
                ["response_format"] = new JObject
                {
                    ["type"] = "json_schema",
                    ["json_schema"] = new JObject
                    {
                        ["name"] = "item_extraction",
                        ["strict"] = true,
                        ["schema"] = BuildSchema()
                    }
                },
                ["messages"] = new JArray
                {
                    new JObject
                    {
                        ["role"] = "user",
                        ["content"] = new JArray { textBlock, contentBlock }
                    }
                }
            };

            string jsonBody = requestPayload.ToString();
            string responseJson = await PostAsync(apiKey, jsonBody);
            JObject jsonResponse = JObject.Parse(responseJson);

            // Each null-conditional step yields null when choices, the first choice or its message
            // is absent, so a malformed reply reaches the whitespace check instead of throwing
            // here.
            string content = (string)jsonResponse["choices"]?[0]?["message"]?["content"];
            if (string.IsNullOrWhiteSpace(content))
            {
                throw new InvalidOperationException("No content returned from ChatGPT.");
            }

            // The message content is itself a JSON document shaped by the schema, so it needs a
            // second parse.
            JObject extracted = JObject.Parse(content);
            // The company rate is scaled by 100 to match the percent form the model returns. For
            // example, a stored 0.25 becomes a default of 25.
            decimal defaultTaxPercent = GlobalInfo.CompanyInfo.DefaultTaxProcent * 100M;

            List<ImportedItemModel> items = new List<ImportedItemModel>();
            foreach (JToken item in (JArray)extracted["items"])
            {
                items.Add(new ImportedItemModel
                {
                    ItemNumber = (string)item["itemNumber"],
                    Name = (string)item["name"],
                    Description = (string)item["description"],
                    Price = item["price"]?.Value<decimal>() ?? 0M,
                    Barcode = (string)item["barcode"],
                    Unit = (string)item["unit"] ?? "Stk",
                    Category = (string)item["category"] ?? "N/A",
                    Producer = (string)item["producer"] ?? "N/A",
                    Group = (string)item["group"] ?? "N/A",
                    Weight = item["weight"]?.Value<decimal?>() ?? 0M,
                    Volume = item["volume"]?.Value<decimal?>() ?? 0M,
                    TaxPercent = item["taxPercent"]?.Value<decimal?>() ?? defaultTaxPercent,
                    BuyPrice = item["buyPrice"]?.Value<decimal?>() ?? 0M
                });
            }

            return items;
        }

        private static async Task<string> PostAsync(string apiKey, string jsonBody)
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(ApiUrl);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + apiKey);
            // The value is in milliseconds, so 120000 allows two minutes. Timeout covers only the
            // synchronous calls, so the timer aborts the asynchronous request after that time.
            request.Timeout = 120000;
            System.Threading.Timer abortTimer = new System.Threading.Timer(
                _ => request.Abort(), null, request.Timeout, System.Threading.Timeout.Infinite);

            byte[] bodyBytes = System.Text.Encoding.UTF8.GetBytes(jsonBody);
            // The whole body is written and the stream is closed before the response is requested,
            // which completes the upload.
            using (Stream requestStream = await request.GetRequestStreamAsync())
            {
                await requestStream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
            }

            try
            {
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)await request.GetResponseAsync())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (System.Net.WebException exception) when (exception.Response is System.Net.HttpWebResponse errorResponse)
            {
                using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    string errorBody = await reader.ReadToEndAsync();
                    // The service's error body is kept in the message, so a caller sees both the
                    // numeric status and the service's explanation.
                    throw new InvalidOperationException($"ChatGPT API error ({(int)errorResponse.StatusCode}): {errorBody}");
                }
            }
            finally
            {
                abortTimer.Dispose();
            }
        }

        private static JObject BuildImageBlock(string filePath, string extension)
        {
            string mimeType;
            switch (extension)
            {
                case ".jpg":
                case ".jpeg":
                    mimeType = "image/jpeg";
                    break;
                case ".png":
                    mimeType = "image/png";
                    break;
                case ".webp":
                    mimeType = "image/webp";
                    break;
                case ".gif":
                    mimeType = "image/gif";
                    break;
                default:
                    mimeType = "image/png";
                    break;
            }

            // The file is read fully into memory, and base64 grows it by about a third, so a 3 MB
            // photo becomes roughly 4 MB of request text.
            string base64 = Convert.ToBase64String(File.ReadAllBytes(filePath));
            return new JObject
            {
                ["type"] = "image_url",
                ["image_url"] = new JObject
                {
                    ["url"] = "data:" + mimeType + ";base64," + base64
                }
            };
        }

        private static JObject BuildTextBlock(string text)
        {
            return new JObject
            {
                ["type"] = "text",
                ["text"] = text
            };
        }

        private static string ExcelToText(string filePath)
        {
            using (XLWorkbook workbook = new XLWorkbook(filePath))
            {
                IXLWorksheet worksheet = workbook.Worksheets.First();
                List<string> lines = new List<string>();

                foreach (IXLRow row in worksheet.RowsUsed())
                {
                    // Every cell from the first column to the last used one is joined, so a blank
                    // cell keeps its empty slot between commas, and a value holding a comma or quote
                    // is quoted. Rows with no used cells are skipped entirely by RowsUsed.
                    lines.Add(string.Join(",", row.Cells(1, row.LastCellUsed().Address.ColumnNumber).Select(c => ItemImportAiService.CsvEscape(c.GetString()))));
                }

                return string.Join("\n", lines);
            }
        }

        private static JObject BuildSchema()
        {
            // Optional fields are typed as a union with null instead of being left out of
            // required. This is how strict mode expresses an optional value.
            JObject itemProperties = new JObject
            {
                ["itemNumber"] = new JObject { ["type"] = new JArray("string", "null") },
                ["name"] = new JObject { ["type"] = "string" },
                ["description"] = new JObject { ["type"] = new JArray("string", "null") },
                ["price"] = new JObject { ["type"] = "number" },
                ["barcode"] = new JObject { ["type"] = new JArray("string", "null") },
                ["unit"] = new JObject { ["type"] = new JArray("string", "null") },
                ["category"] = new JObject { ["type"] = new JArray("string", "null") },
                ["producer"] = new JObject { ["type"] = new JArray("string", "null") },
                ["group"] = new JObject { ["type"] = new JArray("string", "null") },
                ["weight"] = new JObject { ["type"] = new JArray("number", "null") },
                ["volume"] = new JObject { ["type"] = new JArray("number", "null") },
                ["taxPercent"] = new JObject { ["type"] = new JArray("number", "null") },
                ["buyPrice"] = new JObject { ["type"] = new JArray("number", "null") }
            };

            JObject itemSchema = new JObject
            {
                ["type"] = "object",
                ["properties"] = itemProperties,
                ["required"] = new JArray
                {
                    "itemNumber", "name", "description", "price", "barcode", "unit",
                    "category", "producer", "group", "weight", "volume", "taxPercent", "buyPrice"
                },
                ["additionalProperties"] = false
            };

            // The top level is an object holding an items array, because strict schemas need an
            // object at the root.
            return new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["items"] = new JObject
                    {
                        ["type"] = "array",
                        ["items"] = itemSchema
                    }
                },
                ["required"] = new JArray("items"),
                ["additionalProperties"] = false
            };
        }

        private static JObject BuildPdfBlock(string filePath)
        {
            string base64 = Convert.ToBase64String(File.ReadAllBytes(filePath));
            return new JObject
            {
                ["type"] = "file",
                ["file"] = new JObject
                {
                    ["filename"] = Path.GetFileName(filePath),
                    ["file_data"] = "data:application/pdf;base64," + base64
                }
            };
        }
    }

    /// <summary>
    /// Plain settable counters with no logic. Any relation between Done, Total, Created and Failed
    /// must be maintained by whoever updates them.
    /// </summary>
    public class ImportProgress
    {
        public int Done { get; set; }
        public int Total { get; set; }
        public int Created { get; set; }
        public int Failed { get; set; }
    }
}
