/*
 * Declares one method through which implementations supply an SQLite connection.
 */
using SQLite;

namespace Fenberio.TraceViewer.Interfaces
{
    public interface ISqlite
    {
        SQLiteConnection GetConnection();
    }
}
