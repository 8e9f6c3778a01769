/*
 * Turns a list of AI-extracted item rows into saved stock items, one row at a time, and records
 * each row's outcome on the row itself. RunAsync loads groups, categories, producers, taxes and
 * touch headers once. For each row it resolves those lookups by name, creating missing entries and
 * adding them to the loaded lists so later rows reuse them. It then builds an ItemModel, checks it
 * with ValidateItemAsync, draws an id and item number, saves it, and gives barcode-less items a
 * touch line. The counters of one shared ImportProgress object are reported as each row moves
 * along.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.AI;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Pos_dk.Services.AI
{
    public static class ItemImportRunner
    {
        /// <summary>
        /// Iterates over imported items and creates them one by one.
        /// Each save is independent - failure on one row does not stop the others.
        /// Reports progress via IProgress callback so the UI can show "3 / 12 saved".
        /// </summary>
        public static async Task<ImportProgress> RunAsync(
            List<ImportedItemModel> items,
            IProgress<ImportProgress> progress)
        {
            GetData getData = new GetData();
            AddData addData = new AddData();
            GlobalFunctions gf = new GlobalFunctions();
            // The lookup lists are loaded once per run and the Resolve helpers append newly
            // created rows to them, so two rows naming the same new group create it only once.
            List<GroupModel> groups = await getData.GroupsAsync();
            List<CategoryModel> categories = await getData.CategoriesAsync();
            List<ProducerModel> producers = await getData.ProducersAsync();
            List<TaxModel> taxes = await getData.TaxsAsync();

            // Default selections for fields not extracted by the AI
            UnitModel defaultUnit = new UnitModel { Id = 1, Name = "Stk", DanishName = "Stk" };
            // Cache: TouchHeader ID → last queue position used in this run
            Dictionary<int, int> touchHeaderQueue = new Dictionary<int, int>();
            // Total is fixed at the input count. Done counts rows started, while Created plus
            // Failed counts rows finished.
            ImportProgress state = new ImportProgress { Total = items.Count };

            //preload all TouchHeaders
            List<TouchHeaderModel> touchHeaders = await getData.TouchHeaderSearchAsync();

            foreach (ImportedItemModel imported in items)
            {
                // Done is raised before the row is processed, so the report for the third of 12
                // rows shows Done = 3 while that row is still pending.
                state.Done++;
                progress?.Report(state);

                // Becomes true only once the item row is saved; the catch below uses it so a later
                // failure in the touch-line step leaves the item counted as created rather than
                // failed.
                bool stored = false;
                try
                {
                    // Resolve foreign-key dropdowns by name. Missing entities are created first
                    // so the list contains a real row.
                    GroupModel group = await ResolveGroupAsync(imported.Group, groups, addData);
                    // A blank category or producer name resolves to null, which validation
                    // accepts, while a blank group name makes the row fail as "Missing group".
                    CategoryModel category = await ResolveCategoryAsync(imported.Category, categories, addData);
                    ProducerModel producer = await ResolveProducerAsync(imported.Producer, producers, addData);
                    TaxModel tax = ResolveTax(imported.TaxPercent, taxes);

                    // Price and CostPrice use the invariant culture, so 12.5 is stored as "12.5"
                    // whatever the machine's decimal separator; a weight of zero or less is stored
                    // as null.
                    ItemModel item = new ItemModel
                    {
                        Modelnr = imported.Name?.Trim(),
                        Beskrivelse = imported.Description ?? "",
                        Price = imported.Price.ToString(CultureInfo.InvariantCulture),
                        CostPrice = imported.BuyPrice.ToString(CultureInfo.InvariantCulture),
                        Stregkode = ProcessBarcode(imported.Barcode),
                        Weight = imported.Weight > 0 ? (int?)imported.Weight : null,

                        OfferId = 0,
                        SelectedGroup = group,
                        SelectedCategory = category,
                        SelectedProducer = producer,
                        SelectedTax = tax,
                        SelectedUnit = defaultUnit,
                        SelectedBarcodeType = new BarcodeTypeModel { Id = 1 }
                    };

                    // Per-item validation - reject empty rows from extra pages without user intervention
                    string validationError = await ValidateItemAsync(item, getData);
                    // The rejected row keeps its message and is counted as failed; continue skips
                    // the report at the end of the loop, so it reports here instead.
                    if (validationError != null)
                    {
                        imported.ValidationMessage = validationError;
                        imported.IsSaved = false;
                        state.Failed++;
                        progress?.Report(state);
                        continue;
                    }

                    // increment Varelager_varenrgenerator.GivetVarenr and returns the ukique TableId(VareId) and ItemNumber for Varelager
                    item.Id = await gf.GetId("Varelager", "VareId");
                    int itemNr = await gf.GetId("Varelager", "varenr");
                    // An item number from 1 to 999 is discarded and GetId is called again until
                    // the value is 1000 or more, or 0; a 0 leaves the loop and is rejected below.
                    while (itemNr > 0 && itemNr < 1000)
                        itemNr = await gf.GetId("Varelager", "varenr");
                    item.ItemNumber = itemNr;

                    // A 0 from either counter means no number was obtained, so the row fails
                    // before anything is saved.
                    if (item.Id == 0)
                    {
                        imported.ValidationMessage = $"Could not generate item id (cloud id sync failed?)";
                        state.Failed++;
                        progress?.Report(state);
                        continue;
                    }
                    if (item.ItemNumber == 0)
                    {
                        imported.ValidationMessage = $"Could not generate item number";
                        state.Failed++;
                        progress?.Report(state);
                        continue;
                    }

                    // ItemAsync returns the stored id, and only a positive value counts as
                    // success.
                    item.Id= await addData.ItemAsync(item);
                    if (item.Id > 0)
                    {
                        imported.IsSaved = true;
                        imported.ValidationMessage = "";
                        state.Created++;
                        stored = true;

                        //add item into touch line
                        if (string.IsNullOrWhiteSpace(item.Stregkode))
                        {
                            string headerName = group?.Name ?? "N/A";

                            TouchHeaderModel selectedTouchHeader = touchHeaders.FirstOrDefault(h => string.Equals(h.Name, headerName, StringComparison.OrdinalIgnoreCase));

                            int resolvedThId = 0;
                            // A missing header is created and added to the preloaded list, so
                            // following rows of the same group find it instead of creating
                            // another.
                            if (selectedTouchHeader == null)
                            {
                                // Create new TouchHeader
                                resolvedThId = await addData.TouchHeaderAsync(0, headerName);
                                touchHeaders.Add(new TouchHeaderModel { Id = resolvedThId, Name = headerName });
                            }
                            else
                            {
                                resolvedThId = selectedTouchHeader.Id;
                            }

                            //calculate queue
                            if (!touchHeaderQueue.ContainsKey(resolvedThId))
                                touchHeaderQueue[resolvedThId] = 0;

                            touchHeaderQueue[resolvedThId]++;

                            //Create TouchLine
                            TouchLineModel touchLine = new TouchLineModel
                            {
                                TouchHeaderId = resolvedThId,
                                VareId = item.Id,
                                Name = string.IsNullOrWhiteSpace(imported.Description) ? imported.Name : imported.Description,
                                Modelnr = imported.Name,
                                Show = true,
                                Queue = touchHeaderQueue[resolvedThId]
                            };

                            await addData.TouchLineAsync(touchLine);
                        }
                    }
                    else
                    {
                        imported.ValidationMessage = "Save failed (unknown error)";
                        state.Failed++;
                    }
                }
                catch (Exception ex)
                {
                    // On an exception the row keeps the exception text as its message; an item
                    // already saved stays marked saved and is not counted as failed.
                    GlobalInfo.WriteLog("RunAsync", "ItemImportRunner", ex.Message);
                    imported.ValidationMessage = ex.Message;
                    imported.IsSaved = stored;
                    if (!stored)
                        state.Failed++;
                }

                // Reports the final counts for this row after it either succeeded or failed inside
                // the try.
                progress?.Report(state);
            }

            return state;
        }

        /// <summary>
        /// Mirror of the validation in ItemViewModel.Save(), but async so we don't block the UI thread.
        /// Returns null if all good, otherwise an error string.
        /// </summary>
        private static async Task<string> ValidateItemAsync(ItemModel item, GetData getData)
        {
            // The checks run in order and the first failure is returned, so the null and name
            // checks come before the two database lookups.
            if (item.SelectedGroup == null)
                return "Missing group";

            if (item.SelectedUnit == null)
                return "Missing unit";

            if (item.SelectedTax == null)
                return "Missing tax";

            if (string.IsNullOrWhiteSpace(item.Modelnr))
                return "Missing item name";

            // A barcode identical to the name is rejected, e.g. name "4001" with barcode "4001".
            if (!string.IsNullOrWhiteSpace(item.Stregkode) && item.Stregkode == item.Modelnr)
                return "Name and Barcode must be different";

            // Duplicate name check
            ItemModel existing = await getData.ItemByIdentityAsync(item.Modelnr);
            // The name counts as taken when the lookup reports more than one row, or exactly one
            // row with a positive id.
            if (existing.TotalRows > 1 || (existing.TotalRows == 1 && existing.Id > 0))
                return "The name is already used";

            // Duplicate barcode check (comma separated list)
            if (!string.IsNullOrWhiteSpace(item.Stregkode))
            {
                // The barcodes are split, trimmed and de-duplicated the same way ProcessBarcode
                // does, and each one is checked separately; the first one already in use is named
                // in the message.
                IEnumerable<string> barcodes = item.Stregkode
                    .Split(',')
                    .Select(b => b.Trim())
                    .Where(b => b.Length > 0)
                    .Distinct();

                foreach (string barcode in barcodes)
                {
                    int count = await getData.ItemGetBarcodeCountAsync(barcode, 1, 0);
                    if (count > 0)
                        return $"Barcode {barcode} is already used";
                }
            }

            return null;
        }

        // Mirror of GlobalFunctions.ProcessInput - sanitizes the comma separated barcode string
        private static string ProcessBarcode(string input)
        {
            // Example: " 123, 456,123, " becomes "123, 456,123" after trimming and dropping the
            // trailing comma, then "123,456" after splitting, trimming, dropping empties and
            // removing duplicates. Blank input gives an empty string, which later marks the item
            // as having no barcode.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            input = input.Trim();
            if (input.EndsWith(","))
                input = input.Substring(0, input.Length - 1);

            IEnumerable<string> parts = input
                .Split(',')
                .Select(b => b.Trim())
                .Where(b => b.Length > 0)
                .Distinct();

            return string.Join(",", parts);
        }

        private static async Task<GroupModel> ResolveGroupAsync(string name, List<GroupModel> groups, AddData addData)
        {
            // A blank name gives null; otherwise a case-insensitive name match is returned, or a
            // new group is created with the name in both text arguments and appended to the shared
            // list.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            GroupModel hit = groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
            if (hit != null)
                return hit;

            int newId = await addData.VareGruppeAsync(0, name, name, false, false, null);
            GroupModel created = new GroupModel { Id = newId, Name = name };
            groups.Add(created);
            return created;
        }

        private static async Task<CategoryModel> ResolveCategoryAsync(string name, List<CategoryModel> categories, AddData addData)
        {
            // Same pattern as the group lookup: null for a blank name, a case-insensitive match,
            // or a newly created category added to the list.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            CategoryModel hit = categories.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (hit != null)
                return hit;

            int newId = await addData.CategoryAsync(0, name);
            CategoryModel created = new CategoryModel { Id = newId, Name = name };
            categories.Add(created);
            return created;
        }

        private static async Task<ProducerModel> ResolveProducerAsync(string name, List<ProducerModel> producers, AddData addData)
        {
            // Same pattern again: null for a blank name, a case-insensitive match, or a newly
            // created producer added to the list.
            if (string.IsNullOrWhiteSpace(name))
                return null;

            ProducerModel hit = producers.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (hit != null)
                return hit;

            int newId = await addData.ProducerAsync(0, name);
            ProducerModel created = new ProducerModel { Id = newId, Name = name };
            producers.Add(created);
            return created;
        }

        // Picks the matching VAT percent, falls back to default tax, then any
        private static TaxModel ResolveTax(decimal taxPercent, List<TaxModel> taxes)
        {
            // An exact percent match wins, e.g. 25 matches a tax whose Percent is 25; otherwise
            // the tax flagged DefaultTax, otherwise the first one. An empty list gives null, which
            // validation reports as "Missing tax".
            TaxModel hit = taxes.FirstOrDefault(t => t.Percent == taxPercent);
            if (hit == null)
                hit = taxes.FirstOrDefault(t => t.DefaultTax) ?? taxes.FirstOrDefault();
            return hit;
        }
    }
}
