/*
 * Runs FtpService against a real pyftpdlib server, a separate Python process started for each test
 * on a free loopback port. The server serves Root/server with write access for user tester and
 * password secret. One test goes through upload, progress, listing, download, create and delete,
 * each checked against the server's folder on disk; another checks a refused login. Dispose kills
 * the server before the base cleanup runs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.FTP;
using Xunit;

namespace FreeCommander.Core.Tests;

/// <summary>
/// Runs against Debian's pyftpdlib, started on a free loopback port with a root of the test's own.
/// </summary>
public class FtpServiceTests : TempFolder
{
    private readonly Process _server;
    private readonly int _port;

    public FtpServiceTests()
    {
        // Port 0 lets the system pick a free port; the listener is stopped right away so that the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Directory.CreateDirectory(Root + "/server");
        _server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            $"-m pyftpdlib -i 127.0.0.1 -p {_port} -w -d {Root}/server -u tester -P secret") { RedirectStandardError = true })!;
        // Stderr is read and discarded so the server never blocks on a full pipe.
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginErrorReadLine();
        // Tries up to 100 times, 100 ms apart (about 10 seconds), and returns on the first
        // connection that the server accepts.
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", _port).Dispose(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    /// <summary>
    /// Only "secret" matches the password the server was started with.
    /// </summary>
    private FtpConnectionModel Model(string password)
    {
        var model = new FtpConnectionModel { Host = "127.0.0.1", Port = _port, Username = "tester" };
        model.SetPassword(password);
        return model;
    }

    [Fact]
    public async Task Transfers_ListsAndDeletes()
    {
        var file = Write("local/one.txt", "one");
        Write("local/tree/two.txt", "two");
        Write("local/tree/deep/three.txt", "three");
        using var ftp = new FtpService();

        Assert.True(await ftp.ConnectAsync(Model("secret")));
        Assert.True(await ftp.UploadFileAsync(file, "/up/one.txt"));
        var progress = new Collect<FreeCommander.Core.Models.OperationProgressInfo>();
        Assert.True(await ftp.UploadDirectoryRecursiveAsync(Root + "/local/tree", "/up/tree", progress));
        // 8 bytes is "two" (3) plus "three" (5); the last report must reach the full total.
        Assert.Equal((8L, 8L), (progress.Reports.Last().ProcessedBytes, progress.Reports.Last().TotalBytes));

        var listing = await ftp.GetListingAsync("/up");
        // "/up" is not the root, so "[..]" comes first, then the folder, then the file.
        Assert.Equal(new[] { "[..]", "tree", "one.txt" }, listing.Select(i => i.Name));
        Assert.Equal(("/up/one.txt", false, 3L), (listing[2].FullPath, listing[2].IsDirectory, listing[2].SizeBytes));
        Assert.Equal("/up", ftp.CurrentRemoteDirectory);

        Assert.True(await ftp.DownloadFileAsync("/up/one.txt", Root + "/back/one.txt"));
        Assert.True(await ftp.DownloadDirectoryRecursiveAsync("/up/tree", Root + "/back/tree"));
        Assert.Equal("one", File.ReadAllText(Root + "/back/one.txt"));
        Assert.Equal("three", File.ReadAllText(Root + "/back/tree/deep/three.txt"));

        // The missing parent "/made" is created as well.
        Assert.True(await ftp.CreateDirectoryAsync("/made/inner"));
        Assert.True(await ftp.DeleteFileAsync("/up/one.txt"));
        Assert.True(await ftp.DeleteDirectoryAsync("/up/tree"));
        // After the deletes, the server root holds only made and up, and up is empty.
        Assert.Equal(new[] { "made", "up" }, Directory.GetFileSystemEntries(Root + "/server").Select(Path.GetFileName).Order());
        Assert.Empty(Directory.GetFileSystemEntries(Root + "/server/up"));
        Assert.True(Directory.Exists(Root + "/server/made/inner"));
    }

    [Fact]
    public async Task Connect_WithWrongPasswordGivesFalse()
    {
        using var ftp = new FtpService();

        // A refused login gives false instead of throwing.
        Assert.False(await ftp.ConnectAsync(Model("wrong")));
        Assert.False(ftp.IsConnected);
    }

    public override void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
        base.Dispose();
    }
}
