namespace CS.Core
{
    /// <summary>
    /// The folders that CSF resolves file names against.
    /// </summary>
    public enum CSFolder
    {
        // The Robotics Dev Studio 4 folder
        RDS,
        // Its bin folder
        Bin
    }
}
