/*
 * Copies or moves files and folder trees into a target directory in two passes. The first pass
 * flattens every source into one list of files and folders, each with a path relative to the
 * target, and sums byte and item totals. The second pass creates the folders, settles name
 * collisions through a default rule or a callback, and streams each file while reporting progress
 * and speed. For a move, it deletes each source file once its copy completes. One
 * OperationProgressInfo instance is mutated and reported throughout, so receivers see the same
 * object every time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services;

public class OperationService : IOperationService
{
    private const int BufferSize = 128 * 1024;

    public async Task CopyItemsAsync(
        IEnumerable<string> sourcePaths,
        string targetDirectory,
        CollisionResolution defaultResolution,
        IProgress<OperationProgressInfo>? progress,
        Func<string, string, CollisionResolution>? collisionCallback,
        CancellationToken cancellationToken)
    {
        // Copy and move share one path. The flag only changes the progress label and whether the
        // sources are deleted.
        await ExecuteOperationAsync(sourcePaths, targetDirectory, false, defaultResolution, progress, collisionCallback, cancellationToken);
    }

    public async Task MoveItemsAsync(
        IEnumerable<string> sourcePaths,
        string targetDirectory,
        CollisionResolution defaultResolution,
        IProgress<OperationProgressInfo>? progress,
        Func<string, string, CollisionResolution>? collisionCallback,
        CancellationToken cancellationToken)
    {
        await ExecuteOperationAsync(sourcePaths, targetDirectory, true, defaultResolution, progress, collisionCallback, cancellationToken);
    }

    private async Task ExecuteOperationAsync(
        IEnumerable<string> sourcePaths,
        string targetDirectory,
        bool isMove,
        CollisionResolution defaultResolution,
        IProgress<OperationProgressInfo>? progress,
        Func<string, string, CollisionResolution>? collisionCallback,
        CancellationToken cancellationToken)
    {
        var info = new OperationProgressInfo
        {
            OperationName = isMove ? "Moving items" : "Copying items"
        };

        // A folder enters this list before its contents, because it is added before its children
        // are listed. The second pass therefore creates a folder before writing any file into it.
        var filesToProcess = new List<(string SourcePath, string RelativeTargetPath, bool IsDirectory, long FileSize)>();

        // 1. Enumerate all files
        foreach (var source in sourcePaths)
        {
            // Cancellation during listing returns quietly, with no progress report and nothing
            // written to the target.
            if (cancellationToken.IsCancellationRequested) return;

            if (File.Exists(source))
            {
                var fileInfo = new FileInfo(source);
                // A single file lands directly in the target under its own name. A folder keeps
                // its name as the first segment of every relative path below it, so a folder named
                // photos yields entries such as photos\img.jpg.
                filesToProcess.Add((source, fileInfo.Name, false, fileInfo.Length));
                info.TotalBytes += fileInfo.Length;
                info.TotalItems++;
            }
            else if (Directory.Exists(source))
            {
                var dirInfo = new DirectoryInfo(source);
                filesToProcess.Add((source, dirInfo.Name, true, 0));
                info.TotalItems++;

                var stack = new Stack<(string Dir, string RelDir)>();
                stack.Push((source, dirInfo.Name));

                while (stack.Count > 0)
                {
                    if (cancellationToken.IsCancellationRequested) return;

                    var (dir, relDir) = stack.Pop();
                    var current = new DirectoryInfo(dir);
                    try
                    {
                        foreach (var file in current.EnumerateFiles())
                        {
                            var relFilePath = Path.Combine(relDir, file.Name);
                            filesToProcess.Add((file.FullName, relFilePath, false, file.Length));
                            info.TotalBytes += file.Length;
                            info.TotalItems++;
                        }

                        foreach (var subDir in current.EnumerateDirectories())
                        {
                            // Linked subfolders are neither added nor descended into, which also
                            // stops a link cycle from looping forever.
                            if (!subDir.Attributes.HasFlag(FileAttributes.ReparsePoint))
                            {
                                var relSubDir = Path.Combine(relDir, subDir.Name);
                                filesToProcess.Add((subDir.FullName, relSubDir, true, 0));
                                info.TotalItems++;
                                stack.Push((subDir.FullName, relSubDir));
                            }
                        }
                    }
                    // A folder gone since it was listed has nothing to copy; any other listing error
                    // fails the operation before anything is copied.
                    catch (DirectoryNotFoundException) { }
                }
            }
        }

        // Initial progress report; without a progress sink the reports go nowhere.
        progress ??= new Progress<OperationProgressInfo>();
        // All totals are known before any bytes move, so a receiver can show a fixed denominator
        // from the first report.
        progress.Report(info);

        var stopwatch = Stopwatch.StartNew();
        long lastBytes = 0;
        // lastBytes and lastTimeMs mark the start of the current speed window. They are threaded
        // through every file copy, so the window is not reset for each file.
        long lastTimeMs = 0;

        // 2. Process files
        foreach (var item in filesToProcess)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                info.IsCancelled = true;
                progress.Report(info);
                return;
            }

            string targetPath = Path.Combine(targetDirectory, item.RelativeTargetPath);
            info.CurrentSourceItem = item.SourcePath;
            info.CurrentTargetItem = targetPath;

            // Folders count as processed items but add no bytes. CreateDirectory does nothing when
            // the folder already exists.
            if (item.IsDirectory)
            {
                Directory.CreateDirectory(targetPath);
                info.ProcessedItems++;
                progress.Report(info);
                continue;
            }

            // 3. Handle collision
            var targetDir = Path.GetDirectoryName(targetPath);
            // Creates the parent folder when it is missing, for example when a single file is
            // copied into a target directory that does not exist yet.
            if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            if (File.Exists(targetPath))
            {
                // The callback is consulted only when the default is Ask. With Ask and no
                // callback, or with any resolution not handled below, control falls through to the
                // copy. That copy opens with FileMode.Create and so replaces the existing file.
                CollisionResolution resolution = defaultResolution == CollisionResolution.Ask && collisionCallback != null
                    ? collisionCallback(item.SourcePath, targetPath)
                    : defaultResolution;

                if (resolution == CollisionResolution.Skip)
                {
                    info.ProcessedItems++;
                    // Skipped files still add their size, so ProcessedBytes can reach TotalBytes.
                    info.ProcessedBytes += item.FileSize;
                    progress.Report(info);
                    continue;
                }
                else if (resolution == CollisionResolution.AutoRename)
                {
                    targetPath = GetAutoRenamedPath(targetPath);
                    info.CurrentTargetItem = targetPath;
                }
                else if (resolution == CollisionResolution.OverwriteIfNewer)
                {
                    var srcTime = File.GetLastWriteTimeUtc(item.SourcePath);
                    var dstTime = File.GetLastWriteTimeUtc(targetPath);
                    // Equal timestamps count as not newer, so only a source with a strictly later
                    // write time overwrites the target.
                    if (srcTime <= dstTime)
                    {
                        info.ProcessedItems++;
                        info.ProcessedBytes += item.FileSize;
                        progress.Report(info);
                        continue;
                    }
                }
            }

            // 4. Copy file with progress
            (lastBytes, lastTimeMs) = await CopyFileWithProgressAsync(
                item.SourcePath,
                targetPath,
                item.FileSize,
                info,
                progress,
                stopwatch,
                lastBytes,
                lastTimeMs,
                cancellationToken);

            // The copy returns early on cancellation without throwing. The flag is therefore
            // checked here, before the timestamp and source-deletion steps run on a partial file.
            if (cancellationToken.IsCancellationRequested)
            {
                info.IsCancelled = true;
                progress.Report(info);
                return;
            }

            // Preserve modification timestamp
            try
            {
                // A failure to set the time is ignored, because the file contents have already
                // been written.
                File.SetLastWriteTimeUtc(targetPath, File.GetLastWriteTimeUtc(item.SourcePath));
            }
            catch { }

            info.ProcessedItems++;
            progress.Report(info);

            // 5. If move, delete source file
            if (isMove)
            {
                try
                {
                    // Deletion follows only a completed copy, so a cancelled or throwing copy
                    // leaves the source in place. Errors from the delete are ignored, and the file
                    // is simply left behind.
                    File.Delete(item.SourcePath);
                }
                catch { }
            }
        }

        // Cleanup directories if move
        if (isMove)
        {
            foreach (var source in sourcePaths)
            {
                if (Directory.Exists(source))
                {
                    try
                    {
                        // A source folder is removed only when no file remains anywhere under it.
                        // Files skipped on collision, or left by a failed delete, therefore keep
                        // their folder tree intact.
                        if (!Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories).Any())
                        {
                            Directory.Delete(source, true);
                        }
                    }
                    catch { }
                }
            }
        }
    }

    private static async Task<(long LastBytes, long LastTimeMs)> CopyFileWithProgressAsync(
        string sourceFile,
        string targetFile,
        long fileSize,
        OperationProgressInfo info,
        IProgress<OperationProgressInfo> progress,
        Stopwatch stopwatch,
        long lastBytes,
        long lastTimeMs,
        CancellationToken cancellationToken)
    {
        byte[] buffer = new byte[BufferSize];
        using var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
        // FileMode.Create truncates an existing target, and FileShare.None locks the file against
        // other writers while it is written.
        using var targetStream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);

        int bytesRead;
        while ((bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // Returning here leaves the target holding only the bytes written so far.
                return (lastBytes, lastTimeMs);
            }

            await targetStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
            info.ProcessedBytes += bytesRead;

            long currentTimeMs = stopwatch.ElapsedMilliseconds;
            // Speed is recomputed at most once every 200 ms, from the bytes written since the last
            // window. For example, 5,000,000 bytes over 250 ms gives 5,000,000 / 0.25 = 20,000,000
            // bytes per second. Reports happen only at these points, so a file that finishes
            // inside one window produces no mid-file report.
            if (currentTimeMs - lastTimeMs >= 200)
            {
                long deltaBytes = info.ProcessedBytes - lastBytes;
                long deltaTimeMs = currentTimeMs - lastTimeMs;
                if (deltaTimeMs > 0)
                {
                    info.BytesPerSecond = deltaBytes / (deltaTimeMs / 1000.0);
                }
                lastBytes = info.ProcessedBytes;
                lastTimeMs = currentTimeMs;
                progress.Report(info);
            }
        }
        // The speed window carries on into the next file.
        return (lastBytes, lastTimeMs);
    }

    /// <summary>
    /// Inserts " (n)" before the extension, starting at 1 and counting up until no file has that
    /// name. report.txt becomes report (1).txt, or report (2).txt if that name is taken too. Only
    /// the last extension is split off, so a.tar.gz becomes a.tar (1).gz.
    /// </summary>
    private static string GetAutoRenamedPath(string filePath)
    {
        var dir = Path.GetDirectoryName(filePath);
        var name = Path.GetFileNameWithoutExtension(filePath);
        var ext = Path.GetExtension(filePath);

        int index = 1;
        string newPath;
        do
        {
            newPath = Path.Combine(dir ?? string.Empty, $"{name} ({index}){ext}");
            index++;
        } while (File.Exists(newPath));

        return newPath;
    }
}
