/*
 * Keeps FTP connection bookmarks as a JSON list in a file under the user's application data
 * folder. LoadConnections reads and deserializes that list; when it finds nothing usable, it
 * builds two sample connections and writes them out only if the file does not exist yet. Each
 * FtpConnectionModel stores its password only in encrypted form. SetPassword fills both the plain
 * and the encrypted field, while GetPassword decrypts on first use and keeps the result in memory.
 * SaveConnections serializes the whole list and overwrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FreeCommander.Core.FTP
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class FtpConnectionModel
    {
        /// <summary>
        /// Each new instance gets a random GUID string, and loaded entries keep their stored Id
        /// because the deserializer overwrites this default.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string SessionName { get; set; } = "Noua Conexiune";
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; } = 21;
        public string Username { get; set; } = "anonymous";
        public string EncryptedPassword { get; set; } = string.Empty;
        /// <summary>
        /// The serializer skips this property, so after loading it is empty and only
        /// EncryptedPassword carries the secret.
        /// </summary>
        [JsonIgnore]
        public string PlainPassword { get; set; } = string.Empty;
        public string RemoteDirectory { get; set; } = "/";
        public bool PassiveMode { get; set; } = true;
        public bool UseSsl { get; set; } = false;
        public bool AnonymousLogin { get; set; } = false;
        public DateTime LastConnected { get; set; } = DateTime.MinValue;
        
        public void SetPassword(string plainPassword)
        {
            PlainPassword = plainPassword;
            EncryptedPassword = SecureCredentialManager.EncryptSecret(plainPassword);
        }
        
        /// <summary>
        /// Returns the cached plain value when there is one; otherwise it decrypts the stored value
        /// and caches it, so later calls skip decryption. If the decrypted value is empty, the
        /// check fails each time, so every call decrypts again.
        /// </summary>
        public string GetPassword()
        {
            if (!string.IsNullOrEmpty(PlainPassword))
                return PlainPassword;
                
            var decrypted = SecureCredentialManager.DecryptSecret(EncryptedPassword);
            PlainPassword = decrypted;
            return decrypted;
        }
        
        public override string ToString()
        {
            return $"{SessionName} ({Host}:{Port})";
        }
    }

    public class FtpBookmarksManager
    {
        /// <summary>
        /// The folder and file path are fixed once per process, from the roaming application data
        /// folder.
        /// </summary>
        private static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FreeCommander");
        private static readonly string FilePath = Path.Combine(Folder, "ftp_connections.json");

        public static List<FtpConnectionModel> LoadConnections()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var json = File.ReadAllText(FilePath);
                    var list = JsonSerializer.Deserialize<List<FtpConnectionModel>>(json);
                    // A missing, unreadable, malformed or empty file falls through to the defaults
                    // below. The defaults are saved only when there is no file, so one that could
                    // not be read is kept.
                    if (list != null && list.Count > 0)
                        return list;
                }
            }
            catch { }

            // Default bookmarks
            var defaultConn = new FtpConnectionModel
            {
                SessionName = "example-site.example (Server Principal)",
                Host = "192.168.1.111",
                Port = 21,
                Username = "ftpuser",
                AnonymousLogin = false,
                RemoteDirectory = "/public_html",
                PassiveMode = true
            };
            // Goes through SetPassword so the sample entry is stored encrypted, like any user
            // entry.
            defaultConn.SetPassword("YOUR_FTP_PASSWORD");

            var defaultList = new List<FtpConnectionModel> { defaultConn };
            
            // Add another sample FTP
            defaultList.Add(new FtpConnectionModel
            {
                SessionName = "Debian Public Mirror (Demo)",
                Host = "ftp.debian.org",
                Port = 21,
                Username = "anonymous",
                AnonymousLogin = true,
                RemoteDirectory = "/debian",
                PassiveMode = true
            });

            if (!File.Exists(FilePath))
                SaveConnections(defaultList);
            return defaultList;
        }

        public static bool SaveConnections(List<FtpConnectionModel> connections)
        {
            try
            {
                // Creates the folder on the first save and does nothing if it already exists.
                Directory.CreateDirectory(Folder);
                var json = JsonSerializer.Serialize(connections, new JsonSerializerOptions { WriteIndented = true });
                // Any write or serialization error gives false, so the caller knows saving failed.
                File.WriteAllText(FilePath, json);
                return true;
            }
            catch { return false; }
        }
    }
}
