/*
 * Hashes a file's contents into a lowercase hex string using CRC-32, MD5, SHA-1 or SHA-256, and
 * compares two files byte for byte. Both methods run on a thread-pool task and stream the files
 * through 128 KiB buffers with async reads, so memory use does not grow with file size. Both pass
 * the cancellation token to every read.
 */
using System;
using System.Buffers;
using System.IO;
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace FreeCommander.Core.Services;

public class HashService : IHashService
{
    private const int BufferSize = 128 * 1024;

    public async Task<string> ComputeFileHashAsync(string filePath, HashAlgorithmType algorithm, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        return await Task.Run(async () =>
        {
            var info = new FileInfo(filePath);
            // Length is read once, before the stream opens, and progress is reported as a
            // percentage of it. For a 262,144-byte file, the first 131,072-byte read reports 50.0.
            // An empty file reports no progress at all; the totalBytes > 0 guard skips the
            // division.
            long totalBytes = info.Length;
            long readBytes = 0;

            byte[] buffer = new byte[BufferSize];
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);

            // CRC32 is not a HashAlgorithm subclass, so it gets its own loop using Append and
            // GetCurrentHashAsUInt32, printed most significant byte first as CRC-32 is written.
            if (algorithm == HashAlgorithmType.Crc32)
            {
                var crc = new Crc32();
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    crc.Append(buffer.AsSpan(0, read));
                    readBytes += read;
                    if (totalBytes > 0)
                    {
                        progress?.Report((double)readBytes / totalBytes * 100.0);
                    }
                }
                return crc.GetCurrentHashAsUInt32().ToString("x8");
            }
            else
            {
                using HashAlgorithm hasher = algorithm switch
                {
                    HashAlgorithmType.Md5 => MD5.Create(),
                    HashAlgorithmType.Sha1 => SHA1.Create(),
                    _ => SHA256.Create()
                };

                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    hasher.TransformBlock(buffer, 0, read, null, 0);
                    readBytes += read;
                    if (totalBytes > 0)
                    {
                        progress?.Report((double)readBytes / totalBytes * 100.0);
                    }
                }

                // Passing an empty final block finishes the digest without adding data. Hash is
                // filled only after this call, which is why it is read on the next line.
                hasher.TransformFinalBlock(buffer, 0, 0);
                return Convert.ToHexString(hasher.Hash ?? Array.Empty<byte>()).ToLowerInvariant();
            }
        }, cancellationToken);
    }

    public async Task<bool> CompareFileContentsAsync(string file1, string file2, CancellationToken cancellationToken = default)
    {
        return await Task.Run(async () =>
        {
            var info1 = new FileInfo(file1);
            var info2 = new FileInfo(file2);

            // If either file is missing, the result is false rather than an exception, even when
            // both are missing.
            if (!info1.Exists || !info2.Exists)
            {
                return false;
            }

            if (info1.Length != info2.Length)
            {
                return false;
            }

            // Two files whose lengths are both zero count as equal without opening either one.
            if (info1.Length == 0)
            {
                return true;
            }

            byte[] buffer1 = new byte[BufferSize];
            byte[] buffer2 = new byte[BufferSize];

            using var stream1 = new FileStream(file1, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
            using var stream2 = new FileStream(file2, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);

            int read1;
            while ((read1 = await stream1.ReadAsync(buffer1, 0, buffer1.Length, cancellationToken)) > 0)
            {
                int read2 = await stream2.ReadAsync(buffer2, 0, buffer2.Length, cancellationToken);
                
                // Chunks match only when both reads return the same count and the same bytes. The
                // loop ends when a read from the first file returns 0.
                if (read1 != read2)
                {
                    return false;
                }

                if (!buffer1.AsSpan(0, read1).SequenceEqual(buffer2.AsSpan(0, read2)))
                {
                    return false;
                }
            }

            return true;
        }, cancellationToken);
    }
}
