/*
 * Result types for a two-folder comparison: how a file's two sides differ, the suggested sync
 * step, and one record per relative path that holds both sides' data.
 */
using System;

namespace FreeCommander.Core.Compare
{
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

    /// <summary>
    /// One file as found on the two sides; the side a file is missing from keeps its defaults.
    /// </summary>
    public class ComparedItem
    {
        /// <summary>
        /// Same relative path for both sides; DirectoryCompareService matches these paths
        /// case-insensitively.
        /// </summary>
        public string RelativePath { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
        public string LeftFullPath { get; set; } = string.Empty;
        public long LeftSize { get; set; }
        public DateTime LeftDate { get; set; }
        public string RightFullPath { get; set; } = string.Empty;
        public long RightSize { get; set; }
        public DateTime RightDate { get; set; }
        /// <summary>
        /// DirectoryCompareService sets Difference and RecommendedAction together for each item.
        /// </summary>
        public CompareDifferenceType Difference { get; set; }
        public SyncAction RecommendedAction { get; set; }
    }
}
