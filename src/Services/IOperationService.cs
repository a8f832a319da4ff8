using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services
{
    /// <summary>
    /// Batch copy and move into one target folder with collision handling.
    /// </summary>
    public interface IOperationService
    {
        /// <summary>
        /// defaultResolution settles name clashes; collisionCallback receives two paths and returns
        /// a resolution, and is asked only when the default is Ask.
        /// </summary>
        Task CopyItemsAsync(
            IEnumerable<string> sourcePaths,
            string targetDirectory,
            CollisionResolution defaultResolution,
            IProgress<OperationProgressInfo>? progress,
            Func<string, string, CollisionResolution>? collisionCallback,
            CancellationToken cancellationToken);

        Task MoveItemsAsync(
            IEnumerable<string> sourcePaths,
            string targetDirectory,
            CollisionResolution defaultResolution,
            IProgress<OperationProgressInfo>? progress,
            Func<string, string, CollisionResolution>? collisionCallback,
            CancellationToken cancellationToken);
    }
}
