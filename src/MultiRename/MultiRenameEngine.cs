/*
 * Renames many files and folders in two steps. GeneratePreview computes each new name by expanding
 * pattern tokens for the name and extension, then applying an optional find and replace and a case
 * change, and it marks names that collide with each other or with existing entries. ApplyRename
 * then moves each item that is neither marked nor unchanged. Nothing on disk changes until
 * ApplyRename runs, so a preview made earlier may no longer match the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FreeCommander.Core.MultiRename
{
    public class MultiRenameEngine
    {
        /// <summary>
        /// Generates a preview of renaming results for a set of files and a rename rule.
        /// </summary>
        public static List<RenamePreviewItem> GeneratePreview(IEnumerable<string> filePaths, MultiRenameRule rule)
        {
            var list = new List<RenamePreviewItem>();

            // The counter advances by CounterStep only for paths that exist, so skipped paths
            // leave no gap; with start 1 and step 2, three existing files get 1, 3 and 5.
            int currentCounter = rule.CounterStart;
            HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var fullPath in filePaths)
            {
                if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
                    continue;

                string itemName = Path.GetFileName(fullPath);
                string nameWithoutExt = Path.GetFileNameWithoutExtension(fullPath);
                string extWithoutDot = Path.GetExtension(fullPath).TrimStart('.');
                string folderPath = Path.GetDirectoryName(fullPath)!;

                // If the last write time cannot be read, the date tokens use the current time
                // instead.
                DateTime dt = DateTime.Now;
                try
                {
                    dt = File.GetLastWriteTime(fullPath);
                }
                catch { }

                // Apply tokens to Name
                string newNameWithoutExt = ReplaceTokens(rule.NamePattern, nameWithoutExt, extWithoutDot, currentCounter, rule.CounterDigits, dt);
                // Apply tokens to Extension
                string newExtWithoutDot = ReplaceTokens(rule.ExtensionPattern, nameWithoutExt, extWithoutDot, currentCounter, rule.CounterDigits, dt);

                // Apply Find & Replace to Name and Extension
                if (!string.IsNullOrEmpty(rule.FindText))
                {
                    // Find and replace runs on the name and the extension separately, so a match
                    // cannot span the dot.
                    newNameWithoutExt = ApplyFindReplace(newNameWithoutExt, rule);
                    newExtWithoutDot = ApplyFindReplace(newExtWithoutDot, rule);
                }

                // Apply Case Transformation
                newNameWithoutExt = ApplyCase(newNameWithoutExt, rule.CaseOption);
                newExtWithoutDot = ApplyCase(newExtWithoutDot, rule.CaseOption);

                // An empty ExtensionPattern gives an empty extension, and a whitespace-only one
                // counts as none, so the new name then has no dot.
                string newItemName = string.IsNullOrWhiteSpace(newExtWithoutDot)
                    ? newNameWithoutExt
                    : $"{newNameWithoutExt}.{newExtWithoutDot}";

                string newFullPath = Path.Combine(folderPath ?? string.Empty, newItemName);

                var item = new RenamePreviewItem
                {
                    OriginalFullPath = fullPath,
                    OriginalName = itemName,
                    NewName = newItemName,
                    NewFullPath = newFullPath
                };

                // Conflict detection
                if (usedNames.Contains(newFullPath) || ((File.Exists(newFullPath) || Directory.Exists(newFullPath)) && !newFullPath.Equals(fullPath, StringComparison.OrdinalIgnoreCase)))
                {
                    // A target already claimed by an earlier item conflicts, compared ignoring
                    // case. An existing entry conflicts unless it is the item itself, so changing
                    // only the case of an item's own name passes.
                    item.HasConflict = true;
                    item.ErrorMessage = "Destination name already exists or collides.";
                }

                // Targets are recorded even when they conflict, so a third item with the same
                // target is marked too.
                usedNames.Add(newFullPath);
                list.Add(item);
                currentCounter += rule.CounterStep;
            }

            return list;
        }

        /// <summary>
        /// Executes renaming based on a pre-validated preview items list.
        /// </summary>
        public static (int success, int failed, List<string> errors) ApplyRename(List<RenamePreviewItem> items)
        {
            int success = 0;
            int failed = 0;
            var errors = new List<string>();

            foreach (var item in items)
            {
                // Conflicting and unchanged items are skipped and counted as neither success nor
                // failure. A change of letter case alone is a rename.
                if (item.HasConflict || item.OriginalFullPath.Equals(item.NewFullPath, StringComparison.Ordinal))
                    continue;

                try
                {
                    // An item that is by now neither a file nor a folder is passed over and
                    // counted nowhere, and a failed move is recorded while the loop goes on.
                    if (File.Exists(item.OriginalFullPath))
                    {
                        File.Move(item.OriginalFullPath, item.NewFullPath);
                        success++;
                    }
                    else if (Directory.Exists(item.OriginalFullPath))
                    {
                        Directory.Move(item.OriginalFullPath, item.NewFullPath);
                        success++;
                    }
                }
                catch (Exception ex)
                {
                    failed++;
                    errors.Add($"{item.OriginalName} -> {item.NewName}: {ex.Message}");
                }
            }

            return (success, failed, errors);
        }

        private static string ReplaceTokens(string pattern, string nameWithoutExt, string ext, int counter, int digits, DateTime dt)
        {
            if (string.IsNullOrEmpty(pattern))
                return string.Empty;

            // The counter is padded with zeros to at least one digit, so 7 becomes "007" with 3
            // digits and "7" with 0 digits.
            string formattedCounter = counter.ToString(new string('0', Math.Max(1, digits)));

            // Tokens are replaced in this order, ignoring case except for [M] (month), which must
            // leave the minute token [m] alone. "[N]_[C]" with name "photo", counter 7 and 3
            // digits gives "photo_007".
            return pattern
                .Replace("[N]", nameWithoutExt, StringComparison.OrdinalIgnoreCase)
                .Replace("[E]", ext, StringComparison.OrdinalIgnoreCase)
                .Replace("[C]", formattedCounter, StringComparison.OrdinalIgnoreCase)
                .Replace("[Y]", dt.ToString("yyyy"), StringComparison.OrdinalIgnoreCase)
                .Replace("[M]", dt.ToString("MM"), StringComparison.Ordinal)
                .Replace("[D]", dt.ToString("dd"), StringComparison.OrdinalIgnoreCase)
                .Replace("[h]", dt.ToString("HH"), StringComparison.OrdinalIgnoreCase)
                .Replace("[m]", dt.ToString("mm"), StringComparison.OrdinalIgnoreCase)
                .Replace("[s]", dt.ToString("ss"), StringComparison.OrdinalIgnoreCase);
        }

        private static string ApplyFindReplace(string input, MultiRenameRule rule)
        {
            if (rule.UseRegex)
            {
                try
                {
                    var options = rule.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
                    // ReplaceText follows .NET regex substitution syntax, so $1 inserts the first
                    // captured group.
                    return Regex.Replace(input, rule.FindText, rule.ReplaceText, options);
                }
                catch
                {
                    return input; // fallback on error
                }
            }
            else
            {
                var comparison = rule.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                // The caller reaches this only with a non-empty FindText, which string.Replace
                // requires.
                return input.Replace(rule.FindText, rule.ReplaceText, comparison);
            }
        }

        private static string ApplyCase(string input, CaseTransformation transformation)
        {
            switch (transformation)
            {
                case CaseTransformation.Uppercase:
                    return input.ToUpperInvariant();
                case CaseTransformation.Lowercase:
                    return input.ToLowerInvariant();
                // Lowering the text first lets ToTitleCase capitalize words written in all
                // capitals, which it would otherwise leave as they are; the current culture
                // decides the casing rules.
                case CaseTransformation.TitleCase:
                    // Titlecase for each word separated by spaces
                    return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input.ToLowerInvariant());
                case CaseTransformation.FirstLetterUpper:
                    // Only the first character changes, using the current culture, and the rest
                    // keeps its case.
                    return input.Length == 0 ? input : char.ToUpper(input[0]) + input.Substring(1);
                default:
                    return input;
            }
        }
    }
}
