/*
 * Exercises FileSystemService against a temporary folder: listing the way a pane shows it, drives
 * and parent paths, creating, renaming and deleting items, and folder sizes that are also checked
 * through FolderSizeService.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FreeCommander.Core.Services;
using Xunit;

namespace FreeCommander.Core.Tests;

public class FileSystemTests : TempFolder
{
    private readonly FileSystemService _service = new();

    [Fact]
    public async Task GetDirectoryContents_ListsLikeAPane()
    {
        Write("b.txt", "bb");
        Write(".dot", "");
        Write("sub/x", "");
        Directory.CreateDirectory(Root + "/.hiddendir");

        // With showHidden false, the dot entries .dot and .hiddendir are left out; the expected
        // order is parent entry, then folders, then files.
        var visible = await _service.GetDirectoryContentsAsync(Root, showHidden: false);
        var all = await _service.GetDirectoryContentsAsync(Root);

        Assert.Equal(new[] { "[..]", "sub", "b.txt" }, visible.Select(i => i.Name));
        // b.txt holds "bb", which is 2 bytes.
        Assert.Equal((true, 2L), (visible[0].IsParentDirectory, visible[2].SizeBytes));
        // The full listing has [..], sub, .hiddendir, b.txt and .dot, which makes 5.
        Assert.Equal(5, all.Count);
        Assert.Empty(await _service.GetDirectoryContentsAsync(Root + "/missing"));
        Assert.NotEmpty(_service.GetDrives());
        // A trailing slash is ignored when finding the parent, and "/" has no parent, which gives
        // null.
        Assert.Equal(Root, _service.GetParentDirectory(Root + "/sub/"));
        Assert.Null(_service.GetParentDirectory("/"));
    }

    [Fact]
    public void CreateRenameDelete()
    {
        // Both missing levels are created in one call.
        Assert.True(_service.CreateDirectory(Root + "/new/inner", out _));
        Assert.True(_service.RenameItem(Root + "/new", "renamed", out var renamedPath, out _));
        Assert.True(Directory.Exists(Root + "/renamed/inner"));
        Assert.Equal(Path.Combine(Root, "renamed"), renamedPath);

        Assert.False(_service.RenameItem(Root + "/missing", "x", out _, out var error));
        Assert.Equal("Source item not found.", error);

        var file = Write("renamed/inner/f.txt", "f");
        Assert.True(_service.DeleteItem(file, true, out _));
        Write("renamed/inner/g.txt", "g");
        // A folder that still holds g.txt is removed along with its contents.
        Assert.True(_service.DeleteItem(Root + "/renamed", true, out _));
        Assert.Empty(Directory.GetFileSystemEntries(Root));
    }

    [Fact]
    public async Task FolderSize_DoesNotFollowLinks()
    {
        Write("tree/a.bin", new string('a', 10));
        Write("tree/sub/b.bin", new string('b', 20));
        Write("outside/big.bin", new string('c', 1000));
        // The link points at a folder holding 1000 bytes, so a result of 30 (10 + 20) shows the
        // link was not followed.
        Directory.CreateSymbolicLink(Root + "/tree/link", Root + "/outside");

        Assert.Equal(30, await _service.CalculateDirectorySizeBytesAsync(Root + "/tree"));
        Assert.Equal(new FolderSizeResult(30, 1), await FolderSizeService.CalculateAsync(Root + "/tree"));
    }
}
