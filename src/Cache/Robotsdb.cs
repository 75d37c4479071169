/*
 * Stores robots.txt contents in a SQLite table named Cache, one row per url with a text timestamp.
 * Every public method except GetAll first rejects a null or empty url, and Add and Update also
 * reject empty file content. Each method then calls CheckConnection to open or reopen the single
 * shared connection and runs a parameterized command. The reader-based queries pass
 * CommandBehavior.CloseConnection, so disposing their reader closes the shared connection, and the
 * next call reopens it through CheckConnection.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data.SQLite;

namespace RobotRules.Cache
{
    public sealed class Robotsdb
    {
        /// <summary>
        /// Read when the instance is constructed, so a missing "DataCache" entry in the
        /// configuration makes construction itself fail.
        /// </summary>
        private readonly string m_connectionString = ConfigurationManager.ConnectionStrings["DataCache"].ConnectionString;
        private SQLiteConnection m_connection { get; set; }

        /// <summary>
        /// Disposes any previous connection before replacing it, so a broken connection is released
        /// rather than left open.
        /// </summary>
        private void Connect()
        {
            m_connection?.Dispose();
            m_connection = new SQLiteConnection(m_connectionString);
            m_connection.Open();
        }

        /// <summary>
        /// Reopens on null, Broken or Closed. The Closed case matters here because each reader
        /// query closes the connection when its reader is disposed.
        /// </summary>
        private void CheckConnection()
        {
            if (m_connection == null || m_connection.State == System.Data.ConnectionState.Broken
                || m_connection.State == System.Data.ConnectionState.Closed)
            {
                Connect();
            }
        }

        /// <summary>
        /// Adds a new url to the database.
        /// </summary>
        public void Add(string url, string file)
        {
            // IsNullOrEmpty means an empty string is refused the same way as null.
            if(string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("The content of the Robots.txt file cant't be null");
            }

            CheckConnection();
            using SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Cache(url, file, date) VALUES(@url, @file, @date)",m_connection);

            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));
            cmd.Parameters.Add(new SQLiteParameter("@file", System.Data.DbType.String));
            cmd.Parameters.Add(new SQLiteParameter("@date", System.Data.DbType.String));

            cmd.Parameters["@url"].Value = url;
            cmd.Parameters["@file"].Value = file;
            // The time is stored as text in the current culture's default format. GetDate turns it
            // back into a DateTime with DateTime.Parse.
            cmd.Parameters["@date"].Value = DateTime.Now.ToString();

            cmd.CommandType = System.Data.CommandType.Text;
            // Add does not look for an existing row with this url. CheckExist answers that
            // question, and Update replaces an existing row's content.
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes a specific enty in the database.
        /// </summary>
        public void Delete(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }

            CheckConnection();
            using SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Cache WHERE url = @url", m_connection);

            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));
            cmd.Parameters["@url"].Value = url;

            cmd.ExecuteNonQuery();
        }

        public DateTime? GetDate(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }

            CheckConnection();

            using SQLiteCommand cmd = new SQLiteCommand("SELECT date FROM Cache WHERE url = @url", m_connection);

            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));
            cmd.Parameters["@url"].Value = url;
            // Disposing this reader also closes m_connection, which is why every method checks the
            // connection before use.
            using (SQLiteDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                {
                    // Returns the date of the first matching row only. When no row matches, the
                    // loop never runs and the method returns null.
                    return DateTime.Parse(dr.GetString(0));
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the content of the specific entry by specifing the url
        /// </summary>
        public void Update(string url, string file)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }

            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("The content of the Robots.txt file cant't be null");
            }

            CheckConnection();

            using SQLiteCommand cmd = new SQLiteCommand("UPDATE Cache SET file = @file, date = @date WHERE url = @url", m_connection);

            cmd.Parameters.Add(new SQLiteParameter("@file", System.Data.DbType.String));
            cmd.Parameters.Add(new SQLiteParameter("@date", System.Data.DbType.String));
            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));

            cmd.Parameters["@file"].Value = file;
            // Refreshes the timestamp together with the content, so GetDate reports when the entry
            // was last written.
            cmd.Parameters["@date"].Value = DateTime.Now.ToString();
            cmd.Parameters["@url"].Value = url;

            // If no row has this url, zero rows change and no error is raised.
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// If the url already exists in the current database.
        /// </summary>
        public bool CheckExist(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }

            CheckConnection();

            using SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Cache WHERE url = @url", m_connection);
            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));
            cmd.Parameters["@url"].Value = url;

            using (SQLiteDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
            {
                // Only the presence of rows matters; no column values are read.
                if(dr.HasRows)
                {
                    return true;
                }
                return false;
            }
        }

        public string[] GetRobotControlFile(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("The Robots.txt file url can't be null");
            }
            string[] data = null;
            CheckConnection();

            using SQLiteCommand cmd = new SQLiteCommand("SELECT file FROM Cache WHERE url = @url", m_connection);

            cmd.Parameters.Add(new SQLiteParameter("@url", System.Data.DbType.String));
            cmd.Parameters["@url"].Value = url;

            using (SQLiteDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
            {
                // Every matching row is visited, and a later non-empty file overwrites data from
                // an earlier one. If no row matches, or every match has empty content, the method
                // returns null.
                while (dr.Read())
                {
                    if(!string.IsNullOrEmpty(dr.GetString(0)))
                    {
                        // Splitting only on "\n" keeps a trailing "\r" on each line of CRLF
                        // content and keeps empty entries: "a\r\nb\n" gives ["a\r", "b", ""].
                        data = dr.GetString(0).Split(new string[] { "\n" }, StringSplitOptions.None);
                    }
                }
            }
            return data;
        }

        public List<DatabaseDatas> GetAll()
        {
            List<DatabaseDatas> datacollections = new List<DatabaseDatas>();
            CheckConnection();
            using SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Cache", m_connection);
            cmd.CommandType = System.Data.CommandType.Text;

            using (SQLiteDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                {

                    // Columns are read by position: 0 as id, 1 as url and 3 as time. Column 2 is
                    // skipped, so the file content is not loaded.
                    datacollections.Add(new DatabaseDatas
                    {
                        id = dr.GetInt32(0),
                        url = dr.GetString(1),
                        time = dr.GetDateTime(3)
                    });
                }
            }


            return datacollections;
        }
    
    }

    /// <summary>
    /// One entry as returned by GetAll: the row's id, url and stored date, without the robots.txt
    /// content.
    /// </summary>
    public class DatabaseDatas
    {
        public string url { get; set; }
        public int id { get; set; }
        public DateTime time { get; set; }
    }
}
