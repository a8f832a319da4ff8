/*
 * Lists, extracts and creates zip archives behind IArchiveService, and keeps no state between
 * calls. Listing opens the archive read-only on a thread-pool task and copies each entry's
 * metadata into a detached ArchiveEntryItem. Both extraction methods hand off to the static
 * ZipService.ExtractCoreAsync and differ only in whether an entry-name filter is passed. Creation
 * builds a ZipService and adapts the caller's OperationProgressInfo reporter to the string
 * progress that ZipService takes.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;
using FreeCommander.Core.Services;

namespace FreeCommander.Core.Archives
{
    /// <summary>
    /// Plain copy of one entry's metadata, so it stays usable after the archive it came from is
    /// disposed.
    /// </summary>
    public class ArchiveEntryItem
    {
        public string FullName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
        public long CompressedSize { get; set; }
        public long UncompressedSize { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    public interface IArchiveService
    {
        Task<List<ArchiveEntryItem>> ListZipEntriesAsync(string zipFilePath, CancellationToken cancellationToken = default);
        Task ExtractAllAsync(string zipFilePath, string destinationDirectory, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task ExtractEntriesAsync(string zipFilePath, IEnumerable<string> entryNames, string destinationDirectory, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
        Task CreateZipAsync(IEnumerable<string> sourcePaths, string destinationZipFile, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default);
    }

    public class ZipArchiveService : IArchiveService
    {
        public Task<List<ArchiveEntryItem>> ListZipEntriesAsync(string zipFilePath, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                // The using declaration disposes the archive when the lambda returns, which is
                // after every entry has been copied into the list.
                using var archive = System.IO.Compression.ZipFile.OpenRead(zipFilePath);
                var results = new List<ArchiveEntryItem>();
                foreach (var entry in archive.Entries)
                {
                    // Cancellation is checked once per entry. The token also goes to Task.Run, so
                    // a token that is already cancelled stops the task before the archive is
                    // opened.
                    cancellationToken.ThrowIfCancellationRequested();
                    // An entry counts as a directory when its full name ends in either slash. For
                    // "docs/" that gives IsDirectory true and an empty Name. LastWriteTime keeps
                    // the clock time of the entry's offset value and drops the offset.
                    results.Add(new ArchiveEntryItem
                    {
                        FullName = entry.FullName,
                        Name = entry.Name,
                        IsDirectory = entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'),
                        CompressedSize = entry.CompressedLength,
                        UncompressedSize = entry.Length,
                        LastWriteTime = entry.LastWriteTime.DateTime
                    });
                }
                return results;
            }, cancellationToken);
        }

        public Task ExtractAllAsync(string zipFilePath, string destinationDirectory, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            // Same call as ExtractEntriesAsync, except that the entry list is null instead of the
            // caller's names.
            return ZipService.ExtractCoreAsync(zipFilePath, destinationDirectory, true, null, null, progress, cancellationToken);
        }

        public Task ExtractEntriesAsync(string zipFilePath, IEnumerable<string> entryNames, string destinationDirectory, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            return ZipService.ExtractCoreAsync(zipFilePath, destinationDirectory, true, entryNames, null, progress, cancellationToken);
        }

        public async Task CreateZipAsync(IEnumerable<string> sourcePaths, string destinationZipFile, IProgress<OperationProgressInfo>? progress = null, CancellationToken cancellationToken = default)
        {
            var zipService = new ZipService();
            // The adapter is built only when the caller gave a reporter; otherwise null is passed
            // on.
            IProgress<string>? legacyProgress = progress is null ? null : new ArchiveProgress(progress);
            // sourcePaths is copied into a new List because ZipService takes a List. It uses
            // Optimal compression and false for deleteOriginalsAfter.
            await zipService.CreateZipAsync(new List<string>(sourcePaths), destinationZipFile, CompressionLevel.Optimal, false, legacyProgress, cancellationToken);
        }

        /// <summary>
        /// Each string ZipService reports becomes an OperationProgressInfo with a fixed operation
        /// name and the string as the current source item; its other fields keep their defaults.
        /// </summary>
        private sealed class ArchiveProgress : IProgress<string>
        {
            private readonly IProgress<OperationProgressInfo> _progress;

            public ArchiveProgress(IProgress<OperationProgressInfo> progress)
            {
                _progress = progress;
            }

            public void Report(string value)
            {
                _progress.Report(new OperationProgressInfo
                {
                    OperationName = "Creating ZIP Archive",
                    CurrentSourceItem = value
                });
            }
        }
    }
}
