/*
 * Keeps the local SQLite database under the user's application-data folder and runs parameterised
 * queries on it for the rest of the program. Every call goes through command, which creates the
 * folder and the four tables when they are missing, so no setup step has to run first. Each public
 * method opens its own connection and closes it before returning.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace FlickrUploader
{
    /// <summary>
    /// The local SQLite database. Its tables are created on first use; every column is TEXT.
    /// </summary>
    public static class pbmSqliteHelper
    {
        /// <summary>
        /// One file holds the rows of every app user, and appUserEmail tells them apart.
        /// </summary>
        public static string databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FlickrUploader", "FlickrUploader.db");

        /// <summary>
        /// Every column is TEXT, so flags and counts are strings: callers compare "True", "False"
        /// and '1', and parse flickrCount.
        /// </summary>
        private const string createTables =
            "create table if not exists folderAndAccountInfo (folderOrAccount TEXT, folderOrUserName TEXT, folderFullPath TEXT, userId TEXT, token TEXT, uploadSubFolder TEXT, isPaused TEXT, DestinationToUpload TEXT, appUserEmail TEXT);" +
            "create table if not exists subFolderPath (fullPathSubFolder TEXT, parentFolderAdded TEXT, appUserEmail TEXT);" +
            "create table if not exists uploadStatus (filePath TEXT, folderFullPath TEXT, DestinationToUpload TEXT, photoOrVideo TEXT, photoId TEXT, photosetId TEXT, uploaded TEXT, userId TEXT, appUserEmail TEXT);" +
            "create table if not exists localCount (appUserEmail TEXT, flickrCount TEXT);";

        private static SqliteCommand command(string query, SqliteParameter[] parameters)
        {
            // CreateDirectory does nothing when the folder exists, so it can run on every call.
            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
            connection.Open();
            // The create statements run before every query, which lets any query work on a new,
            // empty file.
            SqliteCommand create = connection.CreateCommand();
            create.CommandText = createTables;
            create.ExecuteNonQuery();
            // The connection stays open and reaches callers through cmd.Connection; each caller
            // disposes both.
            SqliteCommand cmd = connection.CreateCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        /// <summary>The first column of the first row, or null where there is no row.</summary>
        public static object scalarQuery(string query, params SqliteParameter[] parameters)
        {
            // The second using closes the connection, since disposing the command alone does not.
            using (SqliteCommand cmd = command(query, parameters))
            using (cmd.Connection)
                return cmd.ExecuteScalar();
        }

        public static DataTable readerQuery(string query, params SqliteParameter[] parameters)
        {
            using (SqliteCommand cmd = command(query, parameters))
            using (cmd.Connection)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                // Load reads every row before the reader and connection close, so the table is
                // still usable after return.
                dt.Load(reader);
                return dt;
            }
        }

        /// <summary>Returns the number of rows changed.</summary>
        public static int insertDeleteUpdateQuery(string query, params SqliteParameter[] parameters)
        {
            using (SqliteCommand cmd = command(query, parameters))
            using (cmd.Connection)
                return cmd.ExecuteNonQuery();
        }
    }
}
