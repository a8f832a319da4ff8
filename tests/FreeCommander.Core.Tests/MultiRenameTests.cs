/*
 * Exercises the two-step rename flow: GeneratePreview turns file paths and a MultiRenameRule into
 * proposed names without touching the disk, and ApplyRename carries out a preview and returns
 * success and failure counts with error texts. Each test writes real files in its own temporary
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using FreeCommander.Core.MultiRename;
using Xunit;

namespace FreeCommander.Core.Tests;

public class MultiRenameTests : TempFolder
{
    [Fact]
    public void GeneratePreview_ReplacesTokensAndCounts()
    {
        // The missing path yields no preview entry and uses no counter value: starting at 1 in
        // steps of 2 with 3 digits, a, b and c get 001, 003 and 005.
        var files = new[] { Write("a.txt", ""), Write("b.txt", ""), Root + "/missing.txt", Write("c.txt", "") };
        var rule = new MultiRenameRule { NamePattern = "[N]_[C]", CounterStart = 1, CounterStep = 2, CounterDigits = 3 };

        var preview = MultiRenameEngine.GeneratePreview(files, rule);

        Assert.Equal(new[] { "a_001.txt", "b_003.txt", "c_005.txt" }, preview.Select(p => p.NewName));
        Assert.True(File.Exists(files[0]));

        // [M] is the month and [m] the minute.
        File.SetLastWriteTime(files[0], new DateTime(2024, 3, 5, 14, 27, 9));
        // Date tokens come from the file's last write time, which is set here in local time.
        var dated = MultiRenameEngine.GeneratePreview(new[] { files[0] }, new MultiRenameRule { NamePattern = "[Y][M][D]_[h][m][s]" });
        Assert.Equal("20240305_142709.txt", dated.Single().NewName);
    }

    [Theory]
    [InlineData(false, "Photo", "img", "img-12.jpg")]
    [InlineData(true, @"\d+", "#", "photo-#.jpg")]
    [InlineData(true, "(", "x", "photo-12.jpg")]
    public void GeneratePreview_FindAndReplace(bool useRegex, string find, string replace, string expected)
    {
        // Plain find matches Photo in photo-12 regardless of case, while an invalid pattern such
        // as ( leaves the name unchanged instead of throwing.
        var rule = new MultiRenameRule { FindText = find, ReplaceText = replace, UseRegex = useRegex };

        var preview = MultiRenameEngine.GeneratePreview(new[] { Write("photo-12.jpg", "") }, rule);

        Assert.Equal(expected, preview.Single().NewName);
    }

    [Fact]
    public void GeneratePreview_ChangesCase()
    {
        var rule = new MultiRenameRule { CaseOption = CaseTransformation.Uppercase };
        // The case change covers the extension too, and ApplyRename then renames the file on disk.
        var preview = MultiRenameEngine.GeneratePreview(new[] { Write("read Me.txt", "") }, rule);

        Assert.Equal("READ ME.TXT", preview.Single().NewName);
        Assert.Equal(1, MultiRenameEngine.ApplyRename(preview).success);
        Assert.True(File.Exists(Root + "/READ ME.TXT"));
    }

    [Fact]
    public void ApplyRename_RenamesAndLeavesClashesAlone()
    {
        var files = new[] { Write("one.txt", "1"), Write("two.txt", "2") };
        var preview = MultiRenameEngine.GeneratePreview(files, new MultiRenameRule { NamePattern = "same" });

        // Both files map to same.txt; only the later one is flagged, and ApplyRename skips it
        // without counting it as a failure.
        Assert.False(preview[0].HasConflict);
        Assert.True(preview[1].HasConflict);

        var (success, failed, errors) = MultiRenameEngine.ApplyRename(preview);

        Assert.Equal((1, 0), (success, failed));
        Assert.Empty(errors);
        Assert.Equal("1", File.ReadAllText(Root + "/same.txt"));
        Assert.True(File.Exists(files[1]));
    }
}
