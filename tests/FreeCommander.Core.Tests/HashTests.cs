/*
 * Hashes the three-byte text "abc" with each algorithm and compares against the well-known
 * lowercase hex digests. It then checks that CompareFileContentsAsync reports equal files as true,
 * and false for both a one-byte difference and a length difference.
 */
using System.Threading.Tasks;
using FreeCommander.Core.Services;
using Xunit;

namespace FreeCommander.Core.Tests;

public class HashTests : TempFolder
{
    [Theory]
    [InlineData(HashAlgorithmType.Sha256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
    [InlineData(HashAlgorithmType.Md5, "900150983cd24fb0d6963f7d28e17f72")]
    [InlineData(HashAlgorithmType.Sha1, "a9993e364706816aba3e25717850c26c9cd0d89d")]
    [InlineData(HashAlgorithmType.Crc32, "352441c2")]
    public async Task ComputeFileHash_GivesTheKnownDigest(HashAlgorithmType algorithm, string expected)
    {
        Assert.Equal(expected, await new HashService().ComputeFileHashAsync(Write("abc.txt", "abc"), algorithm));
    }

    [Fact]
    public async Task CompareFileContents_TellsEqualFromDifferent()
    {
        var service = new HashService();
        var a = Write("a", "same bytes");

        Assert.True(await service.CompareFileContentsAsync(a, Write("b", "same bytes")));
        // Same length with one byte changed must still compare unequal.
        Assert.False(await service.CompareFileContentsAsync(a, Write("c", "same bytez")));
        // A different length must compare unequal as well.
        Assert.False(await service.CompareFileContentsAsync(a, Write("d", "longer bytes")));
    }
}
