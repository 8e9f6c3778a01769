/*
 * Keeps store databases in step with one script file. When GlobalInfo.Server is "devpc", it writes
 * every stored-procedure definition to DB\StoredProcedure.sql, two folders above the app's base
 * directory, with a GO line after each. For any other setting, it reads such a script, splits it
 * into batches at GO lines and runs the batches against every store database. With "local", the
 * targets are LocalDB connections built from .mdf files. Otherwise, they are server databases
 * whose names contain pos_dk, reached by rewriting the main connection string. Failures are
 * written to the log and never thrown.
 */
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Pos_dk.Helper;

public class UpdateDatabase
{
    /// <summary>
    /// Runs only when the server setting is "devpc"; any other value returns before the database is
    /// queried. The StreamWriter overwrites any existing file instead of appending to it.
    /// </summary>
    public static async System.Threading.Tasks.Task GetStoredProceduresFromDbToLocalFile()
    {
        if (GlobalInfo.Server.ToLower() != "devpc") return;
        GetData getData = new GetData();
        List<StoredProcedureModel> storedProcedureModel =await getData.AllStoredProcedureAsync();

            // Path to the output file
            string filePath = Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\")), "DB", "StoredProcedure.sql");

            using StreamWriter writer = new StreamWriter(filePath);
            // An error while writing is logged and ends the loop, so the file keeps only the
            // definitions written before the failure.
            try
            {
                // Write each stored procedure definition
                foreach (var sp in storedProcedureModel)
                {
                    // The GO written on its own line is the separator that RunSqlSecriptFile1
                    // splits on, so a file written here is later read back as one batch per
                    // procedure.
                    writer.WriteLine(sp.Definition + Environment.NewLine + " GO ");
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetStoredProceduresFromDbToLocalFile", "UpdateDatabase", ex.Message);
            }
            finally
            {
                writer.Close();
            }


    }

    /// <summary>
    /// Applies one script file to every store database and does nothing for "devpc" or an empty
    /// setting. For "local", GetAllLocalDataBases already returns full connection strings, so each
    /// one is passed straight through as the second argument despite the loop variable's name.
    /// </summary>
    public static void RunSqlSecriptFile(string fileName)
    {
        if (GlobalInfo.Server.ToLower() == "devpc" || String.IsNullOrEmpty(GlobalInfo.Server)) return;
        var connectionString = GlobalInfo.ConnectionString;
        if (GlobalInfo.Server.Trim().ToLower() == "local")
        {
            foreach (string databaseName in GetAllLocalDataBases()) RunSqlSecriptFile1(fileName, databaseName);
        }
        else
        {
            // The Pos_dkEmpty database is skipped. Every occurrence of Pos_dk in the main
            // connection string becomes the listed name, e.g. Initial Catalog=Pos_dk with database
            // Pos_dk_Shop2 gives Initial Catalog=Pos_dk_Shop2.
            foreach (string databaseName in GetAllMsSqlDataBases().Where(x => x != "Pos_dkEmpty"))
            {
                connectionString = GlobalInfo.ConnectionString.Replace("Pos_dk", databaseName);
                RunSqlSecriptFile1(fileName, connectionString);
            }
        }
    }
    /// <summary>
    /// Runs one script file against one connection string; if the file does not exist, nothing is
    /// run and nothing is logged.
    /// </summary>
    static void RunSqlSecriptFile1(string fileName,string connectionString)
    {
        try
        {

            List<string> scriptList = new List<string>();
            if (File.Exists(fileName))
            {
                TextReader tr = new StreamReader(fileName);
                string strLine = "";
                string strScript = "";

                while ((strLine = tr.ReadLine()) != null)
                {
                    // A line that is just GO, in any letter case and with surrounding spaces,
                    // closes the current batch and is not sent, because GO is a client-side batch
                    // separator and not T-SQL. A line such as "GO 5" stays inside the batch.
                    if (strLine.Trim().ToUpper() == "GO")
                    {
                        scriptList.Add(strScript);
                        strScript = "";
                    }
                    else
                    {
                        strScript = strScript + strLine + "\r\n";
                    }
                }
                // Text after the last GO still forms a final batch, so a file with no GO at all
                // runs as a single batch.
                if (strScript.Length > 0)
                    scriptList.Add(strScript);

                tr.Close();

                if (scriptList.Count > 0)
                {

                    // A single open connection serves every batch in file order, so session
                    // settings made by one batch stay in effect for the batches after it.
                    using SqlCommand cmd = new SqlCommand();
                    using SqlConnection conn = new SqlConnection(connectionString);
                    cmd.Connection = conn;
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandTimeout = 120;
                    cmd.Connection.Open();

                    foreach (string strSQL in scriptList)
                    {
                        try
                        {
                            cmd.CommandText = strSQL;
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A failing batch is logged with its text and then run once more. A
                            // second failure is ignored and the loop moves on, so one bad batch
                            // never stops the batches after it.
                            GlobalInfo.WriteLog("RunSqlSecriptFile1", ex.Message, strSQL);
                            try
                            {
                                cmd.CommandText = strSQL;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                }
            }
        }
        catch (Exception ex)
        {
            // Catches file-read and connection-open failures; this database is then skipped, and
            // the caller continues with the next one.
            GlobalInfo.WriteLog("RunSqlSecriptFile1", ex.Message, ex.StackTrace);
        }

    }


    /// <summary>
    /// Returns the names of server databases containing pos_dk, sorted by name, using the main
    /// connection string. The list is empty for "devpc", for an empty setting, or when connecting
    /// or querying fails.
    /// </summary>
    public static List<string> GetAllMsSqlDataBases()
    {
        List<string> databaseNames = new List<string>();
        try
        {
            if (GlobalInfo.Server.ToLower() == "devpc" || String.IsNullOrEmpty(GlobalInfo.Server)) return databaseNames;
            string query = " SELECT name \r\n                            FROM sys.databases\r\n                            WHERE name like '%pos_dk%'\r\n                            ORDER BY name;";

            using (SqlConnection conn = new SqlConnection(GlobalInfo.ConnectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandTimeout = 120;

                try
                {
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            databaseNames.Add(reader.GetString(0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetAllMsSqlDataBases", "UpdateDatabase", ex.Message);
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
        }
        catch (Exception)
        {

        }
        return databaseNames;
    }

    /// <summary>
    /// Builds one LocalDB AttachDbFilename connection string for each .mdf file directly inside a
    /// fixed folder under the user's local application data; subfolders are not searched. A missing
    /// folder gives an empty list, and an error gives the entries collected so far.
    /// </summary>
    public static List<string> GetAllLocalDataBases()
    {
        List<string> databaseNames = new List<string>();
        try
        {
            if (GlobalInfo.Server.ToLower() == "devpc" || String.IsNullOrEmpty(GlobalInfo.Server)) return databaseNames;
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string folderPath = Path.Combine(appDataFolder, "EvmeBexPos");

            if (Directory.Exists(folderPath))
            {
                foreach (string filePath in Directory.GetFiles(folderPath, "*.mdf"))
                {
                    databaseNames.Add(@"Data Source=(LocalDB)\MSSQLLocalDB;AttachDbFilename=" + filePath +
                                      ";Integrated Security=True;");
                }
            }
            else
            {
                Console.WriteLine("Folder does not exist: " + folderPath);
            }
        }
        catch (Exception ex)
        {
            GlobalInfo.WriteLog("GetAllLocalDataBases", "UpdateDatabase", ex.Message);

        }
        return databaseNames;
    }
}
