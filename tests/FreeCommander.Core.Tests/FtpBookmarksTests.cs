/*
 * Points XDG_CONFIG_HOME at a per-process temporary folder so that FtpBookmarksManager reads and
 * writes ftp_connections.json there. The tests check first-run defaults, the handling of an
 * unreadable file, a saved password round trip, and how SecureCredentialManager deals with empty
 * or damaged text.
 */
using System;
using System.IO;
using System.Linq;
using FreeCommander.Core.FTP;
using Xunit;

namespace FreeCommander.Core.Tests;

public class FtpBookmarksTests
{
    // The bookmarks file lives under the user's config folder, pointed here for the test run.
    private static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "fc-config-" + Environment.ProcessId);
    private static readonly string FilePath = Path.Combine(ConfigHome, "FreeCommander", "ftp_connections.json");

    public FtpBookmarksTests()
    {
        // The folder must exist, or the application data path comes back empty.
        Directory.CreateDirectory(ConfigHome);
        // Set in the constructor, before any test calls the manager, so every call resolves to the
        // test folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    [Fact]
    public void LoadConnections_WithoutFileWritesTheDefaults()
    {
        // Removing the file forces the first-run path.
        if (File.Exists(FilePath)) File.Delete(FilePath);

        var list = FtpBookmarksManager.LoadConnections();

        // Two default bookmarks are written, and the second one uses anonymous login.
        Assert.Equal(2, list.Count);
        Assert.True(File.Exists(FilePath));
        Assert.True(list[1].AnonymousLogin);
        // The placeholder password must not appear in the file as plain text.
        Assert.DoesNotContain("YOUR_FTP_PASSWORD", File.ReadAllText(FilePath));

        // A file that cannot be read gets the defaults too, but is not written over.
        File.WriteAllText(FilePath, "[{\"SessionName\": \"mine\", \"Port\": \"x\"}]");
        // The non-numeric Port makes the file unreadable.
        Assert.Equal(2, FtpBookmarksManager.LoadConnections().Count);
        Assert.Contains("mine", File.ReadAllText(FilePath));
    }

    [Fact]
    public void SavedPassword_LoadsBackAndIsNotStoredPlain()
    {
        var model = new FtpConnectionModel { SessionName = "local", Host = "127.0.0.1" };
        model.SetPassword("s3cret-pass");

        FtpBookmarksManager.SaveConnections(new() { model });
        var loaded = FtpBookmarksManager.LoadConnections().Single();

        Assert.Equal("s3cret-pass", loaded.GetPassword());
        // The file must hold only the protected form of the password.
        Assert.DoesNotContain("s3cret-pass", File.ReadAllText(FilePath));
    }

    [Fact]
    public void DecryptSecret_GivesEmptyForEmptyOrDamagedText()
    {
        var bytes = Convert.FromBase64String(SecureCredentialManager.EncryptSecret("pass"));
        // Flipping one bit in the last byte means the value no longer decrypts.
        bytes[^1] ^= 1;

        Assert.Equal("", SecureCredentialManager.EncryptSecret(""));
        Assert.Equal("", SecureCredentialManager.DecryptSecret(Convert.ToBase64String(bytes)));
        // Text that is not Base64 is caught as a FormatException and gives an empty password.
        Assert.Equal("", SecureCredentialManager.DecryptSecret("not base64!"));
    }
}
