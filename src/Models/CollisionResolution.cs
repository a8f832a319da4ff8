/*
 * Ways to settle a name clash when items are copied or moved into a target folder.
 */
namespace FreeCommander.Core.Models
{
    public enum CollisionResolution
    {
        Ask,
        Overwrite,
        OverwriteIfNewer,
        Skip,
        AutoRename
    }
}
