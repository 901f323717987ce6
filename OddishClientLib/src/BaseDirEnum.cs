namespace OddishClientLib
{
    /// <summary>
    /// The folder that a relative OddishPath is joined onto; NoBaseDir uses the path as it is.
    /// </summary>
    public enum BaseDirEnum
    {
        NoBaseDir,
        ExeDir,
        WorkDir
    }
}
