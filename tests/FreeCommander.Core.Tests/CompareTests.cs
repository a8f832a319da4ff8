/*
 * Builds folders L and R with one file pair for each kind of difference and checks what
 * DirectoryCompareService, using a HashService, reports for each one. A second pass runs with
 * hashing and recursion both off.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FreeCommander.Core.Compare;
using FreeCommander.Core.Services;
using Xunit;

namespace FreeCommander.Core.Tests;

public class CompareTests : TempFolder
{
    [Fact]
    public async Task CompareDirectories_FindsEachKindOfDifference()
    {
        // A fixed UTC time gives the same, hash and newer pairs equal times, so only content or
        // the five-minute offset sets them apart.
        var time = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        Write("L/sub/left.txt", "x");
        Write("R/right.txt", "x");
        Write("L/same.txt", "same", time);
        Write("R/same.txt", "same", time);
        Write("L/hash.txt", "abc", time);
        Write("R/hash.txt", "abd", time);
        Write("L/newer.txt", "old", time);
        Write("R/newer.txt", "new", time.AddMinutes(5));

        var service = new DirectoryCompareService(new HashService());
        // Results are keyed by relative path with '/' separators, so the lookups work on Windows
        // too.
        var items = (await service.CompareDirectoriesAsync(Root + "/L", Root + "/R", true, true))
            .ToDictionary(i => i.RelativePath.Replace('\\', '/'));

        // Five distinct relative paths: sub/left.txt, right.txt, same.txt, hash.txt and newer.txt.
        Assert.Equal(5, items.Count);
        Assert.Equal((CompareDifferenceType.LeftOnly, SyncAction.CopyLeftToRight), (items["sub/left.txt"].Difference, items["sub/left.txt"].RecommendedAction));
        Assert.Equal((CompareDifferenceType.RightOnly, SyncAction.CopyRightToLeft), (items["right.txt"].Difference, items["right.txt"].RecommendedAction));
        Assert.Equal((CompareDifferenceType.Identical, SyncAction.None), (items["same.txt"].Difference, items["same.txt"].RecommendedAction));
        // "abc" and "abd" are both 3 bytes with the same time, so only hashing can tell them
        // apart.
        Assert.Equal(CompareDifferenceType.DifferentContent, items["hash.txt"].Difference);
        // R's copy is five minutes newer, so the recommendation is to copy right to left.
        Assert.Equal((CompareDifferenceType.DifferentTime, SyncAction.CopyRightToLeft), (items["newer.txt"].Difference, items["newer.txt"].RecommendedAction));

        // Without hashing, equal size and time pass as identical, and recursion off skips sub/.
        var quick = await service.CompareDirectoriesAsync(Root + "/L", Root + "/R", false, false);
        Assert.Equal(CompareDifferenceType.Identical, quick.Single(i => i.Name == "hash.txt").Difference);
        Assert.DoesNotContain(quick, i => i.Name == "left.txt");
    }
}
