using System;
using FreeCommander.Core.Models;
using FreeCommander.Core.Services;

// Lists a folder as a pane shows it, then prints the folder's total size.
string folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;

var fileSystem = new FileSystemService();
foreach (var item in await fileSystem.GetDirectoryContentsAsync(folder))
{
    Console.WriteLine($"{item.Name,-30} {item.FormattedSize,24} {item.FormattedDate,19} {item.AttributesString}");
}

var total = await FolderSizeService.CalculateAsync(folder);
Console.WriteLine($"Total: {FileSystemItem.FormatBytes(total.Bytes)}");
