/*
 * Delays and merges FileSystemWatcher notifications for a directory tree. Each raw event that
 * passes the filter and the exclusion list is stored under a key built from its change type and
 * path, so repeats of that key are dropped while the first one waits. A DispatcherTimer takes
 * entries whose deadline has passed, oldest deadline first, and queues them on the dispatcher.
 * There the filter and the exclusions are checked again before the matching public event is
 * raised. Renames stay in pendingRenames until they are raised, so UpdateFilter can replay them
 * into a new filter; filterLock guards the filter and that set.
 */
namespace Metatogger.Business;

using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Threading;

internal sealed class DelayedFileSystemWatcher : IDisposable
{
    /// <summary>
    /// With a 500 ms tick, an event is raised between about 1000 and 1500 ms after the first
    /// notification for its key.
    /// </summary>
    private const int FileSystemEventTimeout = 1000;   // the duration in ms of the time window for collecting consecutive identical fs events
    private const int WaitingTimeBeforeRaisingEvents = 500; // waiting time in ms before raising fs events
    private readonly DispatcherTimer timer;
    private readonly FileSystemWatcher watcher;
    /// <summary>
    /// Keys compare case-sensitively, so the same path in a different case gets its own entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, TimeoutFileSystemEvent> delayedEvents = new(StringComparer.Ordinal);
    private Func<FileSystemEventArgs, bool> eventFilter;
    private readonly Lock filterLock = new();
    private readonly HashSet<RenamedEventArgs> pendingRenames = [];
    private bool disposed;

    /// <summary>
    /// Static, so every instance shares it; used as a case-insensitive set, and the values are
    /// always null.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object?> exclusionList = new(StringComparer.OrdinalIgnoreCase);

    public event FileSystemEventHandler? Changed;
    public event FileSystemEventHandler? Created;
    public event FileSystemEventHandler? Deleted;
    public event RenamedEventHandler? Renamed;

    public string Path { get => watcher.Path; }
    /// <summary>
    /// Reads false after Dispose, so callbacks already queued on the dispatcher do nothing.
    /// </summary>
    public bool IsWatching { get => !this.disposed && watcher.EnableRaisingEvents; }

    public static void AddExclusion(string path) => exclusionList.TryAdd(path, null);
    public static void RemoveExclusion(string path) => exclusionList.TryRemove(path, out _);
    public static bool IsExcluded(string path) => exclusionList.ContainsKey(path);

    public static Func<FileSystemEventArgs, bool> CreateFilter(IEnumerable<string> filePaths, string coverFilename)
    {
        HashSet<string> files = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> folders = new(StringComparer.OrdinalIgnoreCase);
        ConcurrentDictionary<string, bool> renamedPaths = new(StringComparer.OrdinalIgnoreCase);

        // build paths of interest
        foreach (var filePath in filePaths)
        {
            files.Add(filePath);

            // include directories
            string? dirPath = System.IO.Path.GetDirectoryName(filePath);
            // Adds the cover file next to each file, so changes to it also match.
            if (dirPath != null && coverFilename != null)
            {
                // include companion files
                files.Add(System.IO.Path.Combine(dirPath, coverFilename));
            }
            // Walks up the ancestors and stops at the first folder already present, since its own
            // ancestors were added with it. For example, C:\a\b\x.mp3 adds C:\a\b, C:\a and C:\; a
            // later C:\a\c\y.mp3 adds C:\a\c and then stops at C:\a.
            while (dirPath != null && folders.Add(System.IO.Path.TrimEndingDirectorySeparator(dirPath)))
            {
                dirPath = System.IO.Path.GetDirectoryName(dirPath);
            }
        }

        return e =>
        {
            // use paths of interest & capture renames
            bool matched = IsMatch(e.FullPath, e.ChangeType)
                || (e is RenamedEventArgs renamedArgs && IsMatch(renamedArgs.OldFullPath, e.ChangeType));
            // A rename that changes only letter case needs no tracking, because every lookup set
            // ignores case.
            if (matched
                && e is RenamedEventArgs renamed
                && !string.Equals(renamed.OldFullPath, renamed.FullPath, StringComparison.OrdinalIgnoreCase))
            {
                // check if old path is directly captured or was not captured by a previous rename operation
                if (files.Contains(renamed.OldFullPath) || renamedPaths.TryGetValue(renamed.OldFullPath, out bool wasFile) && wasFile)
                {
                    // The filter runs again on the same event in RaiseDelayedEvent and
                    // UpdateFilter; TryAdd keeps the first value, so running it again changes
                    // nothing.
                    renamedPaths.TryAdd(renamed.FullPath, true);
                }
                else if (folders.Contains(renamed.OldFullPath) || renamedPaths.ContainsKey(renamed.OldFullPath))
                {
                    // The trailing separator keeps a folder C:\a\bb from being taken as a child of
                    // C:\a\b.
                    string prefix = renamed.OldFullPath + System.IO.Path.DirectorySeparatorChar;
                    void EnrollRenamedPath(string path, bool file)
                    {
                        if (string.Equals(path, renamed.OldFullPath, StringComparison.OrdinalIgnoreCase)
                            || path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        {
                            // Moves the tail of the path onto the new name. For example, renaming
                            // C:\a\b to C:\a\z enrolls C:\a\z\x.mp3 as a file and C:\a\z as a
                            // folder.
                            renamedPaths.TryAdd(renamed.FullPath + path[renamed.OldFullPath.Length..], file);
                        }
                    }
                    foreach (var path in files)
                    {
                        EnrollRenamedPath(path, true);
                    }
                    foreach (var path in folders)
                    {
                        EnrollRenamedPath(path, false);
                    }
                    // Takes a snapshot first, so paths enrolled during this loop are not visited
                    // again.
                    foreach (var (path, file) in renamedPaths.ToArray())
                    {
                        EnrollRenamedPath(path, file);
                    }
                }
            }

            return matched;

            bool IsMatch(string path, WatcherChangeTypes changeType)
            {
                // Files match any change. Folders, and renamed paths that were folders, match only
                // structural changes, so a LastWrite Changed event on a directory is ignored.
                return files.Contains(path)
                    || (renamedPaths.TryGetValue(path, out bool file) && (file || changeType != WatcherChangeTypes.Changed))
                    || (changeType != WatcherChangeTypes.Changed && folders.Contains(System.IO.Path.TrimEndingDirectorySeparator(path)));
            }
        };
    }

    public DelayedFileSystemWatcher(string path, Func<FileSystemEventArgs, bool> eventFilter)
    {
        this.eventFilter = eventFilter;
        // DispatcherTimer binds to the dispatcher of the constructing thread, so Tick and the
        // raised events run on that thread.
        this.timer = new(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(WaitingTimeBeforeRaisingEvents) };
        this.timer.Tick += (s, e) =>
        {
            // retrieve all timed out events
            DateTime now = DateTime.UtcNow;
            // OrderBy reads all due entries before the loop starts. Queuing them in deadline order
            // keeps the raised events in arrival order.
            foreach (var kvp in this.delayedEvents.Where(kvp => now > kvp.Value.UtcTimeout).OrderBy(kvp => kvp.Value.UtcTimeout))
            {
                // Raises nothing when the entry has already been removed, for example by
                // StopWatching.
                if (this.delayedEvents.TryRemove(kvp.Key, out TimeoutFileSystemEvent? timeOutEvent))
                {
                    this.timer.Dispatcher.BeginInvoke(DispatcherPriority.Background, RaiseDelayedEvent, timeOutEvent);
                }
            }
        };

        this.watcher = new FileSystemWatcher(path);
        this.watcher.Changed += this.OnChanged;
        // Created and Deleted go to the same handler; the change type in the key keeps them apart
        // from Changed events on the same path.
        this.watcher.Created += this.OnChanged;
        this.watcher.Deleted += this.OnChanged;
        this.watcher.Renamed += this.OnRenamed;

        this.watcher.IncludeSubdirectories = true;
        this.watcher.NotifyFilter = NotifyFilters.FileName
            | NotifyFilters.DirectoryName
            | NotifyFilters.LastWrite
            ;
    }

    public void UpdateFilter(Func<FileSystemEventArgs, bool> filter)
    {
        lock (this.filterLock)
        {
            // catch up existing renames on old filter
            foreach (var e in this.pendingRenames) _ = filter(e);
            this.eventFilter = filter;
        }
    }

    public void StartWatching()
    {
        this.watcher.EnableRaisingEvents = true;
        this.timer.Start();
    }

    public void StopWatching()
    {
        if (this.disposed) return;
        this.watcher.EnableRaisingEvents = false;
        this.timer.Stop();
        lock (this.filterLock)
        {
            this.delayedEvents.Clear();
            this.pendingRenames.Clear();
        }
    }

    public void Dispose()
    {
        if (this.disposed) return;
        this.StopWatching();
        this.watcher.Dispose();
        // Set only after StopWatching, which returns early once disposed is true.
        this.disposed = true;
    }

    private void OnChanged(object source, FileSystemEventArgs e)
    {
        // Watcher callbacks run on pool threads. The lock stops them from calling the filter,
        // which changes its rename map, or touching pendingRenames at the same time.
        lock (this.filterLock)
        {
            if (!this.IsWatching || !this.eventFilter(e) || IsExcluded(e.FullPath)) return;
            this.delayedEvents.TryAdd($"{e.ChangeType}_{e.FullPath}", new(e, FileSystemEventTimeout));
        }
    }

    private void OnRenamed(object source, RenamedEventArgs e)
    {
        lock (this.filterLock)
        {
            if (!this.IsWatching || !this.eventFilter(e) || IsExcluded(e.OldFullPath) || IsExcluded(e.FullPath)) return;
            // The key uses the old path. pendingRenames grows only when the event is really
            // queued, so a dropped duplicate is never replayed.
            if (this.delayedEvents.TryAdd($"{e.ChangeType}_{e.OldFullPath}", new(e, FileSystemEventTimeout)))
            {
                pendingRenames.Add(e);
            }
        }
    }

    private void RaiseDelayedEvent(TimeoutFileSystemEvent delayedEvent)
    {
        FileSystemEventArgs e = delayedEvent.FileSystemEvent;
        try
        {
            lock (this.filterLock)
            {
                // Checked again because the filter, the exclusions or the watching state may have
                // changed during the delay.
                if (!this.IsWatching || !this.eventFilter(e) || IsExcluded(e.FullPath)
                    || e is RenamedEventArgs item && IsExcluded(item.OldFullPath))
                    return;
            }

            // Handlers run outside the lock, so watcher callbacks are not blocked while they run.
            if (e is RenamedEventArgs renamed)
            {
                this.Renamed?.Invoke(this, renamed);
                return;
            }

            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    this.Created?.Invoke(this, e);
                    break;
                case WatcherChangeTypes.Deleted:
                    this.Deleted?.Invoke(this, e);
                    break;
                case WatcherChangeTypes.Changed:
                    this.Changed?.Invoke(this, e);
                    break;
            }
        }
        finally
        {
            // Runs even when the event is dropped or a handler throws, so a raised rename never
            // stays pending.
            if (e is RenamedEventArgs renamed)
            {
                lock (this.filterLock)
                {
                    this.pendingRenames.Remove(renamed);
                }
            }
        }
    }

    private sealed class TimeoutFileSystemEvent
    {
        public FileSystemEventArgs FileSystemEvent { get; }
        public DateTime UtcTimeout { get; }

        public TimeoutFileSystemEvent(FileSystemEventArgs e, int msTimeout)
        {
            this.FileSystemEvent = e;
            // The deadline is fixed when the first event for a key arrives; later duplicates do
            // not extend it.
            this.UtcTimeout = DateTime.UtcNow.AddMilliseconds(msTimeout);
        }
    }
}
