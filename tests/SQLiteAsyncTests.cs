/*
 * Tests the asynchronous SQLite VFS wrapper: one test writes rows through it, flushes and shuts it
 * down, then reads them back; the other checks that repeated or out-of-order calls don't throw.
 */
using System;
using System.Data.SQLite;
using System.Data.SQLite.Vfs.Async;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

public class SQLiteAsyncTests {
    [DllImport("e_sqlite3")]
    private static extern IntPtr sqlite3_vfs_find(string name);

    [Fact]
    public void WritesThroughAsyncVfsUntilShutdown() {
        string source = "Data Source=" + Path.GetTempFileName();
        SQLiteAsync.Initialize(true);
        // Passing null to sqlite3_vfs_find returns the default VFS, so equality shows
        // Initialize(true) made sqlite3async the default.
        Assert.Equal(sqlite3_vfs_find("sqlite3async"), sqlite3_vfs_find(null));
        using (var connection = new SQLiteConnection(source)) {
            connection.Open();
            new SQLiteCommand("CREATE TABLE t(x); INSERT INTO t VALUES (1), (2)", connection).ExecuteNonQuery();
        }
        SQLiteAsync.Flush();
        SQLiteAsync.Shutdown();
        // A zero pointer means Shutdown unregistered the VFS, so the reopen below reads the file
        // without it.
        Assert.Equal(IntPtr.Zero, sqlite3_vfs_find("sqlite3async"));
        using (var connection = new SQLiteConnection(source)) {
            connection.Open();
            Assert.Equal(2L, new SQLiteCommand("SELECT count(*) FROM t", connection).ExecuteScalar());
        }
    }

    [Fact]
    public void ChecksItsBranches() {
        Assert.Throws<NotSupportedException>(() => SQLiteAsync.Initialize(false));
        SQLiteAsync.Initialize(true);
        SQLiteAsync.Initialize(true);
        SQLiteAsync.Shutdown();
        SQLiteAsync.Flush();
        SQLiteAsync.Shutdown();
    }
}
