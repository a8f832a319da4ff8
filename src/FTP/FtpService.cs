/*
 * Wraps one FluentFTP AsyncFtpClient held in _client. ConnectAsync drops any earlier session,
 * builds and connects a new client, and stores it only if the connection works. Every other call
 * either checks for a null client or goes through RunAsync, so it yields false or an empty listing
 * when not connected or when the server refuses. Cancellation exceptions are not caught and reach
 * the caller. The nested TransferProgress adds up per-file byte counts into one running total for
 * a whole transfer. GetListingAsync also moves CurrentRemoteDirectory, and DisconnectAsync and
 * Dispose clear the client so IsConnected turns false again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.FTP
{
    /// <summary>
    /// IFtpService on FluentFTP's AsyncFtpClient; a call the server refuses, or made while not
    /// connected, gives false (or an empty listing) instead of throwing. Cancellation still throws.
    /// </summary>
    public class FtpService : IFtpService
    {
        /// <summary>
        /// Null until a connection succeeds and null again after DisconnectAsync or Dispose; a
        /// failed ConnectAsync also leaves it null, because the old client is dropped first.
        /// </summary>
        private AsyncFtpClient? _client;

        public bool IsConnected => _client?.IsConnected ?? false;
        /// <summary>
        /// Starts at "/", takes the connection's RemoteDirectory on connect, and then takes each
        /// path whose listing the server answered.
        /// </summary>
        public string CurrentRemoteDirectory { get; private set; } = "/";

        public async Task<bool> ConnectAsync(FtpConnectionModel config, CancellationToken cancellationToken = default)
        {
            // The previous session is closed before the new attempt, so a failed reconnect leaves
            // the service disconnected rather than still on the old server.
            await DisconnectAsync();

            // Anonymous login sends "anonymous" as both user name and password; otherwise the
            // saved password is read back through GetPassword.
            var client = config.AnonymousLogin
                ? new AsyncFtpClient(config.Host, "anonymous", "anonymous", config.Port)
                : new AsyncFtpClient(config.Host, config.Username, config.GetPassword(), config.Port);
            // PassiveMode selects FluentFTP's automatic passive data connections; otherwise its
            // automatic active ones are used.
            client.Config.DataConnectionType = config.PassiveMode ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            if (config.UseSsl)
                client.Config.EncryptionMode = FtpEncryptionMode.Explicit;

            try
            {
                await client.Connect(cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Unreachable server or refused login.
                client.Dispose();
                return false;
            }

            // The client is stored only after Connect has returned, so IsConnected is true only
            // for a connected client.
            _client = client;
            CurrentRemoteDirectory = config.RemoteDirectory;
            config.LastConnected = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Same shape as the local listing: "[..]" first unless at the root, then folders, then
        /// files.
        /// </summary>
        public async Task<List<FileSystemItem>> GetListingAsync(string remotePath, CancellationToken cancellationToken = default)
        {
            var items = new List<FileSystemItem>();
            FtpListItem[] listing;
            try
            {
                // Not connected gives an empty list, without even the "[..]" entry.
                if (_client is null) return items;
                listing = await _client.GetListing(remotePath, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return items;
            }

            // Parent path, traced: "/up/tree" has its last slash at 3, giving "/up"; "/up" has it
            // at 0, giving "/"; "/" trims to "", so the root gets no "[..]" entry.
            string trimmed = remotePath.TrimEnd('/');
            if (trimmed.Length > 0)
            {
                int slash = trimmed.LastIndexOf('/');
                items.Add(new FileSystemItem
                {
                    Name = "[..]",
                    FullPath = slash > 0 ? trimmed.Substring(0, slash) : "/",
                    IsDirectory = true,
                    IsParentDirectory = true,
                    DateModified = DateTime.MinValue
                });
            }

            // Ordering by the bool puts directories (false) first, and OrderBy is stable, so the
            // server's order is kept within each group.
            foreach (var entry in listing.OrderBy(e => e.Type != FtpObjectType.Directory))
            {
                // Links are not directories here, so they get an extension and a size like files.
                bool isDirectory = entry.Type == FtpObjectType.Directory;
                items.Add(new FileSystemItem
                {
                    Name = entry.Name,
                    FullPath = entry.FullName,
                    IsDirectory = isDirectory,
                    IsSymbolicLink = entry.Type == FtpObjectType.Link,
                    Extension = isDirectory ? string.Empty : Path.GetExtension(entry.Name),
                    SizeBytes = isDirectory ? 0 : entry.Size,
                    DateModified = entry.Modified
                });
            }

            // Reached only after the server answered, so a failed listing keeps the previous
            // directory.
            CurrentRemoteDirectory = remotePath;
            return items;
        }

        public Task<bool> DownloadFileAsync(string remoteFilePath, string localFilePath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                // The remote size is fetched first so that progress has a total to report against.
                long total = await client.GetFileSize(remoteFilePath, 0, cancellationToken);
                // An existing local file is overwritten and nothing is verified; only
                // FtpStatus.Success counts as true.
                var status = await client.DownloadFile(localFilePath, remoteFilePath, FtpLocalExists.Overwrite, FtpVerify.None,
                    TransferProgress.For("Descărcare FTP", false, total, progress), cancellationToken);
                return status == FtpStatus.Success;
            });
        }

        public Task<bool> DownloadDirectoryRecursiveAsync(string remoteDirPath, string localDirPath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                // The recursive listing is used only to total the file sizes for progress; for
                // example, files of 3 and 5 bytes give 8.
                var remoteFiles = await client.GetListing(remoteDirPath, FtpListOption.Recursive, cancellationToken);
                long total = remoteFiles.Where(f => f.Type == FtpObjectType.File).Sum(f => f.Size);
                var results = await client.DownloadDirectory(localDirPath, remoteDirPath, FtpFolderSyncMode.Update, FtpLocalExists.Overwrite, FtpVerify.None, null,
                    TransferProgress.For("Descărcare FTP", false, total, progress), cancellationToken);
                // True when no file result failed, which also holds for an empty folder with no
                // results.
                return results.All(r => !r.IsFailed);
            });
        }

        public Task<bool> UploadFileAsync(string localFilePath, string remoteFilePath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                // The true argument has missing remote folders created, so "/up/one.txt" works
                // when "/up" does not exist yet.
                var status = await client.UploadFile(localFilePath, remoteFilePath, FtpRemoteExists.Overwrite, true, FtpVerify.None,
                    TransferProgress.For("Încărcare FTP", true, new FileInfo(localFilePath).Length, progress), cancellationToken);
                return status == FtpStatus.Success;
            });
        }

        public Task<bool> UploadDirectoryRecursiveAsync(string localDirPath, string remoteDirPath, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                // Every file under the local tree counts; for example, 3 bytes plus 5 bytes gives
                // the 8 that the final report should reach.
                long total = new DirectoryInfo(localDirPath).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                var results = await client.UploadDirectory(localDirPath, remoteDirPath, FtpFolderSyncMode.Update, FtpRemoteExists.Overwrite, FtpVerify.None, null,
                    TransferProgress.For("Încărcare FTP", true, total, progress), cancellationToken);
                return results.All(r => !r.IsFailed);
            });
        }

        public Task<bool> CreateDirectoryAsync(string remoteDirPath, CancellationToken cancellationToken = default)
        {
            // Missing parent folders are created too; a folder that already exists gives false.
            return RunAsync(client => client.CreateDirectory(remoteDirPath, true, cancellationToken));
        }

        /// <summary>
        /// DeleteFile returns no status, so success here means only that no exception was thrown.
        /// </summary>
        public Task<bool> DeleteFileAsync(string remoteFilePath, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                await client.DeleteFile(remoteFilePath, cancellationToken);
                return true;
            });
        }

        /// <summary>
        /// Removes the folder with everything in it.
        /// </summary>
        public Task<bool> DeleteDirectoryAsync(string remoteDirPath, CancellationToken cancellationToken = default)
        {
            return RunAsync(async client =>
            {
                await client.DeleteDirectory(remoteDirPath, cancellationToken);
                return true;
            });
        }

        /// <summary>
        /// Errors from Disconnect are swallowed so that the client is still disposed and cleared.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (_client is null) return;
            try
            {
                await _client.Disconnect();
            }
            catch { }
            Dispose();
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }

        /// <summary>
        /// The shared gate for transfers and deletes: false when not connected, and any exception
        /// except cancellation becomes false.
        /// </summary>
        private async Task<bool> RunAsync(Func<AsyncFtpClient, Task<bool>> operation)
        {
            if (_client is null) return false;
            try
            {
                return await operation(_client);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns FluentFTP's per-file progress into OperationProgressInfo with the bytes done across
        /// the whole transfer. Reports arrive on the transfer's own thread, in order.
        /// </summary>
        private sealed class TransferProgress : IProgress<FtpProgress>
        {
            private readonly string _operationName;
            private readonly bool _upload;
            private readonly long _totalBytes;
            private readonly IProgress<OperationProgressInfo> _progress;
            /// <summary>
            /// Keyed by local path and holding the latest byte count for each file, so repeated
            /// reports for one file replace its count rather than add to it.
            /// </summary>
            private readonly Dictionary<string, long> _doneByFile = new();

            private TransferProgress(string operationName, bool upload, long totalBytes, IProgress<OperationProgressInfo> progress)
            {
                _operationName = operationName;
                _upload = upload;
                _totalBytes = totalBytes;
                _progress = progress;
            }

            /// <summary>
            /// With no caller progress this returns null, so FluentFTP receives no progress handler
            /// at all.
            /// </summary>
            public static IProgress<FtpProgress>? For(string operationName, bool upload, long totalBytes, IProgress<OperationProgressInfo>? progress)
            {
                return progress is null ? null : new TransferProgress(operationName, upload, totalBytes, progress);
            }

            public void Report(FtpProgress value)
            {
                _doneByFile[value.LocalPath] = value.TransferredBytes;
                // ProcessedBytes is the sum over every file seen so far; for example, two.txt done
                // at 3 and three.txt at 2 gives 5 of 8.
                _progress.Report(new OperationProgressInfo
                {
                    OperationName = _operationName,
                    CurrentSourceItem = _upload ? value.LocalPath : value.RemotePath,
                    CurrentTargetItem = _upload ? value.RemotePath : value.LocalPath,
                    TotalBytes = _totalBytes,
                    ProcessedBytes = _doneByFile.Values.Sum(),
                    BytesPerSecond = value.TransferSpeed
                });
            }
        }
    }
}
