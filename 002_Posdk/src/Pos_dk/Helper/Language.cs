/*
 * Loads translated UI text for one screen from the stored procedure dbo.Language_Get and applies
 * it. Each overload first picks a language: the caller's argument where there is one, then
 * GlobalInfo.Userlanguage, then "English". It then runs the procedure with the screen name and
 * reads rows of Name and Language. A row whose Name starts with a control-type prefix is looked up
 * by that name on the given UserControl or Window, and that element's text, content or header is
 * replaced. Rows starting with "m" (and, in the UserControl overload, "imageBtn") go into the
 * returned dictionary instead. Errors are logged and shown in a dialog, and whatever was collected
 * up to that point is still returned.
 */
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Pos_dk.Helper
{
    public class Language
    {
        /// <summary>
        /// Async variant for a UserControl. The prefix tests form an else-if chain, so each row
        /// reaches at most one branch, and names are compared case-sensitively. As a result
        /// "CheckBox" and "cb" are separate branches that both set a CheckBox's Content. Controls
        /// are changed after the await, so this has to run on the thread that owns userControl;
        /// awaiting from the UI thread without ConfigureAwait resumes there.
        /// </summary>
        public static async Task<Dictionary<string, string>> GetUserLanguage(UserControl userControl, string ucName, string userlanguage = "")
        {
            // Holds message texts keyed by row Name; it is returned even when reading stops early
            // on an error.
            Dictionary<string, string> messageName = new Dictionary<string, string>();
            try
            {
                string _ConnectionString = GlobalInfo.ConnectionString;

                using (SqlConnection conn = new SqlConnection(_ConnectionString))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.Language_Get", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@Window", ucName));
                        // Language precedence: a non-blank userlanguage argument wins, then a
                        // non-empty GlobalInfo.Userlanguage, then "English". For example, an
                        // argument of " " counts as blank and falls through to the global setting.
                        // A global value of " " is sent as-is, because that check only rejects
                        // null and empty.
                        if (!string.IsNullOrWhiteSpace(userlanguage))
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", userlanguage));
                        }
                        else if (string.IsNullOrEmpty(GlobalInfo.Userlanguage))
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", "English"));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", GlobalInfo.Userlanguage));
                        }
                        // 120 seconds rather than the SqlCommand default of 30.
                        cmd.CommandTimeout = 120;
                        SqlDataReader rdr = null;

                        SqlDataReader line = null;
                        // Only the execute call is asynchronous; Open above and each Read below
                        // block the calling thread.
                        rdr = await cmd.ExecuteReaderAsync();
                        line = rdr;
                        while (line.Read())
                        {
                            if (line["Name"].ToString().StartsWith("TextBlock"))
                            {

                                // FindName returns null when no element of that name is registered
                                // in the control's name scope, so rows without a matching element
                                // are skipped. An element of a different type makes the cast throw
                                // InvalidCastException, which ends the loop through the catch
                                // below.
                                var tb = (TextBlock)userControl.FindName(line["Name"].ToString()); if (tb != null) { tb.Text = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("m"))
                            {
                                // Dictionary.Add throws on a repeated Name, which stops reading at
                                // that row, so later rows are not applied.
                                messageName.Add(line["Name"].ToString(), line["Language"].ToString());
                            }
                            else if (line["Name"].ToString().StartsWith("btn"))
                            {
                                var btn = (Button)userControl.FindName(line["Name"].ToString()); if (btn != null) { btn.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("CheckBox"))
                            {
                                var cb = ((CheckBox)userControl.FindName(line["Name"].ToString())); if (cb != null) { cb.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("cb"))
                            {
                                var cb = ((CheckBox)userControl.FindName(line["Name"].ToString())); if (cb != null) { cb.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("TabItem"))
                            {
                                // Tab headers are upper-cased here, e.g. "Sales" becomes "SALES";
                                // the Window overload keeps the stored casing.
                                var tab = (TabItem)userControl.FindName(line["Name"].ToString()); if (tab != null) { tab.Header = line["Language"].ToString().ToUpper(); }
                            }
                            else if (line["Name"].ToString().StartsWith("vc"))
                            {
                                // Both the vc and GridViewColumn prefixes set GridViewColumn
                                // headers.
                                var vc = (GridViewColumn)userControl.FindName(line["Name"].ToString()); if (vc != null) { vc.Header = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("GridViewColumn"))
                            {
                                var GridViewColumn = (GridViewColumn)userControl.FindName(line["Name"].ToString()); if (GridViewColumn != null) { GridViewColumn.Header = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("DataGridTextColumn"))
                            {
                                var DataGridTextColumn = (DataGridTextColumn)userControl.FindName(line["Name"].ToString()); if (DataGridTextColumn != null) { DataGridTextColumn.Header = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("DataGridTemplateColumn"))
                            {
                                var DataGridTemplateColumn = (DataGridTemplateColumn)userControl.FindName(line["Name"].ToString()); if (DataGridTemplateColumn != null) { DataGridTemplateColumn.Header = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("label"))
                            {
                                var DataGridTemplateColumn = (Label)userControl.FindName(line["Name"].ToString()); if (DataGridTemplateColumn != null) { DataGridTemplateColumn.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("ComboBoxItem"))
                            {
                                var cob = (ComboBoxItem)userControl.FindName(line["Name"].ToString()); if (cob != null) { cob.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("RadioButton"))
                            {
                                var rd = (RadioButton)userControl.FindName(line["Name"].ToString()); if (rd != null) { rd.Content = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("Hyperlink"))
                            {
                                // For this prefix the Language column holds a link target, not
                                // display text. new Uri throws UriFormatException unless the value
                                // is an absolute URI, and that also lands in the catch.
                                var hy = (Hyperlink)userControl.FindName(line["Name"].ToString()); if (hy != null) { hy.NavigateUri = new Uri(line["Language"].ToString()); }
                            }
                            else if (line["Name"].ToString().StartsWith("TextBox"))
                            {
                                var tx = (TextBox)userControl.FindName(line["Name"].ToString()); if (tx != null) { tx.Text = line["Language"].ToString(); }
                            }
                            else if (line["Name"].ToString().StartsWith("imageBtn"))
                            {
                                // Unlike the "m" branch, a repeated imageBtn name is skipped
                                // rather than thrown, so the first row's text is kept.
                                var obj = messageName.Any(x => x.Key == line["Name"].ToString()); if (!obj) { messageName.Add(line["Name"].ToString(), line["Language"].ToString()); }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure (connection, procedure, cast or duplicate key) is logged and shown
                // modally, then the partial dictionary is returned.
                GlobalInfo.WriteLog("GetUserLanguage", "Error", e.Message);
                new MessageBoxCustom(e.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return messageName;
        }
        /// <summary>
        /// Synchronous variant for a Window that takes no language argument. Its prefix tests are
        /// separate ifs, but none of its prefixes can match the same name, so each row still hits
        /// at most one branch. CheckBox, DataGridTemplateColumn, RadioButton, Hyperlink, TextBox
        /// and imageBtn rows are ignored here.
        /// </summary>
        public static Dictionary<string, string> GetUserLanguage(Window window, string ucName)
        {
            Dictionary<string, string> messageName = new Dictionary<string, string>();
            try
            {

                using (SqlConnection conn = new SqlConnection(GlobalInfo.ConnectionString))
                {


                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.Language_Get", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@Window", ucName));
                        // Same fallback as the async overload, minus the explicit argument: a null
                        // or empty GlobalInfo.Userlanguage sends "English".
                        if (string.IsNullOrEmpty(GlobalInfo.Userlanguage))
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", "English"));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", GlobalInfo.Userlanguage));
                        }
                        cmd.CommandTimeout = 120;
                        SqlDataReader line = null;
                        line = cmd.ExecuteReader();
                        while (line.Read())
                        {
                            if (line["Name"].ToString().StartsWith("TextBlock"))
                            {

                                var tb = (TextBlock)window.FindName(line["Name"].ToString()); if (tb != null) { tb.Text = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("m"))
                            {
                                messageName.Add(line["Name"].ToString(), line["Language"].ToString());
                            }

                            if (line["Name"].ToString().StartsWith("btn"))
                            {
                                var btn = (Button)window.FindName(line["Name"].ToString()); if (btn != null)
                                {
                                    btn.Content = line["Language"].ToString();
                                }
                            }
                            if (line["Name"].ToString().StartsWith("cb"))
                            {
                                var cb = ((CheckBox)window.FindName(line["Name"].ToString())); if (cb != null) { cb.Content = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("TabItem"))
                            {
                                // Unlike the UserControl overload, tab headers keep the casing
                                // stored in the database.
                                var tab = (TabItem)window.FindName(line["Name"].ToString()); if (tab != null) { tab.Header = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("vc"))
                            {
                                var vc = (GridViewColumn)window.FindName(line["Name"].ToString()); if (vc != null) { vc.Header = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("GridViewColumn"))
                            {
                                var GridViewColumn = (GridViewColumn)window.FindName(line["Name"].ToString()); if (GridViewColumn != null) { GridViewColumn.Header = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("DataGridTextColumn"))
                            {
                                var DataGridTextColumn = (DataGridTextColumn)window.FindName(line["Name"].ToString()); if (DataGridTextColumn != null) { DataGridTextColumn.Header = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("label"))
                            {
                                var DataGridTemplateColumn = (Label)window.FindName(line["Name"].ToString()); if (DataGridTemplateColumn != null) { DataGridTemplateColumn.Content = line["Language"].ToString(); }
                            }
                            if (line["Name"].ToString().StartsWith("ComboBoxItem"))
                            {
                                var cob = (ComboBoxItem)window.FindName(line["Name"].ToString()); if (cob != null) { cob.Content = line["Language"].ToString(); }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetUserLanguage", "Error", e.Message);
                new MessageBoxCustom(e.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return messageName;
        }
        /// <summary>
        /// Message-only variant: it reads the same rows but keeps only names starting with "m" and
        /// touches no UI element.
        /// </summary>
        public static Dictionary<string, string> GetUserLanguage(string ucName)
        {
            Dictionary<string, string> messageName = new Dictionary<string, string>();
            try
            {

                using (SqlConnection conn = new SqlConnection(GlobalInfo.ConnectionString))
                {


                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("dbo.Language_Get", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@Window", ucName));
                        if (string.IsNullOrEmpty(GlobalInfo.Userlanguage))
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", "English"));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@UserLanguage", GlobalInfo.Userlanguage));
                        }
                        cmd.CommandTimeout = 120;
                        SqlDataReader line = null;
                        line = cmd.ExecuteReader();
                        while (line.Read())
                        {
                            if (line["Name"].ToString().StartsWith("m"))
                            {
                                // A duplicate "m" name throws here too and ends reading with the
                                // entries gathered so far.
                                messageName.Add(line["Name"].ToString(), line["Language"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetUserLanguage", "Error", e.Message);
                new MessageBoxCustom(e.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            return messageName;
        }
    }
}
