/*
 * Models one browser tab with back and forward history. History is the list of visited paths and
 * HistoryIndex points at the current one, with CurrentPath and Title following it. NavigateTo
 * appends or trims entries, while GoBack and GoForward only move the index.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FreeCommander.Core.Models
{
    public class TabModel
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; } = string.Empty;
        public string CurrentPath { get; set; } = string.Empty;
        
        // Backward / Forward navigation stack
        public List<string> History { get; set; } = new();
        /// <summary>
        /// An index of -1 with an empty History means there is no position yet, and CreateDefault
        /// starts at 0 with one entry.
        /// </summary>
        public int HistoryIndex { get; set; } = -1;

        public bool CanGoBack => HistoryIndex > 0;
        public bool CanGoForward => HistoryIndex < History.Count - 1;

        public static TabModel CreateDefault(string initialPath)
        {
            string title = string.Empty;
            try
            {
                var dirInfo = new DirectoryInfo(initialPath);
                title = string.IsNullOrEmpty(dirInfo.Name) ? initialPath : dirInfo.Name;
            }
            catch
            {
                title = initialPath;
            }

            return new TabModel
            {
                Title = title,
                CurrentPath = initialPath,
                History = new List<string> { initialPath },
                HistoryIndex = 0
            };
        }

        public void NavigateTo(string newPath)
        {
            // Avoid navigating to same history position if path hasn't changed
            if (HistoryIndex >= 0 && HistoryIndex < History.Count && History[HistoryIndex].Equals(newPath, StringComparison.OrdinalIgnoreCase))
            {
                // When the path matches the current entry, ignoring case, no entry is added, but
                // CurrentPath still takes the new spelling.
                CurrentPath = newPath;
                UpdateTitle();
                return;
            }

            // Remove all forward entries if we navigate from a back position
            if (HistoryIndex < History.Count - 1)
            {
                // With History [A, B, C] at index 0, going to D drops B and C, leaving [A, D] at
                // index 1.
                History.RemoveRange(HistoryIndex + 1, History.Count - (HistoryIndex + 1));
            }

            History.Add(newPath);
            HistoryIndex = History.Count - 1;
            CurrentPath = newPath;
            UpdateTitle();
        }

        /// <summary>
        /// Returns null at the start of history without changing anything, and otherwise returns
        /// the path that is now current; GoForward does the same at the end.
        /// </summary>
        public string? GoBack()
        {
            if (!CanGoBack) return null;
            HistoryIndex--;
            CurrentPath = History[HistoryIndex];
            UpdateTitle();
            return CurrentPath;
        }

        public string? GoForward()
        {
            if (!CanGoForward) return null;
            HistoryIndex++;
            CurrentPath = History[HistoryIndex];
            UpdateTitle();
            return CurrentPath;
        }

        /// <summary>
        /// Uses the last path segment as the title, and falls back to the full path when that name
        /// is empty or DirectoryInfo rejects the path.
        /// </summary>
        private void UpdateTitle()
        {
            try
            {
                var dirInfo = new DirectoryInfo(CurrentPath);
                Title = string.IsNullOrEmpty(dirInfo.Name) ? CurrentPath : dirInfo.Name;
            }
            catch
            {
                Title = CurrentPath;
            }
        }
    }
}
