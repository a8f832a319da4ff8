/*
 * Contract for local file-system access: drives, folder listing with optional hidden items,
 * existence checks, recursive size totals with progress, and create, delete and rename.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services
{
    public interface IFileSystemService
    {
        List<DriveModel> GetDrives();
        Task<List<FileSystemItem>> GetDirectoryContentsAsync(string path, bool showHidden = true, CancellationToken cancellationToken = default);
        string GetParentDirectory(string currentPath);
        bool DirectoryExists(string path);
        bool FileExists(string path);
        Task<long> CalculateDirectorySizeBytesAsync(string directoryPath, IProgress<long>? progress = null, CancellationToken cancellationToken = default);
        bool CreateDirectory(string path, out string errorMessage);
        bool DeleteItem(string path, bool sendToRecycleBin, out string errorMessage);
        /// <summary>
        /// Calls that change the file system return success as a bool and pass failure text out
        /// through errorMessage; rename also hands back the resulting full path.
        /// </summary>
        bool RenameItem(string oldPath, string newName, out string newFullPath, out string errorMessage);
    }
}
