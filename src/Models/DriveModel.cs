/*
 * Describes one drive for display. Plain properties hold what was read about the drive, and
 * computed properties turn its type, label and sizes into short labels, an emoji glyph, a vector
 * path string, a multi-line summary and usage percentages. Only IsCurrent raises change
 * notifications, through the property the toolkit generates; the other values are plain
 * auto-properties, so changing them notifies nothing.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FreeCommander.Core.Models
{
    public partial class DriveModel : ObservableObject
    {
        public string Name { get; set; } = string.Empty; // e.g. C:\
        public string RootDirectory { get; set; } = string.Empty;
        public string VolumeLabel { get; set; } = string.Empty;
        public DriveType DriveType { get; set; }
        public long TotalSize { get; set; }
        public long TotalFreeSpace { get; set; }
        public bool IsReady { get; set; }
        
        /// <summary>
        /// The source generator turns this field into an IsCurrent property that raises change
        /// notifications, which is why the class is partial.
        /// </summary>
        [ObservableProperty]
        private bool _isCurrent;

        /// <summary>
        /// Drops trailing backslashes from Name, so "C:\" gives "C:".
        /// </summary>
        public string DriveLetter => Name.TrimEnd('\\');
        
        /// <summary>
        /// Prefers the volume label. Without one, it gives a short type word, and any type with no
        /// case here, RAM included, gets the generic fallback.
        /// </summary>
        public string ShortLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(VolumeLabel))
                    return VolumeLabel;
                
                return DriveType switch
                {
                    DriveType.Fixed => "Local",
                    DriveType.Removable => "USB",
                    DriveType.CDRom => "DVD",
                    DriveType.Network => "Rețea",
                    _ => "Disc"
                };
            }
        }

        public string DriveTypeLabel
        {
            get
            {
                return DriveType switch
                {
                    DriveType.Fixed => "HDD / SSD",
                    DriveType.Removable => "USB / Flash",
                    DriveType.CDRom => "CD / DVD",
                    DriveType.Network => "Rețea",
                    DriveType.Ram => "RAM Disk",
                    _ => "Unitate"
                };
            }
        }

        public string IconGlyph
        {
            get
            {
                return DriveType switch
                {
                    DriveType.Fixed => "🖴", // HDD
                    DriveType.Removable => "💾", // Flash disk
                    DriveType.CDRom => "💿", // CD/DVD
                    DriveType.Network => "🌐", // Network drive
                    DriveType.Ram => "⚡", // RAM disk
                    _ => "🖴"
                };
            }
        }

        /// <summary>
        /// Returns path geometry text for the drive type, and any type with no case of its own,
        /// including Ram, gets the fallback path.
        /// </summary>
        public string VectorPath
        {
            get
            {
                return DriveType switch
                {
                    DriveType.Fixed => "M2,4 A2,2 0 0,0 0,6 L0,18 A2,2 0 0,0 2,20 L22,20 A2,2 0 0,0 24,18 L24,6 A2,2 0 0,0 22,4 Z M3,7 L21,7 A1,1 0 0,1 22,8 L22,12 A1,1 0 0,1 21,13 L3,13 A1,1 0 0,1 2,12 L2,8 A1,1 0 0,1 3,7 Z M19,16 A1.5,1.5 0 1,1 19,17.5 A1.5,1.5 0 0,1 19,16 Z M14,16 A1.5,1.5 0 1,1 14,17.5 A1.5,1.5 0 0,1 14,16 Z",
                    DriveType.Removable => "M8,2 L16,2 L16,6 L8,6 Z M10,4 L11,4 L11,5 L10,5 Z M13,4 L14,4 L14,5 L13,5 Z M6,6 L18,6 A2,2 0 0,1 20,8 L20,20 A2,2 0 0,1 18,22 L6,22 A2,2 0 0,1 4,20 L4,8 A2,2 0 0,1 6,6 Z M9,18 L15,18 L12,12 Z",
                    DriveType.CDRom => "M12,2 A10,10 0 1,0 22,12 A10,10 0 0,0 12,2 Z M12,9 A3,3 0 1,1 9,12 A3,3 0 0,1 12,9 Z M12,11 A1,1 0 1,0 13,12 A1,1 0 0,0 12,11 Z",
                    DriveType.Network => "M4,4 L20,4 A2,2 0 0,1 22,6 L22,14 A2,2 0 0,1 20,16 L13,16 L13,18 L15,18 A1,1 0 0,1 16,19 L16,20 L8,20 L8,19 A1,1 0 0,1 9,18 L11,18 L11,16 L4,16 A2,2 0 0,1 2,14 L2,6 A2,2 0 0,1 4,4 Z M4,6 L20,6 L20,14 L4,14 Z",
                    _ => "M2,4 A2,2 0 0,0 0,6 L0,18 A2,2 0 0,0 2,20 L22,20 A2,2 0 0,0 24,18 L24,6 A2,2 0 0,0 22,4 Z M3,7 L21,7 A1,1 0 0,1 22,8 L22,12 A1,1 0 0,1 21,13 L3,13 A1,1 0 0,1 2,12 L2,8 A1,1 0 0,1 3,7 Z"
                };
            }
        }

        /// <summary>
        /// A drive that is not ready shows only its bracketed letter and a marker, since its sizes
        /// mean nothing. Otherwise three lines follow: the letter with its label, the type, and
        /// free of total space with the free percentage to one decimal.
        /// </summary>
        public string DisplayText
        {
            get
            {
                var label = string.IsNullOrWhiteSpace(VolumeLabel) ? DriveTypeLabel : VolumeLabel;
                var letter = DriveLetter;
                if (!IsReady) return $"[{letter}] (Neaccesibil)";
                
                var free = FileSystemItem.FormatBytes(TotalFreeSpace);
                var total = FileSystemItem.FormatBytes(TotalSize);
                return $"{letter} [{label}]\nTip: {DriveTypeLabel}\nLiber: {free} din {total} ({PercentFree:n1}% liber)";
            }
        }

        public double PercentUsed
        {
            get
            {
                // Returns 0 when the drive is not ready or reports no size, which also keeps the
                // division below from dividing by zero, and PercentFree is then 100. With
                // TotalSize 1000 and TotalFreeSpace 250, used is 75.0 and free is 25.0.
                if (!IsReady || TotalSize <= 0) return 0;
                return (double)(TotalSize - TotalFreeSpace) / TotalSize * 100.0;
            }
        }
        
        public double PercentFree => 100.0 - PercentUsed;
    }
}
