/*
 * Creates and extracts ZIP archives with System.IO.Compression, doing the work inside Task.Run.
 * CreateZipAsync stores each source file at the archive root and each source folder under its own
 * name, and deletes the sources only after the archive has been closed. Extraction goes through
 * the static ExtractCoreAsync: ExtractZipAsync calls it for every entry with plain string
 * progress, and it can also take a list of entry names and structured progress. Cancellation is
 * checked before each source and before each entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services;

public class ZipService : IZipService
{
    public Task CreateZipAsync(List<string> sourcePaths, string destinationZipPath, CompressionLevel level, bool deleteOriginalsAfter, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // Create mode makes a new file; if the destination already exists, ZipFile.Open throws
            // an IOException.
            using (var archive = ZipFile.Open(destinationZipPath, ZipArchiveMode.Create))
            {
                foreach (var source in sourcePaths)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (File.Exists(source))
                    {
                        // A file source goes to the archive root under its bare name; two sources
                        // with the same file name are not checked for clashes.
                        archive.CreateEntryFromFile(source, Path.GetFileName(source), level);
                        progress?.Report(source);
                    }
                    else if (Directory.Exists(source))
                    {
                        // Entries are named under the folder's own name; every subfolder gets an
                        // entry of its own, so empty ones are kept.
                        string folderName = new DirectoryInfo(source).Name;
                        foreach (var item in Directory.EnumerateFileSystemEntries(source, "*", SearchOption.AllDirectories))
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // For example, source "C:\data\photos" and item
                            // "C:\data\photos\trip\a.jpg" give "photos/trip/a.jpg", with
                            // backslashes turned into the '/' separators that ZIP uses.
                            string entryName = Path.Combine(folderName, Path.GetRelativePath(source, item)).Replace('\\', '/');
                            // A trailing "/" marks the entry as a directory.
                            if (Directory.Exists(item))
                                archive.CreateEntry(entryName + "/", level);
                            else
                                archive.CreateEntryFromFile(item, entryName, level);
                            progress?.Report(item);
                        }
                    }
                }
            }

            // The archive is closed and complete here; only then are the sources removed.
            if (deleteOriginalsAfter)
            {
                // A source that is neither a file nor a folder by now is skipped.
                foreach (var source in sourcePaths)
                {
                    if (File.Exists(source))
                        File.Delete(source);
                    else if (Directory.Exists(source))
                        Directory.Delete(source, true);
                }
            }
        }, cancellationToken);
    }

    public Task ExtractZipAsync(string zipFilePath, string destinationDirectory, bool overwrite, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        return ExtractCoreAsync(zipFilePath, destinationDirectory, overwrite, null, progress, null, cancellationToken);
    }

    /// <summary>
    /// Extracts every entry, or only those whose full names are in entryNames. Without overwrite an
    /// existing file is kept; entries whose path would leave the destination are not written.
    /// </summary>
    public static Task ExtractCoreAsync(
        string zipFilePath,
        string destinationDirectory,
        bool overwrite,
        IEnumerable<string>? entryNames,
        IProgress<string>? progress,
        IProgress<OperationProgressInfo>? progressInfo,
        CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            using var archive = ZipFile.OpenRead(zipFilePath);
            // A null entryNames means every entry; names must match FullName exactly, including
            // case.
            var wanted = entryNames is null ? null : new HashSet<string>(entryNames);
            var entries = archive.Entries.Where(e => wanted is null || wanted.Contains(e.FullName)).ToList();

            // The root ends with a separator so the prefix test cannot accept a sibling, such as
            // "out2\x" when the root is "out".
            string root = Path.GetFullPath(destinationDirectory);
            if (!Path.EndsInDirectorySeparator(root))
                root += Path.DirectorySeparatorChar;

            // Progress uses the uncompressed lengths of the selected entries.
            long totalBytes = entries.Sum(e => e.Length);
            long processedItems = 0;
            long processedBytes = 0;

            foreach (var entry in entries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // GetFullPath resolves ".." parts, so an entry like "../x" lands outside the root
                // and fails the test below.
                string targetPath = Path.GetFullPath(Path.Combine(root, entry.FullName));
                if (targetPath.StartsWith(root, StringComparison.Ordinal))
                {
                    if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                    {
                        Directory.CreateDirectory(targetPath);
                    }
                    else if (overwrite || !File.Exists(targetPath))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
                        // Overwrite is passed as true because the check above has already decided
                        // whether to write.
                        entry.ExtractToFile(targetPath, true);
                    }
                }

                // Entries left unwritten still count, so the progress reaches its totals.
                processedItems++;
                processedBytes += entry.Length;
                progress?.Report(entry.FullName);
                progressInfo?.Report(new OperationProgressInfo
                {
                    OperationName = "Extracting ZIP Archive",
                    CurrentSourceItem = entry.FullName,
                    CurrentTargetItem = targetPath,
                    TotalItems = entries.Count,
                    ProcessedItems = processedItems,
                    TotalBytes = totalBytes,
                    ProcessedBytes = processedBytes
                });
            }
        }, cancellationToken);
    }
}
