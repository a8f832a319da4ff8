/*
 * Supplies the application's version string, checks a remote JSON document for a newer release,
 * downloads release files, and wraps basic file-system work for the panels. The version comes from
 * the first usable source in this order: a version.json beside the executable, the entry
 * assembly's informational version, its numeric version, and finally the compiled constant.
 * UpdateService.CheckForUpdatesAsync fills an UpdateInfo. UpdateDownloadService.DownloadAsync
 * refuses any URL that IsOfficialUrl rejects and writes to a temporary file, which becomes the
 * destination only after length and optional SHA-256 checks pass. FileSystemService lists drives
 * and folder contents and sizes folder trees; its create, rename and delete methods report failure
 * through a bool and an error message rather than exceptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FreeCommander.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace FreeCommander.Core
{
    /// <summary>
    /// Holds compile-time identity values; GetCurrentVersion may report a different version at run
    /// time.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>
        /// Last-resort result of GetCurrentVersion and the default for both version properties of
        /// UpdateInfo.
        /// </summary>
        public const string Version = "1.3.7";
        public const string AppName = "Free Commander";
        public const string Author = "Mihai Exemplu";
        public const string WebsiteUrl = "https://www.vendor.example";

        /// <summary>
        /// Each stage is wrapped in its own catch, so a missing or malformed JSON file, a
        /// non-string "version" value or a reflection failure only moves on to the next source.
        /// </summary>
        public static string GetCurrentVersion()
        {
            try
            {
                // The file is looked up in the application base directory, not the working
                // directory, so it follows the executable.
                string versionFile = Path.Combine(AppContext.BaseDirectory, "version.json");
                if (File.Exists(versionFile))
                {
                    var text = File.ReadAllText(versionFile);
                    using var doc = System.Text.Json.JsonDocument.Parse(text);
                    if (doc.RootElement.TryGetProperty("version", out var ver))
                    {
                        var val = ver.GetString();
                        // An empty or whitespace value counts as absent and is not returned.
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            return val.Trim();
                        }
                    }
                }
            }
            catch { }

            try
            {
                // GetEntryAssembly can return null when the runtime is hosted from unmanaged code,
                // so the executing assembly is used in that case.
                var asm = System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly();
                var info = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrWhiteSpace(info))
                {
                    // Build metadata after '+' is removed, so 1.4.0+build5 becomes 1.4.0; the
                    // check plusIndex > 0 leaves a string that starts with '+' unchanged.
                    int plusIndex = info.IndexOf('+');
                    if (plusIndex > 0)
                    {
                        info = info.Substring(0, plusIndex);
                    }
                    return info.Trim();
                }

                var version = asm.GetName().Version;
                if (version != null && (version.Major > 1 || version.Minor > 0 || version.Build > 0))
                {
                    return $"{version.Major}.{version.Minor}.{version.Build}";
                }
            }
            catch { }

            return Version;
        }
    }
}

namespace FreeCommander.Core.Update
{
    public static class UpdateDownloadService
    {
        /// <summary>
        /// Accepts only absolute https URLs on the default port, with no user-info part, whose host
        /// is one of two fixed names compared case-insensitively. A relative string, http, an
        /// explicit port such as :8443, or a user:pass@ prefix all return false.
        /// </summary>
        public static bool IsOfficialUrl(string value)
        {
            if (!Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                return false;
            }

            return uri.Scheme == Uri.UriSchemeHttps &&
                   uri.IsDefaultPort &&
                   string.IsNullOrEmpty(uri.UserInfo) &&
                   (uri.Host.Equals("vendor.example", StringComparison.OrdinalIgnoreCase) ||
                    uri.Host.Equals("www.vendor.example", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Streams the body into a uniquely named .partial file next to destination. That file
        /// replaces destination only after the length, non-empty and optional hash checks pass. The
        /// finally block removes any leftover partial file whether the method succeeds, fails or is
        /// cancelled.
        /// </summary>
        public static async Task DownloadAsync(
            string url,
            string destination,
            string? expectedHash,
            IProgress<Models.OperationProgressInfo>? progress,
            CancellationToken token)
        {
            if (!IsOfficialUrl(url))
            {
                throw new InvalidOperationException("Adresa de descărcare nu aparține site-ului oficial HTTPS.");
            }

            // A fresh GUID keeps two downloads to the same destination from sharing a temporary
            // file, and FileMode.CreateNew below fails rather than overwriting an existing one.
            string partial = destination + "." + Guid.NewGuid().ToString("N") + ".partial";
            // Redirects are not followed, so a 3xx response fails EnsureSuccessStatusCode instead
            // of reaching a host that IsOfficialUrl never checked.
            using var handler = new HttpClientHandler { AllowAutoRedirect = false };
            // The client's own timeout is disabled; the linked source caps the whole download,
            // body included, at 30 minutes while still honouring the caller's token.
            using var client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromMinutes(30));
            var ct = timeout.Token;

            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
                // chunks instead of being buffered in memory.
                using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
                response.EnsureSuccessStatusCode();

                // A missing Content-Length becomes 0, which turns off the completeness check below
                // and leaves TotalBytes at 0 in progress reports.
                long total = response.Content.Headers.ContentLength ?? 0;
                await using var input = await response.Content.ReadAsStreamAsync(ct);
                await using (var output = new FileStream(partial, FileMode.CreateNew,
                                 FileAccess.Write, FileShare.None, 81920, true))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int count;
                    var timer = Stopwatch.StartNew();
                    while ((count = await input.ReadAsync(buffer, ct)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, count), ct);
                        done += count;
                        // Reported after each chunk; the rate is bytes so far over elapsed
                        // seconds, with a 1 ms floor against division by zero. For example,
                        // 4,000,000 bytes after 2 s gives 2,000,000 bytes per second.
                        progress?.Report(new Models.OperationProgressInfo
                        {
                            OperationName = "Descărcare actualizare",
                            CurrentSourceItem = url,
                            TotalBytes = total,
                            ProcessedBytes = done,
                            BytesPerSecond = done / Math.Max(timer.Elapsed.TotalSeconds, 0.001)
                        });
                    }

                    // For example, a Content-Length of 1000 with 800 bytes read throws here. The
                    // output stream is disposed as the exception leaves this block, so the finally
                    // below can delete the file.
                    if (total > 0 && done != total)
                    {
                        throw new IOException("Descărcarea este incompletă.");
                    }

                    // Reached with zero bytes only when no length was announced, because a
                    // positive length with nothing read already failed above.
                    if (done == 0)
                    {
                        throw new IOException("Fișierul descărcat este gol.");
                    }
                }

                // The hash is read back from disk after the write stream is closed.
                // Convert.ToHexString yields uppercase hex, so expectedHash is compared ignoring
                // case; a null or blank expectedHash skips verification.
                if (!string.IsNullOrWhiteSpace(expectedHash))
                {
                    await using var verifyStream = File.OpenRead(partial);
                    var hash = await System.Security.Cryptography.SHA256.HashDataAsync(verifyStream, ct);
                    var actual = Convert.ToHexString(hash);
                    if (!actual.Equals(expectedHash, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("Verificarea SHA-256 a eșuat. Fișierul nu a fost păstrat.");
                    }
                }

                // A cancellation or 30-minute timeout that fires after the last awaited call still
                // prevents the move.
                ct.ThrowIfCancellationRequested();
                // Overwrites an existing destination; after a successful move the partial file is
                // gone, so the finally does nothing.
                File.Move(partial, destination, true);
            }
            finally
            {
                if (File.Exists(partial))
                {
                    File.Delete(partial);
                }
            }
        }
    }
}

namespace FreeCommander.Core.Update
{
    /// <summary>
    /// Holds the update check and the version comparison that decides whether an update is offered.
    /// </summary>
    public class UpdateService
    {
        /// <summary>
        /// One client is shared by all checks. SendAsync below gets no token, so this 6-second
        /// timeout is what bounds each request.
        /// </summary>
        private static readonly System.Net.Http.HttpClient HttpClient = new System.Net.Http.HttpClient
        {
            Timeout = TimeSpan.FromSeconds(6)
        };

        public const string DefaultVersionUrl = "https://vendor.example/freecommander-version";
        public const string DefaultWebsite = "https://vendor.example/freecommander";

        /// <summary>
        /// Any exception inside the try, from the network, HTTP status, JSON or version format, is
        /// caught and turned into a result with ErrorMessage set, LatestVersion equal to
        /// currentVersion and IsUpdateAvailable false. A null or blank customUrl falls back to
        /// DefaultVersionUrl.
        /// </summary>
        public static async Task<UpdateInfo> CheckForUpdatesAsync(string currentVersion, string? customUrl = null)
        {
            string url = string.IsNullOrWhiteSpace(customUrl) ? DefaultVersionUrl : customUrl;
            var info = new UpdateInfo
            {
                CurrentVersion = currentVersion,
                LatestVersion = currentVersion,
                WebsiteUrl = DefaultWebsite
            };

            try
            {
                using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                // A currentVersion that ParseAdd rejects throws here and is reported like any
                // other failure.
                request.Headers.UserAgent.ParseAdd($"FreeCommander/{currentVersion} (Windows x64)");

                using var resp = await HttpClient.SendAsync(request);
                resp.EnsureSuccessStatusCode();

                string body = await resp.Content.ReadAsStringAsync();
                using var doc = System.Text.Json.JsonDocument.Parse(body);
                var root = doc.RootElement;

                // Each field accepts a camelCase or snake_case key, and camelCase wins when both
                // exist. A JSON null keeps the earlier value because GetString returns null, but a
                // non-string value throws and sends the whole check to the catch.
                if (root.TryGetProperty("version", out var verElem) || root.TryGetProperty("latest_version", out verElem))
                {
                    info.LatestVersion = verElem.GetString() ?? currentVersion;
                }
                if (root.TryGetProperty("releaseDate", out var relElem) || root.TryGetProperty("release_date", out relElem))
                {
                    info.ReleaseDate = relElem.GetString() ?? DateTime.Now.ToString("yyyy-MM-dd");
                }
                if (root.TryGetProperty("downloadUrl", out var dlElem) || root.TryGetProperty("download_url", out dlElem))
                {
                    info.DownloadUrl = dlElem.GetString() ?? info.DownloadUrl;
                }
                if (root.TryGetProperty("portableUrl", out var pUrlElem) || root.TryGetProperty("portable_url", out pUrlElem))
                {
                    info.PortableUrl = pUrlElem.GetString() ?? info.PortableUrl;
                }
                if (root.TryGetProperty("websiteUrl", out var webElem) || root.TryGetProperty("website_url", out webElem))
                {
                    info.WebsiteUrl = webElem.GetString() ?? info.WebsiteUrl;
                }
                // Only an array is read; null and blank entries are skipped, and a non-string
                // entry throws.
                if (root.TryGetProperty("changelog", out var changeElem) && changeElem.ValueKind == System.Text.Json.JsonValueKind.Array)
                {
                    foreach (var item in changeElem.EnumerateArray())
                    {
                        string line = item.GetString() ?? "";
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            info.Changelog.Add(line);
                        }
                    }
                }
                // The hashes have no snake_case alias and stay null when their keys are absent.
                if (root.TryGetProperty("setupSha256", out var sh)) info.SetupSha256 = sh.GetString();
                if (root.TryGetProperty("portableSha256", out var ph)) info.PortableSha256 = ph.GetString();

                // System.Version needs two to four numeric parts, so "1.4" and "1.4.0" pass, while
                // "v1.4" or "1.4.0-beta" throw and end up in the catch.
                if (!Version.TryParse(info.LatestVersion, out _))
                {
                    throw new FormatException("Versiune invalidă în răspunsul serverului.");
                }

                info.IsUpdateAvailable = IsNewerVersion(currentVersion, info.LatestVersion);
            }
            catch (Exception ex)
            {
                info.ErrorMessage = $"Verificarea nu a reușit: {ex.Message}";
                info.LatestVersion = currentVersion;
                info.IsUpdateAvailable = false;
                info.Changelog = new List<string>
                {
                    "Nu s-a putut contacta serverul de actualizare sau aveți deja ultima versiune.",
                    "Puteți vizita oricând https://www.vendor.example pentru noutăți și descărcări."
                };
            }

            return info;
        }

        /// <summary>
        /// Returns false if either string fails to parse. Missing parts rank lower, so "1.3"
        /// against "1.3.0" counts as newer, and "1.3.7" against "1.4.0" returns true.
        /// </summary>
        public static bool IsNewerVersion(string currentVersionStr, string latestVersionStr)
        {
            if (Version.TryParse(currentVersionStr, out var current) && 
                Version.TryParse(latestVersionStr, out var latest))
            {
                return latest > current;
            }
            return false;
        }
    }

    /// <summary>
    /// Defaults apply for fields the server omits; ReleaseDate defaults to the local date at
    /// construction, in yyyy-MM-dd form.
    /// </summary>
    public class UpdateInfo
    {
        public string LatestVersion { get; set; } = FreeCommander.Core.AppConstants.Version;
        public string CurrentVersion { get; set; } = FreeCommander.Core.AppConstants.Version;
        public string ReleaseDate { get; set; } = DateTime.Now.ToString("yyyy-MM-dd");
        public string DownloadUrl { get; set; } = "https://vendor.example/FreeCommander_Setup_v1.3.7.exe";
        public string PortableUrl { get; set; } = "https://vendor.example/FreeCommander-Portable-v1.3.7.zip";
        public string WebsiteUrl { get; set; } = "https://vendor.example/freecommander";
        public List<string> Changelog { get; set; } = new();
        public string? ErrorMessage { get; set; }
        public string? SetupSha256 { get; set; }
        public string? PortableSha256 { get; set; }
        public bool IsUpdateAvailable { get; set; }
    }
}

namespace FreeCommander.Core.Services
{
    public class FileSystemService : IFileSystemService
    {
        /// <summary>
        /// Only MoveToRecycleBin calls this shell function; the constants below are its delete
        /// function code and flag bits.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        private const uint FO_DELETE = 0x00000003;
        private const ushort FOF_ALLOWUNDO = 0x0040;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_SILENT = 0x0004;

        /// <summary>
        /// Field order and Unicode marshalling must match the native structure; reordering the
        /// fields would corrupt the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Label and sizes are read only for ready drives, and a drive that throws while they are
        /// read keeps its defaults. If enumerating drives fails, a single ready C:\ entry is added
        /// after any drives already listed.
        /// </summary>
        public List<DriveModel> GetDrives()
        {
            var drives = new List<DriveModel>();
            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    var model = new DriveModel
                    {
                        Name = drive.Name,
                        RootDirectory = drive.RootDirectory.FullName,
                        DriveType = drive.DriveType,
                        IsReady = drive.IsReady
                    };

                    if (drive.IsReady)
                    {
                        try
                        {
                            model.VolumeLabel = drive.VolumeLabel;
                            model.TotalSize = drive.TotalSize;
                            model.TotalFreeSpace = drive.TotalFreeSpace;
                        }
                        catch { }
                    }
                    drives.Add(model);
                }
            }
            catch
            {
                drives.Add(new DriveModel { Name = "C:\\", RootDirectory = "C:\\", IsReady = true });
            }
            return drives;
        }

        /// <summary>
        /// Runs on a pool thread and returns an empty list for a blank or missing path. The result
        /// holds a ".." entry when the path has a parent, then folders, then files, in enumeration
        /// order. When showHidden is false, items with the Hidden attribute or a leading '.' are
        /// left out. Cancellation or an enumeration error ends that phase early and keeps the items
        /// already added.
        /// </summary>
        public async Task<List<FileSystemItem>> GetDirectoryContentsAsync(string path, bool showHidden = true, System.Threading.CancellationToken cancellationToken = default)
        {
            return await System.Threading.Tasks.Task.Run(() =>
            {
                var items = new List<FileSystemItem>();

                if (string.IsNullOrWhiteSpace(path) || !System.IO.Directory.Exists(path))
                {
                    return items;
                }

                // Adaugă întotdeauna intrarea ".." (Un Nivel Sus) dacă nu suntem la rădăcina sistemului
                if (System.IO.Directory.GetParent(path) != null)
                {
                    items.Add(FileSystemItem.CreateParent(path));
                }

                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(path);

                // 1. Încărcăm mai întâi folderele în totalul lor
                try
                {
                    foreach (var dir in dirInfo.EnumerateDirectories())
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        if (showHidden || (!dir.Attributes.HasFlag(System.IO.FileAttributes.Hidden) && !dir.Name.StartsWith('.')))
                        {
                            items.Add(new FileSystemItem
                            {
                                Name = dir.Name,
                                FullPath = dir.FullName,
                                IsDirectory = true,
                                IsParentDirectory = false,
                                Extension = string.Empty,
                                SizeBytes = 0,
                                DateModified = dir.LastWriteTime,
                                DateCreated = dir.CreationTime,
                                Attributes = dir.Attributes
                            });
                        }
                    }
                }
                catch (UnauthorizedAccessException) { }
                catch (Exception) { }

                // 2. Încărcăm fișierele
                try
                {
                    foreach (var file in dirInfo.EnumerateFiles())
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        if (showHidden || (!file.Attributes.HasFlag(System.IO.FileAttributes.Hidden) && !file.Name.StartsWith('.')))
                        {
                            items.Add(new FileSystemItem
                            {
                                Name = file.Name,
                                FullPath = file.FullName,
                                IsDirectory = false,
                                IsParentDirectory = false,
                                Extension = file.Extension,
                                SizeBytes = file.Length,
                                DateModified = file.LastWriteTime,
                                DateCreated = file.CreationTime,
                                Attributes = file.Attributes
                            });
                        }
                    }
                }
                catch (UnauthorizedAccessException) { }
                catch (Exception) { }

                return items;
            }, cancellationToken);
        }

        /// <summary>
        /// Returns null for blank input and for drive roots. Trailing separators are trimmed, so
        /// C:\ becomes C:, which ends in ':' and yields null, while C:\Temp returns C:\. Any
        /// trimmed path of two characters or fewer, such as "/", also yields null.
        /// </summary>
        public string GetParentDirectory(string currentPath)
        {
            if (string.IsNullOrWhiteSpace(currentPath))
                return null!;

            // Evită să urcăm dincolo de rădăcina sistemului (ex: de la C:\ să mergem la C:)
            string cleanPath = currentPath.TrimEnd('\\', '/');
            if (cleanPath.Length <= 3 && (cleanPath.EndsWith(':') || cleanPath.Length <= 2))
                return null!;

            return System.IO.Directory.GetParent(cleanPath)?.FullName!;
        }

        public bool DirectoryExists(string path) => System.IO.Directory.Exists(path);

        public bool FileExists(string path) => System.IO.File.Exists(path);


        /// <summary>
        /// Walks the tree with an explicit stack instead of recursion, adding file lengths and
        /// reporting the running total after each file. Folders flagged as reparse points, such as
        /// junctions and links, are not entered, so a link back to an ancestor cannot loop. A
        /// missing directory gives 0, and cancellation during the walk returns the partial total.
        /// </summary>
        public async Task<long> CalculateDirectorySizeBytesAsync(string directoryPath, IProgress<long>? progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            return await System.Threading.Tasks.Task.Run(() => 
            {
                long total = 0L;
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    return total;
                }

                var stack = new Stack<string>();
                stack.Push(directoryPath);

                while (stack.Count > 0)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    string current = stack.Pop();
                    try
                    {
                        var di = new System.IO.DirectoryInfo(current);
                        // If a folder fails partway, the files already counted stay in the total,
                        // its subfolders are not queued, and the walk continues with the stack.
                        foreach (var f in di.EnumerateFiles())
                        {
                            if (cancellationToken.IsCancellationRequested)
                                break;
                            total += f.Length;
                            progress?.Report(total);
                        }

                        foreach (var d in di.EnumerateDirectories())
                        {
                            if (cancellationToken.IsCancellationRequested)
                                break;

                            if (!d.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint))
                            {
                                stack.Push(d.FullName);
                            }
                        }
                    }
                    catch { }
                }
                return total;
            }, cancellationToken);
        }

        /// <summary>
        /// Creates any missing parents and succeeds if the folder already exists. On failure
        /// errorMessage holds the exception text; otherwise it is null.
        /// </summary>
        public bool CreateDirectory(string path, out string errorMessage)
        {
            errorMessage = null!;
            try
            {
                System.IO.Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Renames within the same parent folder and checks for a folder before a file. newFullPath
        /// is set before the move, so it is filled in even when the move throws. Neither Move
        /// overload overwrites, so an existing target makes the call fail.
        /// </summary>
        public bool RenameItem(string oldPath, string newName, out string newFullPath, out string errorMessage)
        {
            newFullPath = null!;
            errorMessage = null!;
            try
            {
                string parent = System.IO.Path.GetDirectoryName(oldPath)!;
                // GetDirectoryName returns null for a root such as C:\, which ends up here.
                if (string.IsNullOrEmpty(parent))
                {
                    errorMessage = "Cannot rename root path.";
                    return false;
                }

                newFullPath = System.IO.Path.Combine(parent, newName);

                if (System.IO.Directory.Exists(oldPath))
                {
                    System.IO.Directory.Move(oldPath, newFullPath);
                    return true;
                }
                else if (System.IO.File.Exists(oldPath))
                {
                    System.IO.File.Move(oldPath, newFullPath);
                    return true;
                }

                errorMessage = "Source item not found.";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true on success; otherwise errorMessage holds the reason. A permanent delete
        /// checks folders first and removes them recursively with all their contents.
        /// </summary>
        public bool DeleteItem(string path, bool sendToRecycleBin, out string errorMessage)
        {
            errorMessage = null!;
            try
            {
                if (sendToRecycleBin)
                {
                    // Where the shell's recycle bin exists (Windows), a failed or aborted move is
                    // reported and nothing is deleted; elsewhere there is no recycle bin and
                    // execution falls through to a permanent delete.
                    if (MoveToRecycleBin(path))
                    {
                        return true;
                    }
                    if (OperatingSystem.IsWindows())
                    {
                        errorMessage = "Could not move the item to the Recycle Bin.";
                        return false;
                    }
                }

                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                    return true;
                }
                else if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                    return true;
                }

                errorMessage = "Item not found.";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// FOF_ALLOWUNDO sends the delete to the Recycle Bin, the other flags suppress confirmation
        /// and progress UI, and hwnd stays zero. Success needs a zero result and no aborted
        /// operation; any exception, such as shell32 being unavailable, yields false.
        /// </summary>
        private static bool MoveToRecycleBin(string path)
        {
            try
            {
                var op = new SHFILEOPSTRUCT
                {
                    wFunc = FO_DELETE,
                    pFrom = path + "\0\0",
                    fFlags = (ushort)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT)
                };
                int result = SHFileOperation(ref op);
                return result == 0 && !op.fAnyOperationsAborted;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Pairs a byte total with a count of skipped entries.
    /// </summary>
    public record FolderSizeResult(
        long Bytes,
        int SkippedEntries);
}
