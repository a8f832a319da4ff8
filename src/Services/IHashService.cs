/*
 * Contract for file checksums with one of four algorithms and fractional progress, plus a direct
 * content comparison of two files, which DirectoryCompareService uses when comparing by hash.
 */
using System;
using System.IO.Hashing;
using System.Threading;
using System.Threading.Tasks;
using FreeCommander.Core.Models;

namespace FreeCommander.Core.Services
{
    public enum HashAlgorithmType
    {
        Sha256,
        Md5,
        Sha1,
        Crc32
    }

    public interface IHashService
    {
        Task<string> ComputeFileHashAsync(
            string filePath,
            HashAlgorithmType algorithm,
            IProgress<double>? progress = null,
            CancellationToken cancellationToken = default);

        Task<bool> CompareFileContentsAsync(
            string file1,
            string file2,
            CancellationToken cancellationToken = default);
    }
}
