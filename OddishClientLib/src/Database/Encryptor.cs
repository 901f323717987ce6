/*
 * Works out how an SQLite database file is protected and converts it between no encryption, a
 * System.Data.SQLite password and a SQLCipher key. The current kind is found lazily by probing the
 * file with the stored password. It is then kept in encryptionType, which each public call
 * consults and which the add and remove steps update after they succeed. ConvertEncryptionType
 * removes the existing protection before adding the new one, so a change between two encrypted
 * kinds passes through an unencrypted file.
 */
using System;
using OddishClientLib.Database.Sqlcipher;

namespace OddishClientLib.Database
{
    public class Encryptor
    {
        public enum EncryptionType : int
        {
            /// <summary>
            /// Being the zero value, Unknown is what a new instance starts with, and that is what
            /// triggers detection on first use.
            /// </summary>
            Unknown, // default
            None,
            SystemDataSqlite,
            SqliteCipher
        }

        OddishPath file;
        string password;
        EncryptionType encryptionType;

        /// <summary>
        /// Nothing touches the file here; the first GetEncryptionType or ConvertEncryptionType call
        /// does the probing.
        /// </summary>
        public Encryptor(OddishPath file, string password)
        {
            this.file = file;
            this.password = password;
        }

        public EncryptionType GetEncryptionType()
        {
            if (EncryptionType.Unknown == encryptionType)
            {
                DetectEncryptionType();
            }
            return this.encryptionType;
        }

        public void ConvertEncryptionType(EncryptionType encryptionType)
        {
            if (EncryptionType.Unknown == this.encryptionType)
            {
                DetectEncryptionType();
            }

            if (this.encryptionType == encryptionType)
            {
                return;
            }

            // Removal must come first because AddEncryption throws unless the file is currently
            // unencrypted; a source of SqliteCipher throws NotSupportedException at this step, so
            // such files cannot be converted.
            RemoveEncryption();
            if (EncryptionType.None != encryptionType)
            {
                AddEncryption(encryptionType);
            }
        }

        void DetectEncryptionType()
        {
            if (EncryptionType.Unknown != encryptionType)
            {
                return;
            }

            if (!file.IsExist())
            {
                encryptionType = EncryptionType.None;
                return;
            }

            // The SQLCipher probe runs first, then System.Data.SQLite with the same password, then
            // an open with no key; a missing file counts as unencrypted.
            if (TestSqlcipher())
            {
                encryptionType = EncryptionType.SqliteCipher;
                return;
            }
            if (TestSystemDataSqlite())
            {
                encryptionType = EncryptionType.SystemDataSqlite;
                return;
            }
            if (TestNoPassword())
            {
                encryptionType = EncryptionType.None;
                return;
            }
            // Reached when the password opens neither encrypted kind and the file is not readable
            // in plain form either.
            throw new Exception(string.Format("unknown sqlite encryption type or wrong password for [{0}]", file));
        }

        void RemoveEncryption()
        {
            if (EncryptionType.Unknown == encryptionType)
            {
                DetectEncryptionType();
            }
            // A file that is already None matches no case and is left untouched.
            switch (encryptionType)
            {
                case EncryptionType.SystemDataSqlite:
                    RemoveSystemDataSqlitePassword();
                    encryptionType = EncryptionType.None;
                    break;
                case EncryptionType.SqliteCipher:
                    RemoveSqlcipherPassword();
                    encryptionType = EncryptionType.None;
                    break;
            }
        }

        void AddEncryption(EncryptionType encryptionType)
        {
            if (EncryptionType.Unknown == this.encryptionType)
            {
                DetectEncryptionType();
            }
            if (EncryptionType.None != this.encryptionType)
            {
                throw new Exception("database already has an encryption");
            }
            // A target of None or Unknown matches no case, so nothing is written and the state
            // stays None.
            switch (encryptionType)
            {
                case EncryptionType.SystemDataSqlite:
                    AddSystemDataSqlitePassword();
                    this.encryptionType = EncryptionType.SystemDataSqlite;
                    break;
                case EncryptionType.SqliteCipher:
                    AddSqlcipherPassword();
                    this.encryptionType = EncryptionType.SqliteCipher;
                    break;
            }
        }

        bool TestNoPassword()
        {
            try
            {
                using (var conn = SqlcipherConnection.Open(file))
                {
                    // An open can succeed with a wrong key; this query makes the engine read the
                    // file, which is where a wrong key or an encrypted file fails.
                    conn.Execute("PRAGMA user_version;");
                    return true;
                }
            }
            catch { }
            return false;
        }

        bool TestSystemDataSqlite()
        {
            try
            {
                using (var conn = new System.Data.SQLite.SQLiteConnection(
                    string.Format("Data Source={0};Version=3;", file.ToString())))
                {
                    // The password must be set before Open so it is used when the file is read.
                    conn.SetPassword(password);
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = @"PRAGMA user_version;";
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch { }
            return false;
        }

        bool TestSqlcipher()
        {
            try
            {
                using (var conn = SqlcipherConnection.Open(file, password))
                {
                    conn.Execute("PRAGMA user_version;");
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        void RemoveSystemDataSqlitePassword()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(
                string.Format("Data Source={0};Version=3;", file.ToString())))
            {
                conn.SetPassword(password);
                conn.Open();
                // Setting an empty password through ChangePassword rewrites the file without
                // encryption.
                conn.ChangePassword(string.Empty);

            }
        }

        void RemoveSqlcipherPassword()
        {
            throw new NotSupportedException("removing a sqlcipher password is not supported");
        }

        void AddSystemDataSqlitePassword()
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(
                string.Format("Data Source={0};Version=3;", file.ToString())))
            {
                // Opened without a password, so this only works on an unencrypted file, which
                // AddEncryption checks before calling here.
                conn.Open();
                conn.ChangePassword(password);
            }
        }

        void AddSqlcipherPassword()
        {
            using (var conn = SqlcipherConnection.Open(file))
            {
                conn.AddPassword(password);
            }
        }
    }
}
