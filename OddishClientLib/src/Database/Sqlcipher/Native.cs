/*
 * Declares P/Invoke bindings to the SQLite C API exported by sqlcipher.dll, all with the cdecl
 * convention, plus thin managed wrappers that convert strings. Text going in is passed as UTF-8 or
 * UTF-16, as each native entry point expects. Text coming back as native pointers is copied into
 * managed strings at once. The functions follow the C API's order: Open (and Key for an encrypted
 * file), Prepare2, bind calls, Step until done, then Reset or Finalize, and finally Close.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace OddishClientLib.Database.Sqlcipher
{
    class Native
    {
        public const string DLL_NAME = "sqlcipher.dll";

        /// <summary>
        /// sqlite3_open takes a UTF-8 file name; per the C API a handle is normally written to db
        /// even when the open fails, and it still needs Close.
        /// </summary>
        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_open", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode Open([In, MarshalAs(UnmanagedType.LPUTF8Str)]string filename, out IntPtr db);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_key", CallingConvention = CallingConvention.Cdecl)]
        static extern ResultCode Key(IntPtr db, byte[] key, Int32 keyLength);
        /// <summary>
        /// The key goes as its UTF-8 bytes with an explicit length, so it is not read as a
        /// zero-terminated C string.
        /// </summary>
        public static ResultCode Key(IntPtr db, string key)
        {
            var keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
            return Key(db, keyBytes, keyBytes.Length);
        }

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode Close(IntPtr db);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_prepare_v2", CallingConvention = CallingConvention.Cdecl)]
        static extern ResultCode Prepare2(IntPtr db, [In, MarshalAs(UnmanagedType.LPUTF8Str)]string sql, Int32 numBytes, out IntPtr stmt, IntPtr pzTail);
        /// <summary>
        /// The length is the UTF-8 byte count, matching how sql is marshalled; for example "SELECT
        /// é" is 8 characters but 9 bytes. Passing IntPtr.Zero for the tail means text after the
        /// first statement is not reported back.
        /// </summary>
        public static ResultCode Prepare2(IntPtr db, string query, out IntPtr stmt)
        {
            return Prepare2(db, query, System.Text.Encoding.UTF8.GetByteCount(query), out stmt, IntPtr.Zero);
        }

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_step", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode Step(IntPtr stmt);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_reset", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode Reset(IntPtr stmt);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_finalize", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode Finalize(IntPtr stmt);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_errmsg16", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr Errmsg16(IntPtr db);
        /// <summary>
        /// The message belongs to the connection and changes with the next call, so it is copied
        /// right away.
        /// </summary>
        public static string GetErrmsg(IntPtr db)
        {
            return Marshal.PtrToStringUni(Errmsg16(db));
        }

        /// <summary>
        /// SQLite parameter indexes start at 1; a name that matches no parameter gives 0.
        /// </summary>
        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_bind_parameter_index", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BindParameterIndex(IntPtr stmt, [In, MarshalAs(UnmanagedType.LPUTF8Str)]string name);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_bind_null", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode BindNull(IntPtr stmt, Int32 index);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_bind_int64", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode BindInt64(IntPtr stmt, Int32 index, Int64 val);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_bind_double", CallingConvention = CallingConvention.Cdecl)]
        public static extern ResultCode BindDouble(IntPtr stmt, Int32 index, Double val);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_bind_text16", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern ResultCode BindText16(IntPtr stmt, Int32 index, [MarshalAs(UnmanagedType.LPWStr)]string val, Int32 n, IntPtr free);
        /// <summary>
        /// A length of -1 reads up to the terminator, and a destructor of -1 is SQLITE_TRANSIENT.
        /// That makes SQLite copy the text, which is needed because the marshalled UTF-16 buffer is
        /// freed when the call returns.
        /// </summary>
        public static ResultCode BindString(IntPtr stmt, Int32 index, string val)
        {
            return BindText16(stmt, index, val, -1, new IntPtr(-1));
        }

        /// <summary>
        /// Column indexes for the column functions start at 0, unlike the 1-based bind indexes.
        /// </summary>
        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_count", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 ColumnCount(IntPtr stmt);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_name16", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ColumnName16Internal(IntPtr stmt, Int32 index);
        public static string ColumnName16(IntPtr stmt, Int32 index)
        {
            return Marshal.PtrToStringUni(ColumnName16Internal(stmt, index));
        }

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern ColumnType ColumnType(IntPtr stmt, Int32 index);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_int64", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 ColumnInt64(IntPtr stmt, Int32 index);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_double", CallingConvention = CallingConvention.Cdecl)]
        public static extern Double ColumnDouble(IntPtr stmt, Int32 index);

        [DllImportAttribute(DLL_NAME, EntryPoint = "sqlite3_column_text16", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr ColumnText16(IntPtr stmt, Int32 index);
        /// <summary>
        /// The text pointer is only valid until the statement is stepped, reset or finalized, so it
        /// is copied immediately; a NULL column gives a null pointer and thus a null string.
        /// </summary>
        public static string ColumnString(IntPtr stmt, Int32 index)
        {
            return Marshal.PtrToStringUni(ColumnText16(stmt, index));
        }
    }
}
