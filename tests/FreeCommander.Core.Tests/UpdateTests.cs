/*
 * Covers update checking and downloading: the current version from a version.json beside the app
 * or from the assembly, a version answer served by a local HttpListener, numeric version
 * comparison, the official-host rule for download URLs, and a hash-checked download. For the
 * download, a loopback CONNECT proxy set as HttpClient.DefaultProxy serves TLS with a self-signed
 * certificate for the official host, trusted for the run through the current user's root store.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Update;
using Xunit;

namespace FreeCommander.Core.Tests;

public class UpdateTests : TempFolder
{
    [Fact]
    public void GetCurrentVersion_PrefersVersionJson()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "version.json");
        // The fallback version is the informational version cut at the first + sign.
        var info = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly())
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0];
        try
        {
            // Spaces around the file's version are trimmed, and unreadable JSON falls back to the
            // assembly version, as does a missing file.
            File.WriteAllText(file, "{\"version\": \" 4.5.6 \"}");
            Assert.Equal("4.5.6", AppConstants.GetCurrentVersion());
            File.WriteAllText(file, "{broken");
            Assert.Equal(info, AppConstants.GetCurrentVersion());
        }
        finally
        {
            File.Delete(file);
        }
        Assert.Equal(info, AppConstants.GetCurrentVersion());
    }

    private static async Task<UpdateInfo> CheckAgainst(string json)
    {
        // Binding to port 0 lets the system pick a free port, which is released again so
        // HttpListener can claim it.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // One request is answered with the given JSON; awaiting serve after the check surfaces any
        // server-side exception.
        var serve = Task.Run(async () =>
        {
            var context = await http.GetContextAsync();
            var body = Encoding.UTF8.GetBytes(json);
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        var result = await UpdateService.CheckForUpdatesAsync("1.3.7", $"http://127.0.0.1:{port}/version");
        await serve;
        return result;
    }

    [Fact]
    public async Task CheckForUpdates_ReadsSnakeCaseAnswer()
    {
        // The snake_case fields are read, and the empty changelog entry is dropped, leaving one of
        // the two.
        var info = await CheckAgainst("{\"latest_version\":\"1.4.0\",\"release_date\":\"2026-12-01\",\"download_url\":\"https://vendor.example/s.exe\",\"changelog\":[\"Nou\",\"\"]}");

        Assert.True(info.IsUpdateAvailable);
        Assert.Equal(("1.4.0", "2026-12-01", "https://vendor.example/s.exe"), (info.LatestVersion, info.ReleaseDate, info.DownloadUrl));
        Assert.Equal(new[] { "Nou" }, info.Changelog);
        Assert.Null(info.ErrorMessage);
    }

    [Fact]
    public async Task CheckForUpdates_UnparsableVersionGivesNoUpdate()
    {
        // An unparsable version gives no update and reports the current 1.3.7 as latest, and the
        // changelog holds two entries, the first a fixed message rather than x.
        var info = await CheckAgainst("{\"version\":\"next\",\"changelog\":[\"x\"]}");

        Assert.False(info.IsUpdateAvailable);
        Assert.Equal("1.3.7", info.LatestVersion);
        Assert.NotNull(info.ErrorMessage);
        Assert.Equal(2, info.Changelog.Count);
        Assert.StartsWith("Nu s-a putut contacta", info.Changelog[0]);
    }

    [Theory]
    [InlineData("1.9.0", "1.10.0", true)]
    [InlineData("1.10.0", "1.9.0", false)]
    [InlineData("1.0", "bad", false)]
    public void IsNewerVersion_ComparesByNumber(string current, string latest, bool expected)
    {
        // Versions compare by number, so 1.10.0 is newer than 1.9.0 although it sorts lower as
        // text; an unparsable latest version is not newer.
        Assert.Equal(expected, UpdateService.IsNewerVersion(current, latest));
    }

    [Theory]
    [InlineData("https://vendor.example/a.exe", true)]
    [InlineData("https://WWW.vendor.example/a.exe", true)]
    [InlineData("http://vendor.example/a.exe", false)]
    [InlineData("https://vendor.example:8443/a.exe", false)]
    [InlineData("https://user@vendor.example/a.exe", false)]
    [InlineData("https://vendor.example.evil.example/a.exe", false)]
    [InlineData("https://evilvendor.example/a.exe", false)]
    public void IsOfficialUrl_TakesOnlyTheOfficialHttpsHosts(string url, bool expected)
    {
        // Only https on the default port, with no user info and the exact official host or its www
        // form in any letter case, is accepted; hosts that merely contain or extend the name are
        // not.
        Assert.Equal(expected, UpdateDownloadService.IsOfficialUrl(url));
    }

    [Fact]
    public async Task Download_FromTheOfficialHostChecksTheHash()
    {
        var body = Encoding.UTF8.GetBytes("installer bytes");
        string destination = Root + "/setup.exe";
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            UpdateDownloadService.DownloadAsync("http://127.0.0.1/setup.exe", destination, null, null, CancellationToken.None));

        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=vendor.example", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("vendor.example");
        request.CertificateExtensions.Add(names.Build());
        // The certificate is valid from a day ago to a day ahead and names the host in its subject
        // alternative names, which TLS name checks use.
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Reloading from PKCS#12 gives a certificate whose private key SslStream can use on the
        // server side.
        using var certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
        var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        var previousProxy = HttpClient.DefaultProxy;
        // Requests that use the default proxy now reach the loopback listener, which tunnels them
        // to ServeOverConnect.
        HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)proxy.LocalEndpoint).Port}");
        var serve = ServeOverConnect(proxy, certificate, body);
        try
        {
            await UpdateDownloadService.DownloadAsync("https://vendor.example/setup.exe", destination, Convert.ToHexString(SHA256.HashData(body)), null, CancellationToken.None);
            Assert.Equal(body, File.ReadAllBytes(destination));
            File.Delete(destination);

            // With another expected hash the download throws IOException and leaves no file behind
            // in Root.
            await Assert.ThrowsAsync<IOException>(() =>
                UpdateDownloadService.DownloadAsync("https://vendor.example/setup.exe", destination, new string('0', 64), null, CancellationToken.None));
            Assert.Empty(Directory.GetFiles(Root));
        }
        finally
        {
            // Restoring in finally keeps the proxy and the trusted store unchanged for later tests
            // even when an assertion fails.
            HttpClient.DefaultProxy = previousProxy;
            proxy.Stop();
            store.Remove(certificate);
        }
        // Stopping the listener makes the pending accept fail, which is how the serving loop ends.
        await Assert.ThrowsAnyAsync<Exception>(() => serve);
    }

    /// <summary>
    /// Answers CONNECT, then serves TLS as the host itself and sends the body to each request.
    /// </summary>
    private static async Task ServeOverConnect(TcpListener proxy, X509Certificate2 certificate, byte[] body)
    {
        while (true)
        {
            using var client = await proxy.AcceptTcpClientAsync();
            var stream = client.GetStream();
            await ReadHeaders(stream);
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
            using var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(certificate);
            await ReadHeaders(tls);
            await tls.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
            await tls.WriteAsync(body);
        }
    }

    private static async Task ReadHeaders(Stream stream)
    {
        var seen = new StringBuilder();
        var one = new byte[1];
        // Reading one byte at a time stops right after the blank line, so the TLS handshake bytes
        // that follow a CONNECT reply are left unread for SslStream.
        while (!seen.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one) > 0)
            seen.Append((char)one[0]);
    }
}
