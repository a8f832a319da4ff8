/*
 * Carries the state of a running file operation (item and byte counts, speed, pause and cancel
 * flags), along with derived percentages and speed text.
 */
namespace FreeCommander.Core.Models
{
    public class OperationProgressInfo
    {
        public string OperationName { get; set; } = string.Empty;
        public string CurrentSourceItem { get; set; } = string.Empty;
        public string CurrentTargetItem { get; set; } = string.Empty;
        public long TotalItems { get; set; }
        public long ProcessedItems { get; set; }
        public long TotalBytes { get; set; }
        public long ProcessedBytes { get; set; }
        public double BytesPerSecond { get; set; }
        
        /// <summary>
        /// Both percentages return 0 while their total is 0, so an operation of unknown size shows
        /// no progress instead of dividing by zero.
        /// </summary>
        public double TotalPercent => TotalBytes > 0 ? (double)ProcessedBytes / TotalBytes * 100.0 : 0;
        public double ItemPercent => TotalItems > 0 ? (double)ProcessedItems / TotalItems * 100.0 : 0;
        public string SpeedFormatted => FileSystemItem.FormatBytes((long)BytesPerSecond) + "/s";
        
        public bool IsPaused { get; set; }
        public bool IsCancelled { get; set; }
    }
}
