/*
 * Compares two folder trees file by file and returns one ComparedItem for each relative path found
 * on either side. Both roots are enumerated on a thread-pool task into case-insensitive maps keyed
 * by relative path. The union of keys is then walked, and each path is judged as one-sided, or by
 * size, by modification time within two seconds and optionally by content through the injected
 * IHashService. Folders produce no items of their own. Cancellation during the walk ends it and
 * returns the partial list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;
using FreeCommander.Core.Services;

namespace FreeCommander.Core.Compare
{
    public class DirectoryCompareService
    {
        /// <summary>
        /// Called only when compareByHash is set and both size and time already match.
        /// </summary>
        private readonly IHashService _hashService;

        public DirectoryCompareService(IHashService hashService)
        {
            _hashService = hashService;
        }

        public async Task<List<ComparedItem>> CompareDirectoriesAsync(
            string leftRoot,
            string rightRoot,
            bool compareByHash,
            bool recursive,
            CancellationToken cancellationToken = default)
        {
            return await Task.Run(async () =>
            {
                var results = new List<ComparedItem>();

                // A missing root gives an empty list, not an error.
                if (!Directory.Exists(leftRoot) || !Directory.Exists(rightRoot)) return results;

                // Scan both roots
                var leftFiles = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
                // Keys ignore case, so "A.txt" and "a.txt" are one path. On a case-sensitive
                // volume, the file enumerated later replaces the earlier one through the indexer.
                var rightFiles = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);

                // With recursive off, only files directly under each root take part. Folders that
                // cannot be read are skipped so the scan goes on with the rest of the tree.
                var searchOpt = new EnumerationOptions { RecurseSubdirectories = recursive, IgnoreInaccessible = true, AttributesToSkip = 0 };
                
                // Any other enumeration error ends this side's scan silently, so the files gathered
                // before it are kept and the rest show up as RightOnly.
                try
                {
                    var leftDir = new DirectoryInfo(leftRoot);
                    // AttributesToSkip of zero lets in hidden and system files, which
                    // EnumerationOptions skips by default.
                    foreach (var file in leftDir.EnumerateFiles("*", searchOpt))
                    {
                        // For a root C:\A and the file C:\A\sub\x.txt this gives "sub\x.txt", the
                        // same key the other side produces.
                        string relPath = Path.GetRelativePath(leftRoot, file.FullName);
                        leftFiles[relPath] = file;
                    }
                }
                catch { }

                // Mirrors the left scan. A failure here leaves the left files that remain
                // unmatched as LeftOnly.
                try
                {
                    var rightDir = new DirectoryInfo(rightRoot);
                    foreach (var file in rightDir.EnumerateFiles("*", searchOpt))
                    {
                        string relPath = Path.GetRelativePath(rightRoot, file.FullName);
                        rightFiles[relPath] = file;
                    }
                }
                catch { }

                // Build union of all items
                var allRelativePaths = new HashSet<string>(leftFiles.Keys, StringComparer.OrdinalIgnoreCase);
                // Each relative path appears once, but HashSet order is unspecified, so the
                // results are not sorted.
                allRelativePaths.UnionWith(rightFiles.Keys);

                foreach (var relPath in allRelativePaths)
                {
                    // Checked before each path. Breaking returns the items built so far instead of
                    // throwing.
                    if (cancellationToken.IsCancellationRequested) break;

                    bool hasLeft = leftFiles.TryGetValue(relPath, out var lf);
                    bool hasRight = rightFiles.TryGetValue(relPath, out var rf);

                    // IsDirectory is always false because only files were enumerated.
                    var item = new ComparedItem
                    {
                        RelativePath = relPath,
                        Name = Path.GetFileName(relPath),
                        IsDirectory = false
                    };

                    // A one-sided file is recommended for copying to the side it is missing from.
                    // The other side's fields keep their defaults: an empty path, zero size and
                    // DateTime.MinValue.
                    if (hasLeft && !hasRight)
                    {
                        item.LeftFullPath = lf!.FullName;
                        item.LeftSize = lf.Length;
                        item.LeftDate = lf.LastWriteTime;
                        item.Difference = CompareDifferenceType.LeftOnly;
                        item.RecommendedAction = SyncAction.CopyLeftToRight;
                    }
                    else if (!hasLeft && hasRight)
                    {
                        item.RightFullPath = rf!.FullName;
                        item.RightSize = rf.Length;
                        item.RightDate = rf.LastWriteTime;
                        item.Difference = CompareDifferenceType.RightOnly;
                        item.RecommendedAction = SyncAction.CopyRightToLeft;
                    }
                    else // Exists in both
                    {
                        item.LeftFullPath = lf!.FullName;
                        item.LeftSize = lf.Length;
                        item.LeftDate = lf.LastWriteTime;

                        item.RightFullPath = rf!.FullName;
                        item.RightSize = rf.Length;
                        item.RightDate = rf.LastWriteTime;

                        bool sizeMatch = lf.Length == rf.Length;
                        // Times are compared in UTC. For example, 10:00:00 and 10:00:01.5 differ
                        // by 1.5 s and match, while a gap of exactly 2.0 s does not.
                        bool timeMatch = Math.Abs((lf.LastWriteTimeUtc - rf.LastWriteTimeUtc).TotalSeconds) < 2.0; // 2s tolerance for FAT32

                        // Without hashing, equal size and time count as Identical and no file
                        // content is read.
                        if (sizeMatch && timeMatch)
                        {
                            if (compareByHash)
                            {
                                bool identical = await _hashService.CompareFileContentsAsync(lf.FullName, rf.FullName, cancellationToken);
                                item.Difference = identical ? CompareDifferenceType.Identical : CompareDifferenceType.DifferentContent;
                                item.RecommendedAction = identical ? SyncAction.None :
                                    (lf.LastWriteTimeUtc > rf.LastWriteTimeUtc ? SyncAction.CopyLeftToRight : SyncAction.CopyRightToLeft);
                            }
                            else
                            {
                                item.Difference = CompareDifferenceType.Identical;
                                item.RecommendedAction = SyncAction.None;
                            }
                        }
                        else
                        {
                            item.Difference = sizeMatch ? CompareDifferenceType.DifferentTime : CompareDifferenceType.DifferentContent;
                            item.RecommendedAction = lf.LastWriteTimeUtc > rf.LastWriteTimeUtc ? SyncAction.CopyLeftToRight : SyncAction.CopyRightToLeft;
                        }
                    }

                    results.Add(item);
                }

                return results;
            }, cancellationToken);
        }
    }
}
