/*
 * Contract for an FTP client session: connect with a connection model, then list, download,
 * upload, create and delete remote items, with recursive variants for whole folders. It is
 * disposable and exposes its connection state and current remote folder. Most calls return a bool
 * result, and transfers take optional progress and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.FTP
{
    public interface IFtpService : IDisposable
    {
        bool IsConnected { get; }
        string CurrentRemoteDirectory { get; }

        Task<bool> ConnectAsync(FtpConnectionModel config, CancellationToken cancellationToken = default);
        /// <summary>
        /// Listing returns FileSystemItem, the same model IFileSystemService returns for local
        /// folder contents.
        /// </summary>
        Task<List<FileSystemItem>> GetListingAsync(string remotePath, CancellationToken cancellationToken = default);
        Task<bool> DownloadFileAsync(string remoteFilePath, string localFilePath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task<bool> DownloadDirectoryRecursiveAsync(string remoteDirPath, string localDirPath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task<bool> UploadFileAsync(string localFilePath, string remoteFilePath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task<bool> UploadDirectoryRecursiveAsync(string localDirPath, string remoteDirPath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task<bool> CreateDirectoryAsync(string remoteDirPath, CancellationToken cancellationToken = default);
        Task<bool> DeleteFileAsync(string remoteFilePath, CancellationToken cancellationToken = default);
        Task<bool> DeleteDirectoryAsync(string remoteDirPath, CancellationToken cancellationToken = default);
        Task DisconnectAsync();
    }
}
