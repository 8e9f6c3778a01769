/*
 * Keeps the local database and a remote cloud API in step. Downloads rows the cloud has deleted or
 * changed, and uploads local deletions and local creates or updates. Each method reads sync
 * settings or pending change records through GetData, calls DALVARIOApi, and writes results back
 * through GetData or acknowledges them to the API. Any exception is caught at the method level and
 * written with GlobalInfo.WriteLog instead of being thrown to the caller, so a failure simply ends
 * that method's run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.PosCloud;
using Pos_dk.Repository;
using Pos_dk.Services.DALVARIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Pos_dk.Services.PosCloud
{
    public class DataSync
    {
        private readonly GetData _getData;
        private readonly AddData _addData;
        private readonly DALVARIOApi _dalvaRioApi;

        /// <summary>
        /// Each instance builds its own helper objects instead of receiving them, so two DataSync
        /// instances share no state through these fields.
        /// </summary>
        public DataSync()
        {
            _getData = new GetData();
            _addData = new AddData();
            _dalvaRioApi = new DALVARIOApi();
        }

        public async Task DownloadDeletedDataAsync()
        {
            try
            {
                var tableSydDate = await _getData.GetCloudDataSyncDateAsync();
                // Client id and credentials come from the first sync row only. When the list is
                // empty, the fallbacks give 0 and empty strings, which the check below turns into
                // a silent return.
                int AspNetDALVARIOClientId = tableSydDate.FirstOrDefault()?.AspNetDALVARIOClientId ?? 0;
                string apiKey = tableSydDate.FirstOrDefault()?.ApiKey ?? "";
                string apiSecret = tableSydDate.FirstOrDefault()?.ApiSecret ?? "";

                // Returns without writing any log when any of the three values is missing.
                if (AspNetDALVARIOClientId == 0 || apiKey == "" || apiSecret == "")
                {
                    return;
                }

                bool isDeletedSuccessful = false;
                bool hasData = false;
                var result = await _dalvaRioApi.GetDeletedDataAsync(AspNetDALVARIOClientId, apiKey, apiSecret);
                // Only entries with a positive Id count. A result holding nothing but Id 0 or
                // negative entries is treated as having nothing to delete.
                int rows = result.Where(x => x.Id > 0).Count();
                if (rows > 0)
                {
                    GlobalInfo.WriteLog("Cloud returns " + rows + " rows, for delete", "DownloadDeletedDataAsync", "");
                    hasData = true;
                    ResponseModel response = await _getData.DeleteDataAsync(result);
                    if (response.Success)
                    {
                        // The cloud is acknowledged only after the local delete reports success.
                        // It is sent the newest RowDate in the whole result. If the local delete
                        // fails, nothing is acknowledged, so the same rows can come back on a
                        // later run.
                        await _dalvaRioApi.DeleteDeletedDataAsync(AspNetDALVARIOClientId, result.Max(x => x.RowDate), apiKey, apiSecret);
                        isDeletedSuccessful = true;
                        GlobalInfo.WriteLog("Local db has delete " + rows + " rows", "DownloadDeletedDataAsync", "");
                    }
                    else
                    {
                        GlobalInfo.WriteLog("Error:" + response.ErrorMessage, "DownloadDeletedDataAsync", JsonConvert.SerializeObject(result));
                        isDeletedSuccessful = false;
                    }

                }


                // The extra failure log is written only when rows were actually returned and the
                // local delete did not succeed. An empty download is not reported.
                if (!isDeletedSuccessful)
                {
                    if (hasData)
                    {
                        GlobalInfo.WriteLog("Failed to delete from local db", "DownloadDeletedDataAsync", "");
                    }
                }


            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(ex.Message, "DownloadDeletedDataAsync", ex.InnerException?.ToString() ?? "");
            }

        }
        public async Task DownloadDataAsync()
        {
            try
            {
                // One row per table to sync, each carrying its own client id, last sync date,
                // table name, key column and credentials.
                var tableSyncDate = await _getData.GetCloudDataSyncDateAsync();
                if (tableSyncDate.Count == 0)
                {
                    GlobalInfo.WriteLog("No Data to upload to Cloud, or you don't have AspNetDALVARIOClientId", "DownloadDataAsync", "");
                    return;
                }

                foreach (var syncTable in tableSyncDate)
                {
                    #region get data from cloud
                    // lastMaxId works as a paging cursor. It starts at 0 and, after each page is
                    // stored, becomes the highest Id of that page, which is sent with the next
                    // request. For example, a page with Ids 1 to 500 makes the next request carry
                    // 500.
                    long lastMaxId = 0;
                    bool isUpdateSuccessful = false;
                    bool hasData = false;
                    // The loop ends only when a page has no positive Ids or a local write fails.
                    // Nothing else stops it.
                    while (true)
                    {
                        // LastSyncDate is a string parsed with DateTime.Parse. An unparsable value
                        // throws, and the outer catch then abandons this table and every table
                        // after it.
                        var result = await _dalvaRioApi.GetDataAsync(
                                                                syncTable.AspNetDALVARIOClientId,
                                                                DateTime.Parse(syncTable.LastSyncDate),
                                                                syncTable.TableName,
                                                                syncTable.PKColumn,
                                                                lastMaxId,
                                                                syncTable.ApiKey,
                                                                syncTable.ApiSecret
                                                                );
                        int rows = result.Where(x => x.Id > 0).Count();
                        if (rows > 0)
                        {
                            hasData = true;
                            ResponseModel response = await _getData.AddOrUpdateCloudDataAsync(result);
                            if (response.Success)
                            {
                                // Rows are marked as downloaded in the cloud only after the local
                                // add or update succeeds. A failed write leaves them pending
                                // there.
                                await _dalvaRioApi.UpdateIsDownloadedAsync(syncTable.AspNetDALVARIOClientId, syncTable.TableName, syncTable.PKColumn, syncTable.ApiKey, syncTable.ApiSecret, result);
                                lastMaxId = result.Max(c => c.Id);
                                isUpdateSuccessful = true;

                                GlobalInfo.WriteLog($"Added / Updated table: {syncTable.TableName} with : {rows} rows", "DownloadDataAsync", "");
                            }
                            else
                            {
                                GlobalInfo.WriteLog("❌ Failed to add or update data for table " + syncTable.TableName + " " + response.ErrorMessage, "DownloadDataAsync", JsonConvert.SerializeObject(result));
                                isUpdateSuccessful = false;
                                // A failed page stops this table only. The foreach continues with
                                // the next table, and pages stored earlier stay applied.
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                    #endregion

                    // The flag holds the outcome of the last page. If earlier pages succeeded and
                    // a later one failed, the table is still logged as failed.
                    if (!isUpdateSuccessful)
                    {
                        if (hasData)
                        {
                            GlobalInfo.WriteLog("Failed to update local db table " + syncTable.TableName, "DownloadDataAsync", "");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("💥 Critical error during sync: " + ex.Message);
                GlobalInfo.WriteLog(ex.Message, "DownloadDataAsync", ex.InnerException?.ToString() ?? "");
            }
        }


        public async Task UploadDeletedDataAsync()
        {
            try
            {
                // Pending local change records. Each has an Operation code, TableName, serialized
                // Data, key column names and credentials.
                var result = await _getData.GetCloudDataSyncVersionAsync();
                if (result.Count == 0)
                {
                    return;
                }

                // Only delete records ('D') are handled here, grouped so each table is uploaded as
                // its own series of batches.
                var groupedResult = result
                    .Where(x => x.Operation == 'D')
                    .GroupBy(c => c.TableName);

                foreach (var group in groupedResult)
                {
                    List<UploadDataModel> tableChanges = group.ToList();


                    // Table-level fields such as names, credentials and key columns are taken from
                    // the group's first record and used for every batch of that table.
                    var firstModel = tableChanges.First();
                    int baseBatchSize = 1000; // adjust as needed
                    bool isDeletedItemsUploaded = false;

                    // i is advanced inside the body. It moves by the size of the batch sent, or by
                    // one when a single record is too large.
                    for (int i = 0; i < tableChanges.Count;)
                    {
                        int batchSize = baseBatchSize;

                        List<object> finalDeleteRows = null;
                        string json = "";
                        int size = 0;

                        //auto adjust the batch size based on the file size
                        while (batchSize > 0)
                        {
                            // Select upto batchsize
                            finalDeleteRows = tableChanges
                                .Skip(i)
                                .Take(batchSize)
                                .ToList()
                                .Select(c => new
                                {
                                    c.Operation,
                                    c.Id,
                                    c.OperationDate,
                                    Data = JsonConvert.DeserializeObject<object>(c.Data)
                                })
                                .Cast<object>()
                                .ToList();

                            // Prepare the payload
                            var finalPayload = new
                            {
                                tableName = firstModel.TableName,
                                aspNetDALVARIOClientId = firstModel.AspNetDALVARIOClientId,
                                apiKey = firstModel.ApiKey,
                                apiSecret = firstModel.ApiSecret,
                                // 👇 Add this line:
                                primaryKey = firstModel.PrimaryKey,
                                relationTableParentPK = firstModel.RelationTableParentColumnName,
                                relationTableChildFKColumnName = firstModel.RelationTableChildColumnName,
                                Rows = finalDeleteRows

                            };

                            // The payload is serialized only to measure its UTF-8 size. When it is
                            // over 10,000,000 bytes, the batch is halved and rebuilt. For example,
                            // 1000 rows at about 25 MB become 500 rows (about 12.5 MB), then 250
                            // rows (about 6.25 MB), which is sent. Data is parsed back into a JSON
                            // object so it nests in the payload instead of appearing as an escaped
                            // string.
                            json = JsonConvert.SerializeObject(finalPayload);
                            size = Encoding.UTF8.GetByteCount(json);

                            // Max allowed is 10 MB.
                            if (size <= 10000000) break;
                            batchSize /= 2; // reduce batch size and try again
                        }

                        // A batch size of 0 means even one record exceeds the limit. That record
                        // is logged with its 1-based position and passed over without being sent.
                        if (batchSize == 0)
                        {
                            GlobalInfo.WriteLog($"Single record, skipping row {i + 1} in table '{firstModel.TableName}'", "UploadDeletedDataAsync", "");
                            i++;
                            continue;
                        }

                        GlobalInfo.WriteLog($"{finalDeleteRows.Count} rows Sending table '{firstModel.TableName}', (~{size / 1000000.0:F2} MB))", "UploadDeletedDataAsync", "");
                        // Same fields as the measured payload, so the size logged above matches
                        // what is posted.
                        var finalPayload2 = new
                        {
                            tableName = firstModel.TableName,
                            aspNetDALVARIOClientId = firstModel.AspNetDALVARIOClientId,
                            apiKey = firstModel.ApiKey,
                            apiSecret = firstModel.ApiSecret,
                            primaryKey = firstModel.PrimaryKey,
                            relationTableParentPK = firstModel.RelationTableParentColumnName,
                            relationTableChildFKColumnName = firstModel.RelationTableChildColumnName,
                            Rows = finalDeleteRows

                        };
                        try
                        {
                            ResponseModel response = await _dalvaRioApi.PostDataAsync(finalPayload2);
                            Console.WriteLine($"{response.StatusCode}, {firstModel.TableName} Response: {response.responseText}");

                            // Any failed or throwing post breaks out of the loop. The flag can
                            // therefore only be true if every posted batch succeeded.
                            isDeletedItemsUploaded = response.Success;
                            if (!response.Success)
                            {
                                GlobalInfo.WriteLog(response.ErrorMessage, "_dalvaRioApi.PostDataAsync", JsonConvert.SerializeObject(finalDeleteRows));
                                break;
                            }
                        }
                        catch (Exception ex)
                        {

                            GlobalInfo.WriteLog($" API error for table '{firstModel.TableName}'", "_dalvaRioApi.PostDataAsync", ex.Message);
                            isDeletedItemsUploaded = false;
                            break;
                        }




                        // Advances by the batch size actually sent, which may be smaller than 1000
                        // after halving. The next batch starts again from the full base size.
                        i += batchSize;
                    }

                    // Operation history for the table is cleared only when all posts succeeded. If
                    // every record was passed over for size, nothing was posted and the history is
                    // kept.
                    if (isDeletedItemsUploaded)
                    {
                        await _getData.DeleteCloudOperationHistoryAsync(firstModel.TableName);
                    }

                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(ex.Message, "UploadDeletedDataAsync", ex.InnerException?.ToString() ?? "");
            }
        }

        /// <summary>
        /// baseBatchSize is the starting record count per batch, and uploadFileSize is the byte
        /// limit for the measured payload. If baseBatchSize is 0 or less, the halving loop never
        /// runs, and every record is logged and passed over one by one.
        /// </summary>
        public async Task UploadDataAsync(int baseBatchSize, int uploadFileSize)
        {
            try
            {
                var result = await _getData.GetCloudDataSyncVersionAsync();

                var groupedResult = result
                    .Where(x => x.Operation != 'D')
                    .GroupBy(c => c.TableName);

                // Returns when there are no create or update records at all. Delete records are
                // left to UploadDeletedDataAsync.
                if (groupedResult.Count() == 0)
                {
                    return;
                }

                foreach (var group in groupedResult)
                {
                    List<UploadDataModel> tableChanges = group.ToList();


                    var firstModel = tableChanges.First();

                    for (int i = 0; i < tableChanges.Count;)
                    {
                        int batchSize = baseBatchSize;

                        List<object> finalCreateOrUpdateRows = null;
                        string json = "";
                        int size = 0;

                        //auto adjust the batch size based on the file size
                        while (batchSize > 0)
                        {
                            // Select upto batchsize
                            finalCreateOrUpdateRows = tableChanges
                                .Skip(i)
                                .Take(batchSize)
                                .ToList()
                                .Select(c => new
                                {
                                    c.Operation,
                                    c.Id,
                                    c.OperationDate,
                                    Data = new JRaw(c.Data)
                                })
                                .Cast<object>()
                                .ToList();

                            // Prepare the payload
                            var finalPayload = new
                            {
                                tableName = firstModel.TableName,
                                aspNetDALVARIOClientId = firstModel.AspNetDALVARIOClientId,
                                primaryKey = firstModel.PrimaryKey,                           // 👈 Added primaryKey
                                relationTableParentPK = firstModel.RelationTableParentColumnName,
                                relationTableChildFKColumnName = firstModel.RelationTableChildColumnName,
                                rows = finalCreateOrUpdateRows
                            };

                            // The measured payload has no apiKey or apiSecret, unlike the posted
                            // one below. Data goes in as JRaw, meaning its text is inserted as-is
                            // without parsing, so it has to be valid JSON already.
                            json = JsonConvert.SerializeObject(finalPayload);
                            size = Encoding.UTF8.GetByteCount(json);

                            // Stop once the payload fits within the allowed upload size.
                            if (size <= uploadFileSize) break;

                            batchSize /= 2; // reduce batch size and try again
                        }

                        if (batchSize == 0)
                        {
                            GlobalInfo.WriteLog($"Single record, skipping row {i + 1} in table '{firstModel.TableName}'", "UploadDataAsync", "");
                            i++;
                            continue;
                        }

                        // The size is shown in decimal megabytes, for example 2,500,000 bytes as
                        // 2.50.
                        GlobalInfo.WriteLog($"{finalCreateOrUpdateRows.Count} rows, Sending batch with  (~{size / 1000000.0:F2} MB)", "UploadDataAsync", "");
                        var finalPayload2 = new
                        {
                            tableName = firstModel.TableName,
                            aspNetDALVARIOClientId = firstModel.AspNetDALVARIOClientId,
                            apiKey = firstModel.ApiKey,
                            apiSecret = firstModel.ApiSecret,
                            primaryKey = firstModel.PrimaryKey,                           // 👈 Added primaryKey
                            relationTableParentPK = firstModel.RelationTableParentColumnName,
                            relationTableChildFKColumnName = firstModel.RelationTableChildColumnName,
                            Rows = finalCreateOrUpdateRows
                        };
                        try
                        {
                            bool isUploaded = false;

                            ResponseModel response = await _dalvaRioApi.PostDataAsync(finalPayload2);

                            if (response.Success)
                            {

                                // Rows are marked uploaded only when the response succeeds and
                                // reports at least one insert, update or delete. A success with
                                // all three counts at zero leaves the rows pending and logs
                                // ErrorMessage together with the measured JSON.
                                if (response.InsertedCount > 0 || response.UpdatedCount > 0 || response.DeletedCount > 0)
                                {
                                    var updateUploadTable = new List<DownloadDataModel>();
                                    // The rows are anonymous objects, so dynamic is used to read
                                    // Id, which is converted to long via its string form.
                                    foreach (dynamic m in finalPayload2.Rows)
                                    {
                                        updateUploadTable.Add(new DownloadDataModel()
                                        {
                                            TableName = firstModel.TableName,
                                            Id = long.Parse(m.Id.ToString()),
                                            PrimaryKey = firstModel.PrimaryKey,
                                            RowDate = DateTime.Now
                                        });
                                    }

                                    // Marks the sent Ids as uploaded with the current local time,
                                    // so they are not returned again by
                                    // GetCloudDataSyncVersionAsync if the local store filters on
                                    // that flag.
                                    await _getData.UpdateIsUploadedToCloudAsync(updateUploadTable);
                                    isUploaded = true;
                                }
                            }

                            if (!isUploaded)
                            {
                                GlobalInfo.WriteLog(response.ErrorMessage, "_dalvaRioApi.PostDataAsync", json);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Unlike the delete upload, an API error here is only logged, and the
                            // loop moves on to the next batch.
                            GlobalInfo.WriteLog($" API error for table '{firstModel.TableName}'", "_dalvaRioApi.PostDataAsync", ex.Message);
                        }


                        // Advances whatever the outcome. A failed batch is not retried in this
                        // run, and its rows stay unmarked for a later call.
                        i += batchSize;

                    }



                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(ex.Message, "UploadDataAsync", ex.InnerException?.ToString() ?? "");
            }
        }
    }
}
