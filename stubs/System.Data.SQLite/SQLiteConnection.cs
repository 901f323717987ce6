// Stand-in for System.Data.SQLite, whose password encryption does not run under Mono. It holds
// only what OddishClientLib calls. Its SQL runs against a temporary plain copy of the file on
// Debian's SQLCipher used without a key, that is as plain SQLite: the process has SQLCipher loaded
// for Database.Sqlcipher, and a second SQLite library beside it crashes Mono. With a password the
// file on disk is AES-encrypted as a whole behind a small header, so that neither SQLCipher nor
// plain SQLite can read it.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace System.Data.SQLite
{
    public class SQLiteConnection : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("SDSQLITE");
        private static readonly byte[] PlainHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private readonly string file;
        private string password;
        private string plainCopy;
        private IntPtr db;

        /// <summary>
        /// Reads the file name from "Data Source=...;".
        /// </summary>
        public SQLiteConnection(string connectionString)
        {
            this.file = connectionString.Split(';').Select(part => part.Split(new[] { '=' }, 2))
                .First(pair => "Data Source" == pair[0].Trim())[1].Trim();
        }

        public void SetPassword(string password)
        {
            this.password = password;
        }

        /// <summary>
        /// Takes effect when the connection is disposed and the file is written back.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            this.password = newPassword;
        }

        /// <summary>
        /// A password on a plain file, no password on an encrypted one, and a wrong password throw.
        /// </summary>
        public void Open()
        {
            var content = File.Exists(this.file) ? File.ReadAllBytes(this.file) : new byte[0];
            var isEncrypted = content.Take(Magic.Length).SequenceEqual(Magic);
            if (isEncrypted != !string.IsNullOrEmpty(this.password))
            {
                throw new Exception("file is encrypted or is not a database");
            }
            if (isEncrypted)
            {
                content = Decrypt(content, this.password);
            }
            this.plainCopy = Path.GetTempFileName();
            File.WriteAllBytes(this.plainCopy, content);
            if (0 != sqlite3_open(this.plainCopy, out this.db))
            {
                throw new Exception(this.ErrorMessage());
            }
        }

        public SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(this);
        }

        /// <summary>
        /// Writes the content back, encrypted when a password is set.
        /// </summary>
        public void Dispose()
        {
            if (null == this.plainCopy)
            {
                return;
            }
            sqlite3_close(this.db);
            var content = File.ReadAllBytes(this.plainCopy);
            File.WriteAllBytes(this.file, string.IsNullOrEmpty(this.password) ? content : Encrypt(content, this.password));
            File.Delete(this.plainCopy);
            this.plainCopy = null;
        }

        internal int Execute(string sql)
        {
            if (0 != sqlite3_exec(this.db, sql, IntPtr.Zero, IntPtr.Zero, out IntPtr errorMessage))
            {
                sqlite3_free(errorMessage);
                throw new Exception(this.ErrorMessage());
            }
            return sqlite3_changes(this.db);
        }

        private string ErrorMessage()
        {
            return Marshal.PtrToStringAnsi(sqlite3_errmsg(this.db));
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var keyDerivation = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);
            }
            return aes;
        }

        private static byte[] Encrypt(byte[] content, string password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
            {
                return Magic.Concat(salt).Concat(encryptor.TransformFinalBlock(content, 0, content.Length)).ToArray();
            }
        }

        private static byte[] Decrypt(byte[] content, string password)
        {
            var salt = content.Skip(Magic.Length).Take(16).ToArray();
            var offset = Magic.Length + salt.Length;
            try
            {
                using (var aes = CreateAes(password, salt))
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(content, offset, content.Length - offset);
                    if (0 == plain.Length || plain.Take(PlainHeader.Length).SequenceEqual(PlainHeader))
                    {
                        return plain;
                    }
                }
            }
            catch (CryptographicException)
            {
            }
            throw new Exception("file is encrypted or is not a database");
        }

        private const string Library = "libsqlcipher.so.0";

        [DllImport(Library)]
        private static extern int sqlite3_open([MarshalAs(UnmanagedType.LPStr)] string filename, out IntPtr db);

        [DllImport(Library)]
        private static extern int sqlite3_close(IntPtr db);

        [DllImport(Library)]
        private static extern int sqlite3_exec(IntPtr db, [MarshalAs(UnmanagedType.LPStr)] string sql, IntPtr callback, IntPtr argument, out IntPtr errorMessage);

        [DllImport(Library)]
        private static extern void sqlite3_free(IntPtr pointer);

        [DllImport(Library)]
        private static extern int sqlite3_changes(IntPtr db);

        [DllImport(Library)]
        private static extern IntPtr sqlite3_errmsg(IntPtr db);
    }

    public class SQLiteCommand : IDisposable
    {
        private readonly SQLiteConnection connection;

        public string CommandText { get; set; }

        internal SQLiteCommand(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            return this.connection.Execute(this.CommandText);
        }

        public void Dispose()
        {
        }
    }
}
