/*
 * Tests two zip helpers on real files: ZipArchiveService creates, lists and extracts archives with
 * progress reports, and ZipService creates archives with a compression level and an option to
 * delete the originals, and extracts with or without overwriting.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using FreeCommander.Core.Archives;
using FreeCommander.Core.Models;
using FreeCommander.Core.Services;
using Xunit;

namespace FreeCommander.Core.Tests;

public class ZipTests : TempFolder
{
    [Fact]
    public async Task ZipArchiveService_CreatesListsAndExtracts()
    {
        var file = Write("src/note.txt", "note");
        Write("src/docs/a.txt", "aaa");
        Directory.CreateDirectory(Root + "/src/docs/empty");
        var service = new ZipArchiveService();
        string zip = Root + "/out.zip";

        // A passed folder is stored under its own name, so entries become docs/a.txt and
        // docs/empty/, and the empty folder survives as an entry.
        await service.CreateZipAsync(new[] { file, Root + "/src/docs" }, zip);

        var names = (await service.ListZipEntriesAsync(zip)).Select(e => e.FullName).OrderBy(n => n);
        Assert.Equal(new[] { "docs/a.txt", "docs/empty/", "note.txt" }, names);
        Assert.True(File.Exists(file));

        var progress = new Collect<OperationProgressInfo>();
        await service.ExtractAllAsync(zip, Root + "/all", progress);
        Assert.Equal("aaa", File.ReadAllText(Root + "/all/docs/a.txt"));
        Assert.True(Directory.Exists(Root + "/all/docs/empty"));
        var last = progress.Reports.Last();
        // Three entries hold 7 bytes, note being 4 and aaa 3, and the last report shows all of
        // them processed.
        Assert.Equal((3, 3, 7L, 7L), (last.TotalItems, last.ProcessedItems, last.TotalBytes, last.ProcessedBytes));

        // Extracting one named entry leaves only that file under the target, in whatever folders
        // hold it.
        await service.ExtractEntriesAsync(zip, new[] { "docs/a.txt" }, Root + "/some");
        Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(Root + "/some", "*", SearchOption.AllDirectories).Select(Path.GetFileName));
    }

    [Fact]
    public async Task CreateZip_DeletesOriginalsOnlyWhenAsked()
    {
        var file = Write("gone.txt", "bye");
        var progress = new Collect<string>();

        // With deletion requested the source file is removed after archiving, and the progress
        // sink receives each archived source path.
        await new ZipService().CreateZipAsync(new List<string> { file }, Root + "/z.zip", CompressionLevel.Fastest, true, progress);

        Assert.False(File.Exists(file));
        Assert.Equal(new[] { file }, progress.Reports);
        using var archive = ZipFile.OpenRead(Root + "/z.zip");
        Assert.Equal("gone.txt", archive.Entries.Single().FullName);
    }

    [Fact]
    public async Task ExtractZip_WithoutOverwriteKeepsExistingFilesAndStaysInside()
    {
        using (var archive = ZipFile.Open(Root + "/in.zip", ZipArchiveMode.Create))
        {
            // The ../evil.txt entry names a path outside the destination folder.
            foreach (var name in new[] { "keep.txt", "new.txt", "../evil.txt" })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write("zip");
            }
        }
        Write("dest/keep.txt", "mine");

        await new ZipService().ExtractZipAsync(Root + "/in.zip", Root + "/dest", false);

        Assert.Equal("mine", File.ReadAllText(Root + "/dest/keep.txt"));
        Assert.Equal("zip", File.ReadAllText(Root + "/dest/new.txt"));
        // The outside entry is not written into Root, the parent of dest, and the existing
        // keep.txt keeps its content.
        Assert.False(File.Exists(Root + "/evil.txt"));
    }
}
