/*
 * Turns a PDF, CSV, Excel sheet or image of a menu or item list into ImportedItemModel records by
 * sending it to the Anthropic Messages API. ExtractItemsAsync picks a content block builder by
 * file extension, pairs the block with an instruction prompt and the JSON schema from BuildSchema,
 * and sends it through PostAsync. The reply's text block holds JSON matching that schema. Each
 * item is then mapped to a model, with null fields replaced by fixed defaults or by the company's
 * tax rate. Nothing is cached between calls; each call reads the file and makes one HTTP request.
 */
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Models.AI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static Pos_dk.Helper.GlobalInfo;

namespace Pos_dk.Services.AI
{
    public static class ItemImportAiService
    {
        private const string ApiUrl = "https://api.anthropic.com/v1/messages";

        /// <summary>
        /// Only the default switch branch checks this list, so a new image type must also get a
        /// media type in BuildImageBlock.
        /// </summary>
        private static readonly string[] ImageExtensions =
            { ".jpg", ".jpeg", ".png", ".webp", ".gif" };

        /// <summary>
        /// Throws NotSupportedException for unknown extensions and InvalidOperationException for
        /// API errors or a reply without text. An empty items array yields an empty list.
        /// </summary>
        public static async Task<List<ImportedItemModel>> ExtractItemsAsync(string filePath)
        {
            var apiKey = "DUMMYKEY";
            if (string.IsNullOrWhiteSpace(apiKey))
                throw new InvalidOperationException("ANTHROPIC_API_KEY environment variable is not set.");

            // Lowercasing lets ".PNG" or ".Xlsx" match the lowercase cases below.
            var extension = Path.GetExtension(filePath).ToLowerInvariant();

            JObject contentBlock;
            switch (extension)
            {
                case ".pdf":
                    contentBlock = BuildPdfBlock(filePath);
                    break;
                case ".csv":
                    // CSV content is sent verbatim as text, so the model maps its columns itself.
                    contentBlock = BuildTextBlock(File.ReadAllText(filePath));
                    break;
                case ".xlsx":
                    // Only the first worksheet is converted to comma-separated text; other sheets
                    // are not sent.
                    contentBlock = BuildTextBlock(ExcelToText(filePath));
                    break;
                default:
                    if (ImageExtensions.Contains(extension))
                        contentBlock = BuildImageBlock(filePath, extension);
                    else
                        throw new NotSupportedException("Unsupported file type: " + extension);
                    break;
            }

            var prompt = new JObject
            {
                ["type"] = "text",
                ["text"] =
                    "Extract every distinct item from this file into the schema. " +
                    "For a menu image: each dish/drink is one item; its listed price already includes tax/VAT. " +
                    "For a spreadsheet: map columns to the schema regardless of column names/order/language. " +
                    "Skip section headers, page totals, and non-item rows. " +
                    "Only set taxPercent if the file explicitly states a tax/VAT rate; otherwise leave it null."
            };

            // The json_schema output format constrains the model's text reply to BuildSchema's
            // shape, which lets the parsing below index fields directly.
            var requestBody = new JObject
            {
                ["model"] = "claude-haiku-4-5-20251001",
                ["max_tokens"] = 16000,
                ["output_config"] = new JObject
                {
                    ["format"] = new JObject
                    {
                        ["type"] = "json_schema",
                        ["schema"] = BuildSchema()
                    }
                },
                ["messages"] = new JArray
                {
                    new JObject
                    {
                        // The file block comes before the instruction text in a single user
                        // message.
                        ["role"] = "user",
                        ["content"] = new JArray { contentBlock, prompt }
                    }
                }
            };

            var responseJson = await PostAsync(apiKey, requestBody.ToString());
            var contentArray = JObject.Parse(responseJson)["content"] as JArray;
            // The reply's content is an array of typed blocks, and only the first text block is
            // used.
            var textBlock = contentArray?.FirstOrDefault(b => (string)b["type"] == "text");
            if (textBlock == null)
                throw new InvalidOperationException("No text content returned from Claude.");

            // The text is itself a JSON document with a top-level "items" array, as the schema
            // requires.
            var parsed = JObject.Parse((string)textBlock["text"]);
            // The company rate is scaled by 100, so a stored 0.25 becomes 25, matching the percent
            // scale used for TaxPercent.
            var defaultTaxPercent = CompanyInfo.DefaultTaxProcent * 100;

            var result = new List<ImportedItemModel>();
            // Null string fields become "Stk" or "N/A", and null numbers become 0. A null
            // taxPercent falls back to the company rate, which matches the prompt's rule to leave
            // it null unless the file states a rate.
            foreach (var item in (JArray)parsed["items"])
            {
                result.Add(new ImportedItemModel
                {
                    ItemNumber = (string)item["itemNumber"],
                    Name = (string)item["name"],
                    Description = (string)item["description"],
                    Price = item["price"]?.Value<decimal>() ?? 0,
                    Barcode = (string)item["barcode"],
                    Unit = (string)item["unit"] ?? "Stk",
                    Category = (string)item["category"] ?? "N/A",
                    Producer = (string)item["producer"] ?? "N/A",
                    Group = (string)item["group"] ?? "N/A",
                    Weight = item["weight"]?.Value<decimal?>() ?? 0,
                    Volume = item["volume"]?.Value<decimal?>() ?? 0,
                    TaxPercent = item["taxPercent"]?.Value<decimal?>() ?? defaultTaxPercent,
                    BuyPrice = item["buyPrice"]?.Value<decimal?>() ?? 0,
                });
            }

            return result;
        }

        /// <summary>
        /// Sends the JSON body and returns the raw response text. Non-success HTTP statuses become
        /// InvalidOperationException with the status code and the body.
        /// </summary>
        private static async Task<string> PostAsync(string apiKey, string jsonBody)
        {
            var request = (HttpWebRequest)WebRequest.Create(ApiUrl);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("x-api-key", apiKey);
            request.Headers.Add("anthropic-version", "2023-06-01");
            request.Timeout = 120 * 1000;
            // HttpWebRequest.Timeout does not apply to the async methods, so this one-shot timer
            // aborts the request after the same 120 seconds, covering both upload and response.
            var abortTimer = new System.Threading.Timer(
                _ => request.Abort(), null, request.Timeout, System.Threading.Timeout.Infinite);

            var bodyBytes = Encoding.UTF8.GetBytes(jsonBody);
            // Disposing the request stream finishes the body before GetResponseAsync is awaited.
            using (var requestStream = await request.GetRequestStreamAsync())
            {
                await requestStream.WriteAsync(bodyBytes, 0, bodyBytes.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                using (var reader = new StreamReader(errorResponse.GetResponseStream(), Encoding.UTF8))
                {
                    var errorText = await reader.ReadToEndAsync();
                    throw new InvalidOperationException(
                        $"Claude API error ({(int)errorResponse.StatusCode}): {errorText}");
                }
            }
            finally
            {
                // Disposing the timer stops a pending abort once the call ends either way.
                abortTimer.Dispose();
            }
        }

        /// <summary>
        /// The whole PDF is read into memory and base64-encoded as a document block.
        /// </summary>
        private static JObject BuildPdfBlock(string filePath)
        {
            var data = Convert.ToBase64String(File.ReadAllBytes(filePath));
            return new JObject
            {
                ["type"] = "document",
                ["source"] = new JObject
                {
                    ["type"] = "base64",
                    ["media_type"] = "application/pdf",
                    ["data"] = data
                }
            };
        }

        /// <summary>
        /// The extension has already been lowercased and checked against ImageExtensions, so each
        /// listed type maps to its own media type.
        /// </summary>
        private static JObject BuildImageBlock(string filePath, string extension)
        {
            string mediaType;
            switch (extension)
            {
                case ".jpg":
                case ".jpeg": mediaType = "image/jpeg"; break;
                case ".png": mediaType = "image/png"; break;
                case ".webp": mediaType = "image/webp"; break;
                case ".gif": mediaType = "image/gif"; break;
                default: mediaType = "image/png"; break;
            }

            var data = Convert.ToBase64String(File.ReadAllBytes(filePath));
            return new JObject
            {
                ["type"] = "image",
                ["source"] = new JObject
                {
                    ["type"] = "base64",
                    ["media_type"] = mediaType,
                    ["data"] = data
                }
            };
        }

        private static JObject BuildTextBlock(string text)
        {
            return new JObject { ["type"] = "text", ["text"] = text };
        }

        /// <summary>
        /// Every row is cut to the same width, from column 1 to the last used column, so empty
        /// cells stay as empty fields and columns stay aligned. RowsUsed leaves out fully empty
        /// rows, and rows are joined with "\n".
        /// </summary>
        private static string ExcelToText(string filePath)
        {
            using (var workbook = new XLWorkbook(filePath))
            {
                var worksheet = workbook.Worksheets.First();
                var rows = new List<string>();
                var lastColumn = worksheet.LastColumnUsed()?.ColumnNumber() ?? 0;
                foreach (var row in worksheet.RowsUsed())
                {
                    rows.Add(string.Join(",", row.Cells(1, lastColumn).Select(c => CsvEscape(c.GetString()))));
                }
                return string.Join("\n", rows);
            }
        }

        /// <summary>
        /// Quotes a value only if it contains a comma, quote or line break, doubling any inner
        /// quotes. For example, 5" pan becomes "5"" pan" and a,b becomes "a,b".
        /// </summary>
        internal static string CsvEscape(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Every item property is listed as required, and most allow null through a ["type","null"]
        /// union. The model must therefore emit every key, using null where the file has no value.
        /// Only name and price must be non-null.
        /// </summary>
        private static JObject BuildSchema()
        {
            var itemProperties = new JObject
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
                ["buyPrice"] = new JObject { ["type"] = new JArray("number", "null") },
            };

            // additionalProperties false at both levels rejects extra keys, so the reply holds
            // only "items" and the thirteen listed fields per item.
            return new JObject
            {
                ["type"] = "object",
                ["properties"] = new JObject
                {
                    ["items"] = new JObject
                    {
                        ["type"] = "array",
                        ["items"] = new JObject
                        {
                            ["type"] = "object",
                            ["properties"] = itemProperties,
                            ["required"] = new JArray(
                                "itemNumber", "name", "description", "price", "barcode",
                                "unit", "category", "producer", "group",
                                "weight", "volume", "taxPercent", "buyPrice"),
                            ["additionalProperties"] = false
                        }
                    }
                },
                ["required"] = new JArray("items"),
                ["additionalProperties"] = false
            };
        }
    }
}
