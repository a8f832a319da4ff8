/*
 * Sums the byte lengths of every file under a directory on a thread-pool task. It walks the tree
 * with an explicit stack instead of recursion, so tree depth costs heap memory rather than call
 * stack. Reparse points (links and junctions) are counted as skipped rather than followed. Entries
 * whose attributes or listing throw access or I/O errors are also counted as skipped. The total
 * and the skip count come back together as a FolderSizeResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FreeCommander.Core.Services;

public static class FolderSizeService
{
    public static Task<FolderSizeResult> CalculateAsync(string path, CancellationToken token = default)
    {
        return Task.Run(() =>
        {
            long size = 0;
            int skipped = 0;

            var stack = new Stack<string>();
            stack.Push(path);

            while (stack.TryPop(out var currentDir))
            {
                // Cancellation is checked once per directory and once per entry. The thrown
                // exception carries the same token, so the task ends as cancelled and no partial
                // size is returned.
                token.ThrowIfCancellationRequested();

                try
                {
                    // The root itself is checked too, so a path that is itself a link yields size
                    // 0 and skipped 1 without being listed.
                    if ((File.GetAttributes(currentDir) & FileAttributes.ReparsePoint) != 0)
                    {
                        skipped++;
                        continue;
                    }

                    var entries = Directory.EnumerateFileSystemEntries(currentDir);
                    foreach (var item in entries)
                    {
                        token.ThrowIfCancellationRequested();

                        try
                        {
                            var attrs = File.GetAttributes(item);
                            if ((attrs & FileAttributes.ReparsePoint) != 0)
                            {
                                skipped++;
                                continue;
                            }

                            if ((attrs & FileAttributes.Directory) != 0)
                            {
                                stack.Push(item);
                            }
                            else
                            {
                                // checked makes a total past long.MaxValue throw
                                // OverflowException. None of the catches below handle that
                                // exception, so it fails the whole task.
                                size = checked(size + new FileInfo(item).Length);
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            skipped++;
                        }
                        catch (IOException)
                        {
                            skipped++;
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    skipped++;
                }
                catch (IOException)
                {
                    skipped++;
                }
            }

            return new FolderSizeResult(size, skipped);
        }, token);
    }
}
