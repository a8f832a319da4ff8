/*
 * Drives OperationService copies and moves on real temporary folders and checks the results on
 * disk together with the last progress report. Name clashes are settled by a CollisionResolution
 * value, and the clash test expects the supplied callback to be called only in Ask mode, with its
 * returned choice then applied.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;
using FreeCommander.Core.Services;
using Xunit;

namespace FreeCommander.Core.Tests;

public class OperationTests : TempFolder
{
    /// <summary>
    /// A fixed UTC time makes copied timestamps comparable exactly and lets one source be set an
    /// hour newer than its target.
    /// </summary>
    private static readonly DateTime Time = new(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task Copy_CopiesFilesAndTreesWithTheirTimes()
    {
        var file = Write("src/one.txt", "one", Time);
        Write("src/tree/deep/two.txt", "two!");
        var progress = new Collect<OperationProgressInfo>();

        await new OperationService().CopyItemsAsync(new[] { file, Root + "/src/tree" }, Root + "/dst", CollisionResolution.Ask, progress, null, CancellationToken.None);

        Assert.Equal("two!", File.ReadAllText(Root + "/dst/tree/deep/two.txt"));
        Assert.Equal(Time, File.GetLastWriteTimeUtc(Root + "/dst/one.txt"));
        Assert.True(File.Exists(file));
        var last = progress.Reports.Last();
        // Byte totals add the two file bodies: one is 3 bytes and two! is 4, giving 7.
        Assert.Equal((4L, 4L, 7L, 7L), (last.ProcessedItems, last.TotalItems, last.ProcessedBytes, last.TotalBytes));
    }

    [Theory]
    [InlineData(CollisionResolution.Skip, true, "old", false)]
    [InlineData(CollisionResolution.AutoRename, true, "old", true)]
    [InlineData(CollisionResolution.OverwriteIfNewer, true, "new", false)]
    [InlineData(CollisionResolution.OverwriteIfNewer, false, "old", false)]
    [InlineData(CollisionResolution.Ask, false, "new", false)]
    public async Task Copy_SettlesNameClashes(CollisionResolution resolution, bool sourceNewer, string expected, bool renamed)
    {
        var source = Write("src/a.txt", "new", sourceNewer ? Time.AddHours(1) : Time);
        var target = Write("dst/a.txt", "old", Time);
        string? asked = null;
        var progress = new Collect<OperationProgressInfo>();

        // The callback records the clashing target path and always answers Overwrite, which only
        // matters in Ask mode.
        await new OperationService().CopyItemsAsync(new[] { source }, Root + "/dst", resolution, progress,
            (_, existing) => { asked = existing; return CollisionResolution.Overwrite; }, CancellationToken.None);

        Assert.Equal(expected, File.ReadAllText(target));
        Assert.Equal(renamed, File.Exists(Root + "/dst/a (1).txt"));
        Assert.Equal(resolution == CollisionResolution.Ask ? target : null, asked);
        // The 3 source bytes count as processed even when the file is skipped or left unwritten.
        Assert.Equal(3, progress.Reports.Last().ProcessedBytes);
    }

    [Fact]
    public async Task Move_RemovesTheEmptiedSource()
    {
        Write("src/tree/sub/f.txt", "f");

        IOperationService service = new OperationService();

        // The interface lets a caller pass no progress sink.
        await service.MoveItemsAsync(new[] { Root + "/src/tree" }, Root + "/dst", CollisionResolution.Skip, null, null, CancellationToken.None);

        // After the move the emptied source folder itself is gone, not just the files inside it.
        Assert.Equal("f", File.ReadAllText(Root + "/dst/tree/sub/f.txt"));
        Assert.False(Directory.Exists(Root + "/src/tree"));
    }
}
