/*
 * Keeps one native SQLCipher database handle open on an OddishPath and turns each non-Ok result
 * code into an exception. Open creates the object, opens the file and optionally keys it. Execute
 * prepares a statement and hands it to Run, which steps through it and always finalizes it.
 * AddPassword builds an encrypted copy through an attached database, closes this handle and swaps
 * the copy in. After AddPassword the object is disposed.
 */
using System;

namespace OddishClientLib.Database.Sqlcipher
{
    /// <summary>
    /// A connection to an SQLite file through SQLCipher, opened plain or with a key. A failing
    /// statement throws with SQLite's message.
    /// </summary>
    public class SqlcipherConnection : IDisposable
    {
        private readonly OddishPath file;
        /// <summary>
        /// IntPtr.Zero until Open sets it and again after Dispose, which is how Dispose knows
        /// whether to close.
        /// </summary>
        private IntPtr db;

        private SqlcipherConnection(OddishPath file)
        {
            this.file = file;
        }

        public static SqlcipherConnection Open(OddishPath file)
        {
            return Open(file, null);
        }

        public static SqlcipherConnection Open(OddishPath file, string password)
        {
            var conn = new SqlcipherConnection(file);
            try
            {
                // If opening or keying throws, the catch disposes the connection, which closes db
                // if it was set, and then rethrows.
                conn.Check(Native.Open(file.ToString(), out conn.db));
                if (null != password)
                {
                    // The key is applied right after opening and before any statement, as
                    // SQLCipher requires.
                    conn.Check(Native.Key(conn.db, password));
                }
                return conn;
            }
            catch
            {
                conn.Dispose();
                throw;
            }
        }

        public void Execute(string sql)
        {
            this.Check(Native.Prepare2(this.db, sql, out IntPtr stmt));
            this.Run(stmt);
        }

        /// <summary>
        /// Exports the plain file into a new SQLCipher file keyed with password, closes this
        /// connection and puts the new file in the old one's place.
        /// </summary>
        public void AddPassword(string password)
        {
            var encryptedFile = new OddishPath(this.file.ToString() + ".encrypted");
            // Clears any leftover copy first, so ATTACH starts from a new, empty file.
            encryptedFile.Delete();
            this.Check(Native.Prepare2(this.db, "ATTACH DATABASE ? AS encrypted KEY ?;", out IntPtr stmt));
            Native.BindString(stmt, 1, encryptedFile.ToString());
            Native.BindString(stmt, 2, password);
            this.Run(stmt);
            // sqlite_export copies the schema and data of the main database into the attached,
            // keyed one.
            this.Execute("SELECT sqlcipher_export('encrypted');");
            this.Execute("DETACH DATABASE encrypted;");
            // The handle must be closed before Replace, because it still holds the original file
            // open. For example, data.db is exported to data.db.encrypted, which then takes
            // data.db's place.
            this.Dispose();
            encryptedFile.Replace(this.file);
        }

        public void Dispose()
        {
            if (IntPtr.Zero != this.db)
            {
                Native.Close(this.db);
                this.db = IntPtr.Zero;
            }
        }

        private void Run(IntPtr stmt)
        {
            try
            {
                ResultCode result;
                // Result rows are stepped through and discarded. Done counts as success; any other
                // code makes Check throw.
                while (ResultCode.Row == (result = Native.Step(stmt))) { }
                this.Check(ResultCode.Done == result ? ResultCode.Ok : result);
            }
            finally
            {
                // Runs even when Check throws, so a prepared statement is never left unfinalized.
                Native.Finalize(stmt);
            }
        }

        private void Check(ResultCode result)
        {
            if (ResultCode.Ok != result)
            {
                // The message is read from db, so Check must run while the handle is still open.
                throw new Exception(string.Format("[Sqlcipher.Error] {0}: {1}", result, Native.GetErrmsg(this.db)));
            }
        }
    }
}
