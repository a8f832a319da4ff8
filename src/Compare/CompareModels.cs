namespace FreeCommander.Core.Compare
{
    /// <summary>
    /// How a path compares between the two sides; DirectoryCompareService maps each outcome to a
    /// suggested SyncAction.
    /// </summary>
    public enum CompareDifferenceType
    {
        Identical,
        DifferentContent,
        DifferentTime,
        LeftOnly,
        RightOnly
    }

    public enum SyncAction
    {
        None,
        CopyLeftToRight,
        CopyRightToLeft,
        DeleteLeft,
        DeleteRight
    }
}
