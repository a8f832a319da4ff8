/*
 * Checks small model types directly, with no disk access: TabModel's back and forward history,
 * FileSystemItem's size and attribute texts, and the display defaults of DriveModel and
 * OperationProgressInfo.
 */
using System.Globalization;
using System.IO;
using FreeCommander.Core.Models;
using Xunit;

namespace FreeCommander.Core.Tests;

public class ModelTests
{
    [Fact]
    public void Tab_GoesBackAndForward()
    {
        var tab = TabModel.CreateDefault("/data/one");
        tab.NavigateTo("/data/two");

        Assert.Equal("/data/one", tab.GoBack());
        Assert.Equal("one", tab.Title);
        Assert.Null(tab.GoBack());
        Assert.Equal("/data/two", tab.GoForward());

        // Going back to one and then navigating elsewhere drops the forward entry two, so History
        // keeps only one and three.
        tab.GoBack();
        tab.NavigateTo("/data/three");
        Assert.False(tab.CanGoForward);
        Assert.Equal(new[] { "/data/one", "/data/three" }, tab.History);
    }

    [Theory]
    [InlineData(-5, "0 B")]
    [InlineData(512, "512 B")]
    [InlineData(600, "0.6 KB (600 B)")]
    [InlineData(1536, "1.5 KB (1,536 B)")]
    public void FormatBytes_UsesTheLargestUnit(long bytes, string expected)
    {
        // Invariant culture fixes the decimal point and the comma group separator in the expected
        // texts; 600 / 1024 is about 0.59, shown as 0.6 KB.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal(expected, FileSystemItem.FormatBytes(bytes));
    }

    [Fact]
    public void DisplayTexts()
    {
        var folder = new FileSystemItem { IsDirectory = true, Attributes = FileAttributes.ReadOnly | FileAttributes.Hidden };
        var parent = FileSystemItem.CreateParent("/data/one");
        var progress = new OperationProgressInfo();

        Assert.Equal(("DRH--", "<DIR>"), (folder.AttributesString, folder.FormattedSize));
        // The parent entry points one level up, from /data/one to /data, and shows no attributes.
        Assert.Equal(("", "<UP-DIR>", "/data"), (parent.AttributesString, parent.FormattedSize, parent.FullPath));
        Assert.Equal("[X:] (Neaccesibil)", new DriveModel { Name = "X:\\", IsReady = false }.DisplayText);
        // A fresh progress object has zero totals and still reports zero percent.
        Assert.Equal((0.0, 0.0), (progress.TotalPercent, progress.ItemPercent));
    }
}
