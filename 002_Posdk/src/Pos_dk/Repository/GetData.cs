/*
 * Provides database access: a lazily created singleton builds IxbenixDataContext objects from the
 * global connection string, and each context runs Dapper text queries or stored procedures on a
 * new SqlConnection. Failures are not thrown to the caller. They are appended to the log file and
 * returned as a null list. The helper methods turn nullable values and user text into SQL literal
 * fragments, such as NULL, quoted dates, 0/1 flags or dot-decimal numbers, for callers that build
 * query text by concatenation.
 */
using Dapper;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Pos_dk.Repository
{
    // A singleton that hands out new IxbenixDataContext instances
    public sealed class IxbenixDataContextSingleton
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once, even when several threads
        /// ask for it first at the same time.
        /// </summary>
        private static readonly Lazy<IxbenixDataContextSingleton> lazyInstance =
            new Lazy<IxbenixDataContextSingleton>(() => new IxbenixDataContextSingleton());

        public static IxbenixDataContextSingleton Instance => lazyInstance.Value;

        private readonly string _connectionString;

        private IxbenixDataContextSingleton()
        {
            // The connection string is read once, when the singleton is first built. Later changes
            // to GlobalInfo.ConnectionString do not reach contexts made by GetContext.
            _connectionString = GlobalInfo.ConnectionString;
        }

        /// <summary>
        /// Each call returns a new context and the singleton keeps no reference to it, so disposing
        /// it is up to the caller.
        /// </summary>
        public IxbenixDataContext GetContext() => new IxbenixDataContext(_connectionString);
    }
    public class IxbenixDataContext : DataContext
    {
        public IxbenixDataContext(string connectionString) : base(connectionString)
        {

        }

        public async Task<List<T>> ExecuteQueryAsync<T>(string query)
        {
            try
            {
               
                // The connection comes from GlobalInfo.ConnectionString, not from the string
                // passed to this context's constructor.
                using (var connection = new SqlConnection(GlobalInfo.ConnectionString))
                {
                    await connection.OpenAsync().ConfigureAwait(false);
                    // ToList materializes the rows before the using block closes the connection.
                    // The 300 is a command timeout in seconds.
                    return (await connection.QueryAsync<T>(query, commandType: CommandType.Text, commandTimeout: 300).ConfigureAwait(false)).ToList();
                }
                    
            }
            catch (Exception e)
            {
                try
                {
                    // The log file is opened in append mode and gets one semicolon-separated line
                    // per failure. Errors while logging are swallowed.
                    using (StreamWriter file = new StreamWriter(GlobalInfo.EvmeBexLogFilePath, true))
                        file.WriteLine($"{DateTime.Now};query:{query};{e.Message}");
                }
                catch (Exception) { }
                // A failure gives null, not an empty list, so callers must check for null before
                // using the result.
                return null;
            }
        }

        public async Task<List<T>> ExecuteStoredProcedureAsync<T>(string query, object parameters = null)
        {
            
            {
                try
                {
                    
                    using (var connection = new SqlConnection(GlobalInfo.ConnectionString))
                    {
                        await connection.OpenAsync().ConfigureAwait(false);
                        // Parameters are passed to Dapper as the stored procedure's named
                        // arguments. Null means the procedure is called without arguments.
                        return (await connection.QueryAsync<T>(query, param: parameters, commandType: CommandType.StoredProcedure, commandTimeout: 300)).ToList().ToList();
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        using (StreamWriter file = new StreamWriter(GlobalInfo.EvmeBexLogFilePath, true))
                            file.WriteLine($"{DateTime.Now};query:{query};{e.Message}");
                    }
                    catch (Exception) { }
                    return null;
                }
            }
        }


        #region Helpenrs

        public string GetDatabaseDateFormat(DateTime? date)
        {
            if (date == null)
                return "NULL";
            // Produces a quoted literal with millisecond precision, or the bare keyword NULL, so
            // it can be placed directly in SQL text.
            return $"'{date:yyyy-MM-dd HH:mm:ss.fff}'";

        }

        public string GetDatabaseDateOnlyFormat(DateTime? date)
        {
            if (date == null)
                return "NULL";
            return $"'{date:yyyy-MM-dd}'";

        }

        // divide by 1000 if measurement is gram else return itself
        public string GetPrice(int unitId,string price)
        {
            var value = price.ReturnDecimalFromText();
            int divide = unitId == (int)Enums.SupportedUnits.Weight ? 1000 : 1;

            // With the weight unit, a parsed value of 1500 becomes 1.5. Any comma from a
            // comma-decimal culture is turned into a dot for SQL.
            return (value / divide).ToString().Replace(',', '.');
        }
        public decimal GetDecimalPrice(int unitId, string price)
        {
            var value = price.ReturnDecimalFromText();
            int divide = unitId == (int)Enums.SupportedUnits.Weight ? 1000 : 1;

            return (value / divide);
        }

        public string GetNullIfStringIsEmpty(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return "NULL";
            // Single quotes are doubled so the text stays inside the literal, for example it's
            // becomes 'it''s'.
            return $"'{input.Replace("'", "''")}'";
        }

        public string GetNumberValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "0";
            // Only the decimal comma is replaced. The text is not otherwise checked to be a
            // number.
            return value.Replace(',', '.');
        }

        public int GetIntValue(string value)
        {
            // TryParse sets res to 0 when parsing fails, so bad or empty input gives 0.
            int.TryParse(value, out int res);
            return res;
        }
        public string GetNullIfBoolIsEmpty(bool? data)
        {
            if (data == null)
                return "NULL";
            // Maps to a SQL bit literal. NULL is kept distinct from false.
            return data.Value ? "1" : "0";
        }
        #endregion

    }

}
