/*
 * Reads settings, lookup lists and user records from the database through _context. Each method
 * either calls a stored procedure with a dictionary of '@'-prefixed parameters or runs an EXEC
 * text query, and maps the rows to a model type. Apart from GetUserLanguage and UserLoginAsync,
 * each method catches any exception and returns an empty list or a new, empty model. Its callers
 * therefore never get null and cannot tell a missing row from a failed call. GetUserLanguage also
 * writes the translations onto a window's named controls, so it must run where that window's
 * controls can be changed.
 */
using System.Linq;

namespace Pos_dk.Repository
{
    public partial class GetData
    {
        #region UserLanguage
        /// <summary>
        /// Loads the translation rows for ucName in the user's language and writes each row onto
        /// the control of window whose registered name equals the row's Name. The kind of control,
        /// and so whether Text, Content or Header is set, is chosen from the name's prefix. It
        /// returns the rows when all were applied, and an empty list when applying them threw.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.LanguageModel>> GetUserLanguage(System.Windows.Window window, string ucName)
        {
            // A null language falls back to "English". An empty string is not null, so it is sent
            // as it is.
            var userLanguage = Helper.GlobalInfo.Userlanguage ?? "English";
            // The "@Window" key carries the ucName text, not the window object. A null ucName is
            // sent as "".
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "@Window", ucName ?? "" },
                { "@UserLanguage", userLanguage }
            };
            // This call sits outside the try, so a failing query reaches the caller instead of the
            // message box. There is no ConfigureAwait(false) here, so when the method is called
            // from the UI thread the loop below resumes on that thread, which the control updates
            // need. If list were null, the foreach would throw inside the try and end in the
            // message box.
            var list = await _context.ExecuteStoredProcedureAsync<Models.LanguageModel>("Language_Get", parameters);

            try
            {
                // Each row is matched against the prefixes in turn. For example, Name "btnSave"
                // with Language "Gem" finds the element named btnSave, casts it to Button and sets
                // its Content to "Gem". Rows whose name has none of the prefixes are ignored, and
                // names the window does not know give null and are skipped.
                foreach (var x in list)
                {
                    if (x.Name.StartsWith("TextBlock"))
                    {
                        // This is a direct cast. If an element under a matching name has another
                        // type, an InvalidCastException ends the loop: the message box is shown,
                        // later rows are not applied, and controls already set keep their new
                        // text.
                        var block = (System.Windows.Controls.TextBlock)window.FindName(x.Name);
                        if (block != null)
                            block.Text = x.Language;
                    }
                    // A name such as "btnOk" is set as button content, not as text, because Button
                    // has no Text property.
                    if (x.Name.StartsWith("btn"))
                    {
                        var block = (System.Windows.Controls.Button)window.FindName(x.Name);
                        if (block != null)
                            block.Content = x.Language;
                    }
                    // The "cb" prefix is read as a CheckBox, so a ComboBox named with "cb" would
                    // fail the cast and stop the loop.
                    if (x.Name.StartsWith("cb"))
                    {
                        var block = (System.Windows.Controls.CheckBox)window.FindName(x.Name);
                        if (block != null)
                            block.Content = x.Language;
                    }
                    if (x.Name.StartsWith("TabItem"))
                    {
                        var block = (System.Windows.Controls.TabItem)window.FindName(x.Name);
                        if (block != null)
                            block.Header = x.Language;
                    }
                    // The "vc" prefix and the "GridViewColumn" prefix below both set a
                    // GridViewColumn's Header, so either naming style gets translated.
                    if (x.Name.StartsWith("vc"))
                    {
                        var block = (System.Windows.Controls.GridViewColumn)window.FindName(x.Name);
                        if (block != null)
                            block.Header = x.Language;
                    }
                    if (x.Name.StartsWith("GridViewColumn"))
                    {
                        var block = (System.Windows.Controls.GridViewColumn)window.FindName(x.Name);
                        if (block != null)
                            block.Header = x.Language;
                    }
                    // A DataGridTextColumn is located and cast like any other control here, and
                    // its Header receives the translation.
                    if (x.Name.StartsWith("DataGridTextColumn"))
                    {
                        var block = (System.Windows.Controls.DataGridTextColumn)window.FindName(x.Name);
                        if (block != null)
                            block.Header = x.Language;
                    }
                    // Label content is replaced with the plain translated string, so any content
                    // the label held before is dropped.
                    if (x.Name.StartsWith("label"))
                    {
                        var block = (System.Windows.Controls.Label)window.FindName(x.Name);
                        if (block != null)
                            block.Content = x.Language;
                    }
                    // A ComboBoxItem gets the translation as its Content, which is what the list
                    // shows for that item.
                    if (x.Name.StartsWith("ComboBoxItem"))
                    {
                        var block = (System.Windows.Controls.ComboBoxItem)window.FindName(x.Name);
                        if (block != null)
                            block.Content = x.Language;
                    }
                }
                // Every row the procedure returned is handed back, including rows that matched no
                // control.
                return list;
            }
            catch (System.Exception ex)
            {
                // ShowDialog blocks until the user closes the box. The method then returns the
                // empty list below instead of the rows.
                new View.MessageBoxCustom(ex.Message, View.MessageType.Error, View.MessageButtons.Ok).ShowDialog();
            }
            return new System.Collections.Generic.List<Models.LanguageModel>();
        }
        #endregion

        #region VexelPayAsync
        /// <summary>
        /// Fetches the settings row for the current computer, taken from
        /// Helper.GlobalInfo.ComputerId. If several rows come back only the first is kept; no row
        /// or any error gives a new, empty model.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.VexelPay.VexelPayModel> VexelPayAsync()
        {
            try
            {
                // The computer id is written into the command text itself. For example, ComputerId
                // 7 gives "EXEC VexelPay_Get @ComputerId=7", so the value must format as a plain
                // number literal.
                string query = $"EXEC VexelPay_Get @ComputerId={Helper.GlobalInfo.ComputerId}";
                var list = await _context.ExecuteQueryAsync<Models.VexelPay.VexelPayModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.VexelPay.VexelPayModel();
            }
            catch (System.Exception)
            {
                return new Models.VexelPay.VexelPayModel();
            }
        }
        #endregion

        #region FiskalySettingAsync
        /// <summary>
        /// Unlike the methods that read the global computer id, this one takes the id from its
        /// caller. A caller can therefore read another computer's setting.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.Fiskaly.FiskalySettingModel> FiskalySettingAsync(int computerId)
        {
            try
            {
                string query = $"EXEC FiskalySetting_GET @ComputerId={computerId}";
                var list = await _context.ExecuteQueryAsync<Models.Fiskaly.FiskalySettingModel>(query).ConfigureAwait(false);
                // An empty model here means the row was missing or the call failed; callers have
                // to recognise that from the model's field values.
                return list?.FirstOrDefault() ?? new Models.Fiskaly.FiskalySettingModel();
            }
            catch (System.Exception)
            {
                return new Models.Fiskaly.FiskalySettingModel();
            }
        }
        #endregion

        #region AllMasterData

        #region GroupsAsync 
        /// <summary>
        /// Searches groups by text. A null search is sent as "" so the parameter is never null;
        /// what "" matches is decided by the procedure.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.GroupModel>> GroupsAsync(string search = "")
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Input", search ?? "" }
                };
                var list = await _context.ExecuteStoredProcedureAsync<Models.GroupModel>("VareGruppe_Search", parameters).ConfigureAwait(false);

                // ToList copies the rows into a new List, so callers may change it without
                // touching whatever _context returned.
                return list?.ToList() ?? new System.Collections.Generic.List<Models.GroupModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.GroupModel>();
            }
        }
        #endregion

        #region UnitsAsync
        /// <summary>
        /// Returns every unit row. The query has no parameters, so the result is the same for every
        /// computer and user.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.UnitModel>> UnitsAsync()
        {
            try
            {
                string query = $"EXEC Unit_Get ";
                var list = await _context.ExecuteQueryAsync<Models.UnitModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.UnitModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.UnitModel>();
            }
        }
        #endregion

        #region Terminals
        /// <summary>
        /// Returns the terminal rows, or an empty list when the query fails. An empty result gives
        /// no sign of which of the two happened.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.TerminalModel>> TerminalsAsync()
        {
            try
            {
                var query = $"EXEC Terminal_Get ";
                var list = await _context.ExecuteQueryAsync<Models.TerminalModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.TerminalModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.TerminalModel>();
            }
        }
        #endregion

        #region DankortInfo
        /// <summary>
        /// Reads the card-info row for the current computer and keeps only the first row; the extra
        /// space in the command text does not matter to EXEC.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.DankortModel> DankortInfoAsync()
        {
            try
            {
                string query = $"EXEC DankortInfo_Get  @ComputerId={Helper.GlobalInfo.ComputerId}";
                var list = await _context.ExecuteQueryAsync<Models.DankortModel>(query).ConfigureAwait(false);

                return list?.FirstOrDefault() ?? new Models.DankortModel();
            }
            catch (System.Exception)
            {
                return new Models.DankortModel();
            }
        }
        #endregion

        #region CountryLanguage
        /// <summary>
        /// Returns the country and language pairs as the procedure orders them, because no sorting
        /// is done here.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.CountryLanguageModel>> CountryLanguageAsync()
        {
            try
            {
                string query = $"EXEC CountryLanguage_Get ";
                var list = await _context.ExecuteQueryAsync<Models.CountryLanguageModel>(query).ConfigureAwait(false);

                return list?.ToList() ?? new System.Collections.Generic.List<Models.CountryLanguageModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.CountryLanguageModel>();
            }
        }
        #endregion

        #region FunctionLine
        /// <summary>
        /// Returns all function-line rows unfiltered; any filtering by computer or user is up to
        /// the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.FunctionLineModel>> FunctionLineAsync()
        {
            try
            {
                string query = $"EXEC FunctionLine_Get ";
                var list = await _context.ExecuteQueryAsync<Models.FunctionLineModel>(query).ConfigureAwait(false);

                return list?.ToList() ?? new System.Collections.Generic.List<Models.FunctionLineModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.FunctionLineModel>();
            }
        }
        #endregion

        #region ScalesAsync
        /// <summary>
        /// Returns the scale rows; a failed read looks the same as a database with no scales.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.ScaleModel>> ScalesAsync()
        {
            try
            {
                string query = $"EXEC Scale_Get ";
                var list = await _context.ExecuteQueryAsync<Models.ScaleModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.ScaleModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.ScaleModel>();
            }
        }
        #endregion

        #region CountriesAsync
        /// <summary>
        /// Returns all rows of Country_GetAll. CountryAsync below runs a different procedure and
        /// keeps one row.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.CountryModel>> CountriesAsync()
        {
            try
            {
                string query = $"EXEC Country_GetAll ";
                var list = await _context.ExecuteQueryAsync<Models.CountryModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.CountryModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.CountryModel>();
            }
        }
        #endregion

        #region CountryAsync
        /// <summary>
        /// Keeps only the first row of Country_Get; without one, the result is a CountryModel with
        /// default field values.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.CountryModel> CountryAsync()
        {
            try
            {
                string query = $"EXEC Country_Get ";
                var list = await _context.ExecuteQueryAsync<Models.CountryModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.CountryModel();
            }
            catch (System.Exception)
            {
                return new Models.CountryModel();
            }
        }
        #endregion

        #region CategoriesAsync
        /// <summary>
        /// Category search built the same way as GroupsAsync, with null turned into "".
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.CategoryModel>> CategoriesAsync(string search = "")
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Input", search ?? "" }
                };
                var list = await _context.ExecuteStoredProcedureAsync<Models.CategoryModel>("Category_Search", parameters).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.CategoryModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.CategoryModel>();
            }
        }
        #endregion

        #region ItemsSearchAsync
        /// <summary>
        /// The rows are requested as plain strings rather than a model, so the result is a list of
        /// texts only, not item records.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> ItemsSearchAsync(string search)
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Input", search ?? "" }
                };
                var list = await _context.ExecuteStoredProcedureAsync<string>("Varelager_Search", parameters).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<string>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<string>();
            }
        }
        #endregion
        #endregion

        #region FlatPaySettings
        #region FlatPaySettingsAsync
        /// <summary>
        /// Reads the settings row for the current computer. The trailing space in the text is
        /// harmless, and a missing row gives a new model.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.FlatPay.FlatPayModel> FlatPayAsync()
        {
            try
            {
                var query = $"EXEC FlatPay_GetByComputerId @ComputerId={Helper.GlobalInfo.ComputerId} ";
                var list = await _context.ExecuteQueryAsync<Models.FlatPay.FlatPayModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.FlatPay.FlatPayModel();
            }
            catch (System.Exception)
            {
                return new Models.FlatPay.FlatPayModel();
            }
        }
        #endregion
        #region VerifoneP400AdminFunctionAsync
        /// <summary>
        /// Returns the admin function rows in the procedure's order; the list is not tied to a
        /// computer.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.VerifoneP400AdminFunctionModel>> VerifoneP400AdminFunctionAsync()
        {
            try
            {
                string query = $"EXEC VerifoneP400AdminFunction_Get ";
                var list = await _context.ExecuteQueryAsync<Models.VerifoneP400AdminFunctionModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.VerifoneP400AdminFunctionModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.VerifoneP400AdminFunctionModel>();
            }
        }
        #endregion
        #region FlatPaySaleHeaderAsync
        public async System.Threading.Tasks.Task<Models.FlatPay.FlatPaySaleHeaderModel> FlatPaySaleHeaderAsync(int saleHeaderId)
        {
            try
            {
                var query = $"EXEC FlatPay_SaleHeader_Get @SaleHeaderId={saleHeaderId} ";
                var list = await _context.ExecuteQueryAsync<Models.FlatPay.FlatPaySaleHeaderModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.FlatPay.FlatPaySaleHeaderModel();
            }
            catch (System.Exception)
            {
                return new Models.FlatPay.FlatPaySaleHeaderModel();
            }
        }
        #endregion
        #endregion

        #region UsersAsync
        /// <summary>
        /// Searches users with the same null-to-"" rule as the other search methods, so a null
        /// search never reaches the procedure as null.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.UserModel>> UsersAsync(string search)
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Input", search ?? "" }
                };
                var list = await _context.ExecuteStoredProcedureAsync<Models.UserModel>("LoginInfo_Search", parameters).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.UserModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.UserModel>();
            }
        }
        #endregion

        #region UserAsync
        /// <summary>
        /// Checks a name and a user name together and returns the first matching user or an empty
        /// model. Unlike the search methods, both values are sent as given, even when null, and the
        /// caller judges existence from the returned model's fields.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.UserModel> UserAsync(string name, string userName)
        {
            try
            {
                string storedProcedureName = "LoginInfo_IsUserNameExists";
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Name", name },
                    { "@UserName", userName }
                };
                var result = await _context.ExecuteStoredProcedureAsync<Models.UserModel>(storedProcedureName, parameters).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new Models.UserModel();
            }
            catch (System.Exception)
            {
                return new Models.UserModel();

            }
        }
        #endregion

        #region UserLoginAsync 
        /// <summary>
        /// Unlike the other readers, this method lets failures reach the caller. A wrong user name
        /// or password gives an empty model, while a database error gives an exception, so callers
        /// can tell the two apart.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.UserModel> UserLoginAsync(string userName, string password)
        {
            try
            {
                string storedProcedureName = "LoginInfo_Login";
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@UserName", userName },
                    { "@Password", password }
                };
                var result = await _context.ExecuteStoredProcedureAsync<Models.UserModel>(storedProcedureName, parameters).ConfigureAwait(false);
                return result?.FirstOrDefault() ?? new Models.UserModel();
            }
            catch (System.Exception)
            {
                // The bare throw rethrows the caught exception with its original stack trace, so
                // the caller sees where the failure actually happened.
                throw;
            }
        }
        #endregion

        #region UserLoginAdminAsync
        /// <summary>
        /// Takes no arguments and keeps the first row the admin procedure returns, or an empty
        /// model.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.UserModel> UserLoginAdminAsync()
        {
            try
            {
                string query = "EXEC LoginInfo_GetAdmin ";
                var list = await _context.ExecuteQueryAsync<Models.UserModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.UserModel();
            }
            catch (System.Exception)
            {
                return new Models.UserModel();
            }
        }
        #endregion

        #region UserRightsAsync 
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.UserRightModel>> UserRightsAsync(int userId)
        {
            try
            {
                string query = $"EXEC UserRight_Get @UserId={userId} ";
                var list = await _context.ExecuteQueryAsync<Models.UserRightModel>(query).ConfigureAwait(false);

                return list?.ToList() ?? new System.Collections.Generic.List<Models.UserRightModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.UserRightModel>();
            }
        }
        #endregion

        #region TaxXmlFirstSaleHeaderAsync
        /// <summary>
        /// Keeps the first row of the first-invoice query; with no sales yet, the caller gets a
        /// SaleHeaderModel with default values.
        /// </summary>
        public async System.Threading.Tasks.Task<Models.SaleHeaderModel> TaxXmlFirstSaleHeaderAsync()
        {
            try
            {
                string query = "EXEC TaxXml_SaleHeader_GetFirstInvoice ";
                var list = await _context.ExecuteQueryAsync<Models.SaleHeaderModel>(query).ConfigureAwait(false);
                return list?.FirstOrDefault() ?? new Models.SaleHeaderModel();
            }
            catch (System.Exception)
            {
                return new Models.SaleHeaderModel();
            }
        }
        #endregion

        #region LanguagesAsync 
        /// <summary>
        /// Reads the language names as plain strings and sorts them before returning.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> LanguagesAsync()
        {
            try
            {
                string query = "EXEC Sprog_GetColumns ";
                var list = await _context.ExecuteQueryAsync<string>(query).ConfigureAwait(false);
                // OrderBy uses the default string comparer of the current culture. For example,
                // "English", "Dansk", "Deutsch" come back as "Dansk", "Deutsch", "English".
                return list?.OrderBy(x => x).ToList() ?? new System.Collections.Generic.List<string>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<string>();
            }
        }
        #endregion

        #region ColorsAsync
        /// <summary>
        /// Returns all colour rows, or an empty list if the read fails.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.ColorModel>> ColorsAsync()
        {
            try
            {
                string query = $"EXEC Color_Get ";
                var list = await _context.ExecuteQueryAsync<Models.ColorModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.ColorModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.ColorModel>();
            }
        }
        #endregion

        #region ProducersAsync
        /// <summary>
        /// The parameterless overload returns every producer; the overload below filters them by
        /// text.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.ProducerModel>> ProducersAsync()
        {
            try
            {
                string query = $"EXEC Producer_Get ";
                var list = await _context.ExecuteQueryAsync<Models.ProducerModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.ProducerModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.ProducerModel>();
            }
        }

        /// <summary>
        /// Producer search with the same null-to-"" handling, using Producer_Search instead of
        /// Producer_Get.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.ProducerModel>> ProducersAsync(string search)
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "@Input", search ?? "" }
                };
                var list = await _context.ExecuteStoredProcedureAsync<Models.ProducerModel>("Producer_Search", parameters).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.ProducerModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.ProducerModel>();
            }
        }
        #endregion

        #region TouchLineByItemIdAsync 
        /// <summary>
        /// Touch lines for one item id, written into the command text like the other numeric ids;
        /// no match or an error gives an empty list.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.TouchLineModel>> TouchLineByItemIdAsync(int itemId)
        {
            try
            {
                string query = $"EXEC Touchline_GetByItemId @ItemId={itemId}";
                var list = await _context.ExecuteQueryAsync<Models.TouchLineModel>(query).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.TouchLineModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.TouchLineModel>();
            }
        }
        #endregion

        #region TouchLineSearchAsync
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Models.ItemTouchModel>> TouchLineSearchAsync(int touchHeaderId, string search)
        {
            try
            {
                // Here the parameters are an anonymous object with the properties touchHeaderId
                // and search, not a dictionary with '@' keys. A null search is passed on as null
                // rather than "".
                var list = await _context.ExecuteStoredProcedureAsync<Models.ItemTouchModel>("Touchline_Search", new { touchHeaderId, search }).ConfigureAwait(false);
                return list?.ToList() ?? new System.Collections.Generic.List<Models.ItemTouchModel>();
            }
            catch (System.Exception)
            {
                return new System.Collections.Generic.List<Models.ItemTouchModel>();
            }
        }
        #endregion
    }

}
