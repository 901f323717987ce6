namespace OddishClientLib.Database.Sqlcipher
{
    /// <summary>
    /// SQLite's fundamental column types.
    /// </summary>
    public enum ColumnType : int
    {
        Integer = 1,
        Float = 2,
        Text = 3,
        Blob = 4,
        Null = 5
    }
}
