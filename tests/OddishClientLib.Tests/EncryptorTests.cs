/*
 * Checks Encryptor, which detects how a SQLite file is encrypted and converts it between plain,
 * System.Data.SQLite and SQLCipher forms, along with the Dir database folder locations. Each
 * conversion test makes a plain database with two rows, converts it and reopens it with
 * SqlcipherConnection to prove the rows survived. The failure rules are fixed too: a wrong
 * password makes detection throw, and turning a SQLCipher file back to plain is not supported.
 */
using OddishClientLib.Database;
using OddishClientLib.Database.Sqlcipher;
using System;
using System.IO;
using Xunit;
using EncryptionType = OddishClientLib.Database.Encryptor.EncryptionType;

namespace OddishClientLib.Tests
{
    public class EncryptorTests
    {
        private const string Password = "s3cret";

        private static OddishPath CreateDatabaseWithRows()
        {
            // Every call gets its own temporary folder, so tests never share a database file.
            var file = new OddishPath(Path.Combine(TestDir.Create(), "data.db"));
            // Opening without a password gives an unencrypted database to start from.
            using (var conn = SqlcipherConnection.Open(file))
            {
                conn.Execute("CREATE TABLE items (name TEXT);");
                conn.Execute("INSERT INTO items VALUES ('a'), ('b');");
            }
            return file;
        }

        /// <summary>
        /// Fails through the CHECK constraint unless the items table holds two rows.
        /// </summary>
        private static void AssertTwoRows(SqlcipherConnection conn)
        {
            // The TEMP table exists only on this connection; inserting any count other than 2
            // breaks the CHECK and makes Execute throw.
            conn.Execute("CREATE TEMP TABLE row_count (n INTEGER CHECK (n = 2));");
            conn.Execute("INSERT INTO row_count SELECT count(*) FROM items;");
        }

        [Fact]
        public void ConvertsAPlainDatabaseToSqlcipher()
        {
            var file = CreateDatabaseWithRows();
            var encryptor = new Encryptor(file, Password);
            Assert.Equal(EncryptionType.None, encryptor.GetEncryptionType());

            encryptor.ConvertEncryptionType(EncryptionType.SqliteCipher);

            // A new Encryptor reads the file again, so the detected type reflects what was written
            // to disk.
            Assert.Equal(EncryptionType.SqliteCipher, new Encryptor(file, Password).GetEncryptionType());
            using (var conn = SqlcipherConnection.Open(file, Password))
            {
                AssertTwoRows(conn);
            }
            using (var conn = SqlcipherConnection.Open(file))
            {
                // Without the password the encrypted file cannot be read, and the query throws.
                Assert.Throws<Exception>(() => conn.Execute("SELECT count(*) FROM items;"));
            }
        }

        [Fact]
        public void ConvertsThroughSystemDataSqliteToSqlcipher()
        {
            var file = CreateDatabaseWithRows();
            // Converting to System.Data.SQLite first makes the second conversion start from that
            // format, not from plain.
            new Encryptor(file, Password).ConvertEncryptionType(EncryptionType.SystemDataSqlite);
            Assert.Equal(EncryptionType.SystemDataSqlite, new Encryptor(file, Password).GetEncryptionType());

            new Encryptor(file, Password).ConvertEncryptionType(EncryptionType.SqliteCipher);

            Assert.Equal(EncryptionType.SqliteCipher, new Encryptor(file, Password).GetEncryptionType());
            using (var conn = SqlcipherConnection.Open(file, Password))
            {
                AssertTwoRows(conn);
            }
        }

        [Fact]
        public void DatabaseDirsLieBesideTheExeAndInLocalAppData()
        {
            // CurWorkDBDir is OddishDB in the parent of the exe's folder.
            Assert.Equal(Path.Combine(OddishPath.ExeDir().Parent().ToString(), "OddishDB"), Dir.CurWorkDBDir.ToString());
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenvalor", "Oddish", "database"),
                Dir.LocalAppDataDBDir.ToString());
            // All lists both folders in this order.
            Assert.Equal(new[] { Dir.CurWorkDBDir, Dir.LocalAppDataDBDir }, Dir.All);
        }

        [Fact]
        public void RejectsAWrongPasswordAndRemovingASqlcipherPassword()
        {
            var file = CreateDatabaseWithRows();
            new Encryptor(file, Password).ConvertEncryptionType(EncryptionType.SqliteCipher);

            var error = Assert.Throws<Exception>(() => new Encryptor(file, "wrong").GetEncryptionType());
            // One message covers both cases, since a wrong key and an unknown format look alike to
            // detection.
            Assert.Contains("unknown sqlite encryption type or wrong password", error.Message);
            // Going from SQLCipher back to no encryption throws NotSupportedException rather than
            // stripping the password.
            Assert.Throws<NotSupportedException>(() => new Encryptor(file, Password).ConvertEncryptionType(EncryptionType.None));
        }
    }
}
