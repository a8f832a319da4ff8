/*
 * Holds one directory listing entry and formats it for display as size text, date text and an
 * attribute letter string. The static FormatBytes scales a byte count into the largest fitting
 * unit, and the drive and progress models here use it too. CreateParent builds the synthetic "go
 * up" row, which each formatter detects through IsParentDirectory and shows as a marker or blank.
 */
using System;
using System.IO;

namespace FreeCommander.Core.Models
{
    public class FileSystemItem
    {
        public string Name { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
        public bool IsSymbolicLink { get; set; }
        public bool IsSizeCalculated { get; set; }
        public bool IsSizePartial { get; set; }
        public bool IsParentDirectory { get; set; }
        public long SizeBytes { get; set; }
        public DateTime DateModified { get; set; }
        public DateTime DateCreated { get; set; }
        public FileAttributes Attributes { get; set; }
        public string Extension { get; set; } = string.Empty;

        public bool IsHidden => Attributes.HasFlag(FileAttributes.Hidden);
        public bool IsReadOnly => Attributes.HasFlag(FileAttributes.ReadOnly);
        public bool IsArchive => Attributes.HasFlag(FileAttributes.Archive);

        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets formatted size text: <DIR> for folders (or >= size if partial), formatted sizes with thousands separation otherwise.
        /// </summary>
        public string FormattedSize
        {
            get
            {
                // The checks run in order: the parent row first, then a folder whose size was not
                // computed, then a folder only partly summed, which is shown as a lower bound.
                if (IsParentDirectory) return "<UP-DIR>";
                if (IsDirectory && !IsSizeCalculated) return "<DIR>";
                if (IsDirectory && IsSizePartial) return ">= " + FormatBytes(SizeBytes);
                return FormatBytes(SizeBytes);
            }
        }
        
        /// <summary>
        /// Gets localized readable date string.
        /// </summary>
        public string FormattedDate
        {
            get
            {
                if (IsParentDirectory) return string.Empty;
                return DateModified.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        
        /// <summary>
        /// Builds Windows Explorer compatible attribute flags string: R=ReadOnly, H=Hidden, S=System, A=Archive, D=Directory.
        /// </summary>
        public string AttributesString
        {
            get
            {
                if (IsParentDirectory) return string.Empty;
                char r = IsReadOnly ? 'R' : '-';
                char h = IsHidden ? 'H' : '-';
                char s = Attributes.HasFlag(FileAttributes.System) ? 'S' : '-';
                char a = IsArchive ? 'A' : '-';
                char d = IsDirectory ? 'D' : '-';
                // The letters come out as D, R, H, S, A, with '-' for an unset flag, so a
                // read-only hidden folder gives "DRH--".
                return $"{d}{r}{h}{s}{a}";
            }
        }

        /// <summary>
        /// Formats file size dynamically into KB, MB, or GB.
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            if (bytes < 0) return "0 B";
            string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB" };
            int order = 0;
            decimal size = bytes;
            // Moves up one unit while the value divided by 1024 rounds to at least 1, and stops at
            // PB. For 1536, 1536/1024 = 1.5 rounds to 2, giving order 1 and size 1.5; 1.5/1024
            // rounds to 0, so the result is "1.5 KB (1,536 B)", with separators set by the current
            // culture.
            while (Math.Round(size / 1024) >= 1 && order < sizes.Length - 1)
            {
                order++;
                size /= 1024;
            }
            return order == 0 ? $"{bytes} B" : $"{size:n1} {sizes[order]} ({bytes:n0} B)";
        }

        /// <summary>
        /// Creates an Explorer "Go Up" parent directory item.
        /// </summary>
        public static FileSystemItem CreateParent(string currentDirectory)
        {
            // GetParent gives null for a root, so the row then points at the current directory
            // itself.
            var parent = Directory.GetParent(currentDirectory)?.FullName;
            return new FileSystemItem
            {
                Name = "[..]",
                FullPath = parent ?? currentDirectory,
                IsDirectory = true,
                IsParentDirectory = true,
                Extension = string.Empty,
                DateModified = DateTime.MinValue
            };
        }

        public override string ToString()
        {
            return IsDirectory ? $"[{Name}]" : Name;
        }
    }
}
