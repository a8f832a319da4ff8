using System;
using System.Collections.Generic;
using System.IO;

namespace FreeCommander.Core.Tests;

/// <summary>
/// Gives each test a fresh folder of its own and removes it afterwards.
/// </summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N"))).FullName;

    protected string Write(string relativePath, string content, DateTime? time = null)
    {
        string path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        if (time != null) File.SetLastWriteTimeUtc(path, time.Value);
        return path;
    }

    public virtual void Dispose() => Directory.Delete(Root, true);
}

/// <summary>
/// Keeps every report, in order, on the reporting thread.
/// </summary>
public sealed class Collect<T> : IProgress<T>
{
    public readonly List<T> Reports = new();
    public void Report(T value) => Reports.Add(value);
}
