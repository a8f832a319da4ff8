/*
 * Plugin contracts: every plugin exposes descriptive text and an Initialize hook, and lister
 * plugins add a per-file check and a plain-text preview.
 */
namespace FreeCommander.Core.Plugins
{
    public interface IPlugin
    {
        string Name { get; }
        string Author { get; }
        string Version { get; }
        string Description { get; }
        void Initialize();
    }

    public interface IListerPlugin : IPlugin
    {
        bool CanHandle(string filePath);
        /// <summary>
        /// The preview is capped at maxBytes, which defaults to 65536 bytes (64 KiB).
        /// </summary>
        string GetPlainTextPreview(string filePath, int maxBytes = 65536);
    }
}
