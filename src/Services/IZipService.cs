/*
 * Contract for building a zip from a list of paths at a chosen compression level, with a
 * deleteOriginalsAfter flag, and for extracting with an overwrite flag. Both report progress as
 * plain strings, which ZipArchiveService adapts.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services
{
    public interface IZipService
    {
        Task CreateZipAsync(List<string> sourcePaths, string destinationZipPath, CompressionLevel level, bool deleteOriginalsAfter, IProgress<string>? progress = null, CancellationToken cancellationToken = default);
        Task ExtractZipAsync(string zipFilePath, string destinationDirectory, bool overwrite, IProgress<string>? progress = null, CancellationToken cancellationToken = default);
    }
}
