/*
 * Opens the app's SQLite database file TRWe.db3 in the ApplicationData folder. Every call builds a
 * new connection that the caller owns, and the true argument makes sqlite-net store DateTime
 * values as ticks.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Java.IO;
using Fenberio.TraceViewer.Interfaces;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.SqliteDroid))]
namespace TRM.Droid.Services
{
    public class SqliteDroid : ISqlite
    {
        public SQLiteConnection GetConnection()
        {
            var sqlFilename = "TRWe.db3";

            string documentspath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            var path = System.IO.Path.Combine(documentspath, sqlFilename);
            var conn = new SQLiteConnection(path, true);

            return conn;
        }
    }
}
