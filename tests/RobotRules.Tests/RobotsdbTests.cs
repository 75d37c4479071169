/*
 * Checks Robotsdb against the SQLite database that the DataCache connection string names,
 * rebuilding its Cache table from Robotsdb.sql before each case, since xUnit constructs the class
 * anew for every test.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using RobotRules.Cache;
using Xunit;

namespace RobotRules.Tests
{
    public class RobotsdbTests
    {
        /// <summary>
        /// Creates the DataCache database anew from the shipped schema.
        /// </summary>
        public RobotsdbTests()
        {
            using ( var connection = new SQLiteConnection( ConfigurationManager.ConnectionStrings["DataCache"].ConnectionString ) )
            {
                connection.Open();
                // Dropping the table first lets the schema script create it on a clean slate each
                // time.
                new SQLiteCommand( "DROP TABLE IF EXISTS Cache", connection ).ExecuteNonQuery();
                new SQLiteCommand( File.ReadAllText( "Robotsdb.sql" ), connection ).ExecuteNonQuery();
            }
        }

        [Fact]
        public void StoresReadsListsAndDeletesFiles()
        {
            var db = new Robotsdb();
            db.Add( "http://a.test/robots.txt", "User-agent: *\nDisallow: /private" );
            db.Add( "http://b.test/robots.txt", "User-agent: *" );

            Assert.True( db.CheckExist( "http://a.test/robots.txt" ) );
            Assert.True( db.CheckExist( "http://b.test/robots.txt" ) );
            Assert.False( db.CheckExist( "http://c.test/robots.txt" ) );
            // Text stored with \n comes back as one string per line.
            Assert.Equal( new[] { "User-agent: *", "Disallow: /private" }, db.GetRobotControlFile( "http://a.test/robots.txt" ) );

            db.Update( "http://a.test/robots.txt", "User-agent: *\nDisallow: /" );
            Assert.Equal( new[] { "User-agent: *", "Disallow: /" }, db.GetRobotControlFile( "http://a.test/robots.txt" ) );
            // Update refreshes the stored time to about now, in local time.
            Assert.InRange( db.GetDate( "http://a.test/robots.txt" ).Value, DateTime.Now.AddMinutes( -1 ), DateTime.Now.AddMinutes( 1 ) );
            Assert.Null( db.GetDate( "http://c.test/robots.txt" ) );

            var all = db.GetAll();
            // GetAll lists the addresses in the order they were added, each with its own id.
            Assert.Equal( new[] { "http://a.test/robots.txt", "http://b.test/robots.txt" }, all.Select( d => d.url ) );
            Assert.Equal( 2, all.Select( d => d.id ).Distinct().Count() );
            Assert.All( all, d => Assert.InRange( d.time, DateTime.Now.AddMinutes( -1 ), DateTime.Now.AddMinutes( 1 ) ) );

            db.Delete( "http://a.test/robots.txt" );
            Assert.False( db.CheckExist( "http://a.test/robots.txt" ) );
            // Delete leaves only the other file.
            Assert.Single( db.GetAll() );

            // An empty address throws ArgumentNullException of that exact type.
            Assert.Throws<ArgumentNullException>( () => db.Add( "", "User-agent: *" ) );
        }
    }
}
