namespace FreeCommander.Core.MultiRename
{
    /// <summary>
    /// Batch rename settings; a new rule leaves every name as it is.
    /// </summary>
    public class MultiRenameRule
    {
        public string NamePattern { get; set; } = "[N]";
        public string ExtensionPattern { get; set; } = "[E]";
        public int CounterStart { get; set; } = 1;
        public int CounterStep { get; set; } = 1;
        public int CounterDigits { get; set; } = 1;
        public string FindText { get; set; } = string.Empty;
        public string ReplaceText { get; set; } = string.Empty;
        public bool UseRegex { get; set; }
        public bool CaseSensitive { get; set; }
        public CaseTransformation CaseOption { get; set; } = CaseTransformation.None;
    }

    /// <summary>
    /// One previewed rename; ApplyRename leaves items with HasConflict alone.
    /// </summary>
    public class RenamePreviewItem
    {
        public string OriginalFullPath { get; set; } = string.Empty;
        public string OriginalName { get; set; } = string.Empty;
        public string NewName { get; set; } = string.Empty;
        public string NewFullPath { get; set; } = string.Empty;
        public bool HasConflict { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
