namespace OddishClientLib.Util
{
    /// <summary>
    /// A file's first two bytes in decimal, as FileType reads them: "MZ" (77, 90) gives 7790.
    /// </summary>
    public enum FileTypeEnum
    {
        UNKNOWN = 0,
        EXEORDLLORCOM = 7790
    }
}
