/*
 * Drives the main output window: it holds the commands the view binds to and runs the long
 * operations, which are opening files or saved sessions, saving tags, tagging from acoustic
 * fingerprints, fetching lyrics and searching duplicates. It reports their status and progress
 * through property change notifications and calls on IOutputWindowView. Each long operation
 * follows the same pattern. A wrapper checks and sets isLongProcessRunning, a core method calls
 * StartLongProcess, works in batches or one file at a time while polling cancelLongProcess, then
 * calls StopLongProcess, and the wrapper resets both flags in finally. Data is read from and
 * written to the AudioFileCollection singleton, and per-file errors are collected and shown
 * together at the end.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Zenlavan.Audio;
using Metatogger.Business;
using Metatogger.Data;
using Metatogger.Properties;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Shell;
using System.Xml.Serialization;

namespace Metatogger.Windows
{
    public partial class OutputWindowPresenter : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Registers messenger handlers, creates the audio player if it can, starts the fingerprint
        /// cache update and builds every command. Most CanExecute lambdas also refuse while
        /// isLongProcessRunning is set, so two long operations cannot be started from the UI.
        /// </summary>
        public OutputWindowPresenter(IOutputWindowView view)
        {
            this.view = view;

            // Written to the recovery path in silent mode, so a failure here is only logged and
            // never opens a dialog while the application is saving its state.
            Messenger.Default.Register<NotifySaveApplicationState>(this, (m) =>
            {
                this.SerializeApplicationState(AppInfo.RecoveryFilePath, true);
            });
            // Passing false makes this import depend on AutoImportTagsAsKeywords; when that
            // property is off, changing the current file does nothing here.
            Messenger.Default.Register<CurrentAudioFileChanged>(this, (m) => this.ImportTagsAsKeywords(false));

            // If the player cannot be built, the exception is logged and audioPlayer stays null;
            // PlayCommand's CanExecute then stays false and no player events are hooked below.
            try
            {
                this.audioPlayer = new FFmpegAudioPlayer();
            }
            catch(Exception ex)
            {
                Logger.Instance.LogException(ex);
            }

            if(this.audioPlayer != null)
            {
                this.audioPlayer.PlayerStopped += (s, e) =>
                {
                    // Player events carry only a path, so the matching AudioFile is found by
                    // FullPath; if the file was removed from the collection meanwhile the lookup
                    // is null and the event is ignored.
                    AudioFile af = AudioFileCollection.Instance.FirstOrDefault(af2 => af2.FullPath == e.Path);

                    if(af != null)
                    {
                        af.IsPlaying = false;
                        // Both stop and start clear the paused state, so the pause indicator does
                        // not stay on after playback ends or a new track begins.
                        this.IsPlayerPaused = false;
                    }
                };

                this.audioPlayer.PlayerStarted += (s, e) =>
                {
                    AudioFile af = AudioFileCollection.Instance.FirstOrDefault(af2 => af2.FullPath == e.Path);

                    if (af != null)
                    {
                        af.IsPlaying = true;
                        this.IsPlayerPaused = false;
                        Logger.Instance.LogMetrics(MetricsType.AudioPlayer, e.Path);
                    }
                };

                // The dispose handler is registered only when a player exists, so shutdown never
                // touches a null player.
                Messenger.Default.Register<NotifyShuttingDown>(this, (m) => audioPlayer.Dispose());
            }

            FingerprintCache.Instance.AutoUpdateDatabase();

            // Cancelling only sets a flag that the running loop checks between batches or files;
            // the command's CanExecute turns false once the flag is set, until the wrapper's
            // finally clears it.
            this.CancelLongProcessCommand = new DelegateCommand(() => this.cancelLongProcess = true, () => this.isLongProcessRunning && !this.cancelLongProcess);
            this.TagFromFingerprintCommand = new DelegateCommand(async () => await this.TagFromFingerprintExecuteAsync(), () => AudioFileCollection.Instance.CheckedCount != 0 && !this.isLongProcessRunning);
            this.GetLyricsCommand = new DelegateCommand(async () => await this.GetLyricsExecuteAsync(), () => AudioFileCollection.Instance.CheckedCount != 0 && !this.isLongProcessRunning);
            this.CancelChangesCommand = new DelegateCommand<ItemProcess>(this.CancelChangesExecute, ip => !this.isLongProcessRunning && AudioFileCollection.Instance.Any(af => af.HasChanges));
            this.GoToUrlCommand = new DelegateCommand<string>(App.ShellExecute);
            this.PlayCommand = new DelegateCommand(this.PlayExecute, () => this.audioPlayer != null && AudioFileCollection.Instance.CurrentAudioFile != null);
            this.PauseCommand = new DelegateCommand(this.PauseExecute, () => this.audioPlayer?.PlayingFile != null);
            this.StopCommand = new DelegateCommand(this.StopExecute, () => this.audioPlayer?.PlayingFile != null);
            this.TrashItemsCommand = new DelegateCommand<ItemProcess>(this.TrashItemsExecute, ip => AudioFileCollection.Instance.Count != 0 && !this.isLongProcessRunning);
            this.RemoveItemsCommand = new DelegateCommand<ItemProcess>(itemProcess => this.RemoveItemsExecute(itemProcess, false), ip => AudioFileCollection.Instance.Count != 0 && !this.isLongProcessRunning);
            this.ImportTagsAsKeywordsCommand = new DelegateCommand(() => this.ImportTagsAsKeywords(true), () => AudioFileCollection.Instance.CurrentAudioFile != null);
            // Unlike the other commands, opening stays enabled during a long operation when that
            // operation is itself an open (the semaphore is taken), so a second open waits behind
            // the first instead of being refused.
            this.OpenItemsCommand = new DelegateCommand<OpenItemsProcess>(async oip => await this.OpenItemsExecuteAsync(oip), oip => (!this.isLongProcessRunning || this.openLock.CurrentCount == 0) && AudioFileCollection.Instance.Filters.Count != 0);
            this.SaveItemsCommand = new DelegateCommand<ItemProcess>(async ip => await this.SaveItemsExecuteAsync(ip), ip => !this.isLongProcessRunning && AudioFileCollection.Instance.Any(af => af.HasChanges));
            this.SaveApplicationStateCommand = new DelegateCommand(this.SaveApplicationStateExecute, () => AudioFileCollection.Instance.Count != 0 && !this.isLongProcessRunning);
            this.CheckUncheckItemsCommand = new DelegateCommand<CheckProcess>(CheckUncheckItemsExecute, cp => AudioFileCollection.Instance.SelectedFiles.Any());
            this.CopyCoversCommand = new DelegateCommand<CoverArtStorageMode>(this.CopyCoversExecute, casm => AudioFileCollection.Instance.CheckedCount != 0);
            this.UndoCommand = new DelegateCommand(HistoryManager.Instance.Undo, () => HistoryManager.Instance.CanUndo);
            this.RedoCommand = new DelegateCommand(HistoryManager.Instance.Redo, () => HistoryManager.Instance.CanRedo);

            // When the view is grouped by similarity, the search is offered again only if some
            // file has SimilarityGroupId -1, the value left by a failed fingerprint or a cancelled
            // search.
            this.SearchDuplicatesCommand = new DelegateCommand(async () => await this.SearchDuplicatesAsync(), () => AudioFileCollection.Instance.Count != 0 && !this.isLongProcessRunning && (!this.view.IsGroupedBySimilarity || AudioFileCollection.Instance.Any(af => af.SimilarityGroupId == -1)));
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starts with one free slot and is held for the whole of an open; CurrentCount 0 is how
        /// other code tells that the running long operation is an open.
        /// </summary>
        private readonly SemaphoreSlim openLock = new SemaphoreSlim(1, 1);
        private readonly IOutputWindowView view;
        private readonly FFmpegAudioPlayer audioPlayer;
        /// <summary>
        /// Set by CancelLongProcessCommand and by the lyrics error dialog, polled by the core
        /// loops, and reset to false in the finally block of every wrapper.
        /// </summary>
        private bool cancelLongProcess;
        /// <summary>
        /// Set by each wrapper before its core runs and cleared in finally; the wrappers throw
        /// InvalidOperationException when it is already set, and CanExecute lambdas read it to
        /// disable commands.
        /// </summary>
        private bool isLongProcessRunning;
        private bool showVisualChip;
        private bool isPlayerPaused;
        private string status = ResourceStrings.Ready;
        private bool autoImportTagsAsKeywords;
        private int progress;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter below calls this only when the stored value actually changes, so bindings
        /// are not refreshed for repeated identical assignments.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Turning the chip on also logs a metrics entry; turning it off only notifies.
        /// </summary>
        public bool ShowVisualChip
        {
            get { return this.showVisualChip; }
            set
            {
                if(this.showVisualChip != value)
                {
                    this.showVisualChip = value;
                    this.NotifyPropertyChanged(nameof(ShowVisualChip));

                    if(this.showVisualChip)
                    {
                        Logger.Instance.LogMetrics(MetricsType.ShowVisualChip);
                    }
                }
            }
        }

        public bool IsPlayerPaused
        {
            get { return this.isPlayerPaused; }
            set
            {
                if(this.isPlayerPaused != value)
                {
                    this.isPlayerPaused = value;
                    this.NotifyPropertyChanged(nameof(IsPlayerPaused));
                }
            }
        }

        public bool AutoImportTagsAsKeywords
        {
            get { return this.autoImportTagsAsKeywords; }
            set
            {
                if(this.autoImportTagsAsKeywords != value)
                {
                    this.autoImportTagsAsKeywords = value;
                    this.NotifyPropertyChanged(nameof(AutoImportTagsAsKeywords));
                }
            }
        }

        /// <summary>
        /// Set to an operation-specific text by StartLongProcess and back to Ready by
        /// StopLongProcess.
        /// </summary>
        public string Status
        {
            get { return this.status; }
            set
            {
                if(this.status != value)
                {
                    this.status = value;
                    this.NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Percentage from 0 to 100 computed by the core loops, passed to the view on each step and
        /// reset to 0 by StopLongProcess.
        /// </summary>
        public int Progress
        {
            get { return this.progress; }
            set
            {
                if(this.progress != value)
                {
                    this.progress = value;
                    this.NotifyPropertyChanged(nameof(Progress));
                }
            }
        }

        public DelegateCommand UndoCommand { get; }

        public DelegateCommand RedoCommand { get; }
        
        public DelegateCommand TagFromFingerprintCommand { get; }

        public DelegateCommand SearchDuplicatesCommand { get; }

        public DelegateCommand GetLyricsCommand { get; }

        public DelegateCommand CancelLongProcessCommand { get; }

        public DelegateCommand<ItemProcess> CancelChangesCommand { get; }

        public DelegateCommand<string> GoToUrlCommand { get; }

        public DelegateCommand PlayCommand { get; }

        public DelegateCommand PauseCommand { get; }

        public DelegateCommand StopCommand { get; }

        public DelegateCommand<ItemProcess> TrashItemsCommand { get; }

        public DelegateCommand<ItemProcess> RemoveItemsCommand { get; }

        public DelegateCommand ImportTagsAsKeywordsCommand { get; }

        public DelegateCommand<OpenItemsProcess> OpenItemsCommand { get; }

        public DelegateCommand<ItemProcess> SaveItemsCommand { get; }

        public DelegateCommand SaveApplicationStateCommand { get; }

        public DelegateCommand<CheckProcess> CheckUncheckItemsCommand { get; }

        public DelegateCommand<CoverArtStorageMode> CopyCoversCommand { get; }

        #endregion

        #region Private Methods

        #region View Methods

        /// <summary>
        /// Copies covers for checked files in one direction chosen by the mode, wrapped in one
        /// history edition. EmbeddedTag copies each file's external cover into its tag, and
        /// ExternalFile writes each embedded cover as an image file in the file's folder.
        /// </summary>
        private void CopyCoversExecute(CoverArtStorageMode coverArtStorage)
        {
            IEnumerable<AudioFile> details = null;
            HistoryManager.Instance.StartAudioFileEdition(OperationProcess.CopyCovers.ToString(), true);

            try
            {
                if(coverArtStorage == CoverArtStorageMode.EmbeddedTag)
                {
                    // The overwrite question is asked only when some checked file would lose an
                    // existing embedded cover; otherwise overwriting is assumed. A null answer
                    // means the dialog was cancelled and nothing is copied.
                    bool? overwriteCoversTag = AudioFileCollection.Instance.CheckedFiles.Any(af => af.HasCoverSupport && af.ExternalCover != null && af.Cover != null) ? DialogService.Default.OverwriteExistingTags(ResourceStrings.Cover) : true;

                    if(overwriteCoversTag.HasValue)
                    {
                        // A file qualifies when it supports covers and has an external cover
                        // without error, and either overwriting is allowed or it has no embedded
                        // cover yet. With overwrite false, a file that already has an embedded
                        // cover is skipped.
                        details = AudioFileCollection.Instance.CheckedFiles.Where(af => af.HasCoverSupport && af.ExternalCover != null && !af.HasExternalCoverError && (overwriteCoversTag.Value || af.Cover == null));

                        foreach(AudioFile af in details)
                        {
                            af.Cover = af.ExternalCover;
                        }
                    }
                }
                else if(coverArtStorage == CoverArtStorageMode.ExternalFile)
                {
                    details = AudioFileCollection.Instance.CheckedFiles.Where(af => af.Cover != null && !af.HasCoverError);

                    foreach(AudioFile af in details)
                    {
                        // The image goes into the file's own folder under the configured default
                        // name. An existing file is never replaced, so when several checked files
                        // share a folder only the first one reached writes it.
                        string fileName = Path.Combine(af.InputPath, Settings.Default.DefaultCoverArtFilename);

                        if(!File.Exists(fileName))
                        {
                            Cover.SaveCoverTo(af.Cover, fileName);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                DialogService.Default.ShowErrorMessage(ex.Message);
                Logger.Instance.LogException(ex);
            }
            finally
            {
                // In finally so the history edition opened above is always closed, even after an
                // error dialog.
                HistoryManager.Instance.StopAudioFileEdition(OperationProcess.CopyCovers.ToString());
            }

            // When the overwrite dialog was cancelled, details is still null and the metrics entry
            // is logged with it.
            Logger.Instance.LogMetrics(MetricsType.CopyCovers, details, coverArtStorage.ToString());
        }

        /// <summary>
        /// Sets X on files according to the process, all inside one history edition. Files outside
        /// the selection are touched only by the two "other" cases.
        /// </summary>
        private static void CheckUncheckItemsExecute(CheckProcess cp)
        {
            HistoryManager.Instance.StartAudioFileEdition(OperationProcess.CheckUncheckItems.ToString(), true);

            switch(cp)
            {
                // Clears X on every file and then jumps into the Check case, so afterwards only
                // the selected files have X set to true; UncheckAndCheckOther below is the mirror
                // image.
                case CheckProcess.CheckAndUncheckOther:
                    foreach(AudioFile f in AudioFileCollection.Instance)
                    {
                        f.X = false;
                    }
                    goto case CheckProcess.Check;
                case CheckProcess.UncheckAndCheckOther:
                    foreach(AudioFile f in AudioFileCollection.Instance)
                    {
                        f.X = true;
                    }
                    goto case CheckProcess.Uncheck;
                case CheckProcess.Check:
                    foreach(AudioFile f in AudioFileCollection.Instance.SelectedFiles)
                    {
                        f.X = true;
                    }
                    break;
                case CheckProcess.Uncheck:
                    foreach(AudioFile f in AudioFileCollection.Instance.SelectedFiles)
                    {
                        f.X = false;
                    }
                    break;
                // Each selected file is flipped on its own, so a mixed selection stays mixed but
                // reversed.
                case CheckProcess.Invert:
                    foreach(AudioFile f in AudioFileCollection.Instance.SelectedFiles)
                    {
                        f.X = !f.X;
                    }
                    break;
            }

            HistoryManager.Instance.StopAudioFileEdition(OperationProcess.CheckUncheckItems.ToString());
        }
        
        /// <summary>
        /// CanExecute guarantees both the player and the current file exist here; the playing state
        /// itself is updated by the PlayerStarted handler, not by this method.
        /// </summary>
        private void PlayExecute()
        {
            try
            {
                this.audioPlayer.Play(AudioFileCollection.Instance.CurrentAudioFile.FullPath);
            }
            catch(Exception ex)
            {
                DialogService.Default.ShowErrorMessage(ex.Message);
                Logger.Instance.LogException(ex);
            }
        }

        private void StopExecute()
        {
            try
            {
                this.audioPlayer.Stop();
            }
            catch(Exception ex)
            {
                DialogService.Default.ShowErrorMessage(ex.Message);
                Logger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Toggles the player's Paused value, so the same command both pauses and resumes.
        /// </summary>
        private void PauseExecute()
        {
            try
            {
                this.audioPlayer.Paused = !this.audioPlayer.Paused;
            }
            catch(Exception ex)
            {
                DialogService.Default.ShowErrorMessage(ex.Message);
                Logger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// A null path means the save dialog was cancelled. The extension is lower-cased so ".XMS"
        /// also writes a session; an extension matching neither branch writes nothing but is still
        /// logged.
        /// </summary>
        private void SaveApplicationStateExecute()
        {
            string path = DialogService.Default.ShowSaveDialogForApplicationState();

            if(path == null)
            {
                return;
            }

            string ext = Path.GetExtension(path).ToLowerInvariant();

            if(ext == ".xms")
            {
                this.SerializeApplicationState(path, false);
            }
            else if(ext == ".m3u" || ext == ".m3u8")
            {
                SaveItemsAsPlaylist(path);
            }

            Logger.Instance.LogMetrics(MetricsType.SaveSession, path);
        }
        
        /// <summary>
        /// The file list is taken before removal because removing items changes the selection and
        /// the checked set. Any process other than Selected reads the checked files here.
        /// </summary>
        private void TrashItemsExecute(ItemProcess process)
        {
            List<AudioFile> files = process == ItemProcess.Selected ? AudioFileCollection.Instance.SelectedFiles.ToList() : AudioFileCollection.Instance.CheckedFiles.ToList();

            // Files leave the collection first, with the dialog button labelled for deletion; if
            // nothing matched or the user declined, nothing on disk is touched.
            if(!this.RemoveItemsExecute(process, true))
            {
                return;
            }

            // Files already gone from disk are skipped, and failures from each move are collected
            // and shown in one message.
            files.RemoveAll(file => !File.Exists(file.FullPath));
            List<Exception> exceptions = new List<Exception>();

            foreach(AudioFile file in files)
            {
                FileOperation.MoveToRecycleBin(file.FullPath, exceptions);
            }

            ShowMessageFromExceptions(exceptions);

            Logger.Instance.LogMetrics(MetricsType.TrashItems, files, process.ToString());
        }

        /// <summary>
        /// Chooses the files with pending changes and the confirmation text for the given scope.
        /// SelectedTag limits the rejection to the view's current tag and does nothing when the
        /// view reports no tag.
        /// </summary>
        private void CancelChangesExecute(ItemProcess process)
        {
            IEnumerable<AudioFile> files = null;
            string tag = null;
            string question = null;

            switch(process)
            {
                case ItemProcess.All:
                    files = AudioFileCollection.Instance.Where(af => af.HasChanges);
                    question = ResourceStrings.DiscardAllChanges;
                    break;
                case ItemProcess.Selected:
                    files = AudioFileCollection.Instance.SelectedFiles.Where(af => af.HasChanges);
                    question = ResourceStrings.DiscardSelectedChanges;
                    break;
                case ItemProcess.Checked:
                    files = AudioFileCollection.Instance.CheckedFiles.Where(af => af.HasChanges);
                    question = ResourceStrings.DiscardCheckedChanges;
                    break;
                case ItemProcess.SelectedTag:
                    tag = this.view.GetCurrentTag();

                    if(tag == null)
                    {
                        return;
                    }

                    files = AudioFileCollection.Instance.SelectedFiles.Where(af => af.HasChange(tag));
                    question = string.Format(ResourceStrings.DiscardTagSelectedChanges, TagCatalog.GetFriendlyName(tag));

                    break;
            }

            // The confirmation is asked only when at least one file in scope has changes.
            if(files.Any() && DialogService.Default.ProcessAllWithoutSavingChanges(question, ResourceStrings.Discard))
            {
                HistoryManager.Instance.StartAudioFileEdition(OperationProcess.CancelChanges.ToString(), false);

                // A null tag means whole files are reverted; otherwise only that tag is reverted
                // and other pending changes on the same files are kept.
                if(tag == null)
                {
                    foreach(AudioFile af in files)
                    {
                        af.RejectChanges();
                    }
                }
                else
                {
                    foreach(AudioFile af in files)
                    {
                        af.RejectChange(tag);
                    }
                }

                HistoryManager.Instance.StopAudioFileEdition(OperationProcess.CancelChanges.ToString());
                Logger.Instance.LogMetrics(MetricsType.CancelChanges, files.Count().ToString());
            }
        }

        /// <summary>
        /// Removes files of the given scope from the collection and returns true only when
        /// something was removed, which TrashItemsExecute relies on. The Missing scope sets no
        /// question, so missing files are removed without confirmation even if they have unsaved
        /// changes.
        /// </summary>
        private bool RemoveItemsExecute(ItemProcess itemProcess, bool trashItems)
        {
            AudioFileCollection afc = AudioFileCollection.Instance;
            IEnumerable<AudioFile> files = null;
            string question = null;

            switch(itemProcess)
            {
                case ItemProcess.All:
                    files = afc;
                    question = ResourceStrings.RemoveAllWithoutSaving;
                    break;
                case ItemProcess.Selected:
                    files = afc.SelectedFiles;
                    question = ResourceStrings.RemoveSelectedWithoutSaving;
                    break;
                case ItemProcess.Checked:
                    files = afc.CheckedFiles;
                    question = ResourceStrings.RemoveCheckedWithoutSaving;
                    break;
                case ItemProcess.Missing:
                    files = afc.Where(af => !File.Exists(af.FullPath));
                    break;
            }

            if(files == null || !files.Any())
            {
                return false;
            }

            // Confirmation is needed only when some file in scope has unsaved changes; otherwise
            // removal goes ahead silently.
            if(files.Any(af => af.HasChanges) && question != null)
            {
                if(!DialogService.Default.ProcessAllWithoutSavingChanges(question, trashItems ? ResourceStrings.Delete : ResourceStrings.Remove))
                {
                    return false;
                }
            }

            // Playback is stopped first so the player is not left on a file that is no longer in
            // the collection.
            if(files.Any(af => af.IsPlaying))
            {
                this.StopExecute();
            }

            afc.RemoveAudioFiles(files);
            Logger.Instance.LogMetrics(MetricsType.RemoveItems, files.Count().ToString());

            return true;
        }

        #endregion

        #region Import Commands

        private async Task TagFromFingerprintExecuteAsync()
        {
            List<string> tagsOverwritable = new List<string> { "ARTIST", "TITLE" };
            // The user chooses what to overwrite only when some checked file already has ARTIST or
            // TITLE; otherwise both may be written. A null choice means cancel.
            List<string> tagsToOverwrite = AudioFileCollection.Instance.CheckedFiles.Any(af => af.GetFirstValue("ARTIST") != null || af.GetFirstValue("TITLE") != null) ? DialogService.Default.GetTagsToOverwrite(tagsOverwritable.ToArray()) : tagsOverwritable;

            if(tagsToOverwrite != null)
            {
                // ToList gives the core its own list, which it empties batch by batch.
                await this.TagFromFingerprintAsync(AudioFileCollection.Instance.CheckedFiles.ToList(), tagsToOverwrite);
            }
        }

        /// <summary>
        /// Throws instead of queueing when another long operation runs; finally clears both flags
        /// even if the core throws.
        /// </summary>
        private async Task TagFromFingerprintAsync(List<AudioFile> files, List<string> tagsToOverwrite)
        {
            if(this.isLongProcessRunning)
            {
                throw new InvalidOperationException("A long running operation is already in progress.");
            }

            try
            {
                this.isLongProcessRunning = true;
                await this.TagFromFingerprintCoreAsync(files, tagsToOverwrite);
            }
            finally
            {
                this.isLongProcessRunning = false;
                this.cancelLongProcess = false;
            }            
        }

        /// <summary>
        /// Processes files in batches of Environment.ProcessorCount and awaits a whole batch before
        /// the next, so cancellation takes effect between batches. Example: 10 files on 4
        /// processors gives batches of 4, 4 and 2, and Progress becomes 40, 80, then 100.
        /// </summary>
        private async Task TagFromFingerprintCoreAsync(List<AudioFile> files, List<string> tagsToOverwrite)
        {
            this.StartLongProcess(OperationProcess.TagFromFingerprint);
            int id = Logger.Instance.StartLongMetrics(MetricsType.TagFromFingerprint);
            double i = 0;
            int count = files.Count;
            int parallelismDegree = Environment.ProcessorCount;
            int nbCall = 0;
            ConcurrentBag<Exception> exceptions = new ConcurrentBag<Exception>();
            ConcurrentBag<AudioFile> outputs = new ConcurrentBag<AudioFile>();

            while(files.Count != 0 && !this.cancelLongProcess)
            {
                List<AudioFile> buffer = files.Take(parallelismDegree).ToList();

                var iAsyncOp = buffer.Select(async file =>
                {
                    // The service call is skipped only when both ARTIST and TITLE are present and
                    // neither may be overwritten.
                    if(file.GetFirstValue("ARTIST") == null || tagsToOverwrite.Contains("ARTIST") || file.GetFirstValue("TITLE") == null || tagsToOverwrite.Contains("TITLE"))
                    {
                        try
                        {
                            var tags = await TagProcessor.TagFromAcousticFingerprintAsync(file.FullPath, file.Duration);
                            // The lambdas of a batch run as overlapping tasks, so the call count
                            // uses Interlocked and results go into concurrent bags; only calls
                            // that returned without throwing are counted.
                            Interlocked.Increment(ref nbCall);

                            if(tags.Count != 0)
                            {
                                outputs.Add(file);

                                foreach(var tag in tags)
                                {
                                    if(tags.ContainsKey(tag.Key))
                                    {
                                        // Example: with only TITLE in tagsToOverwrite and a file
                                        // that has both values, the service is queried, TITLE is
                                        // replaced and ARTIST keeps its value; other returned tags
                                        // are written only where the file has no value.
                                        if(file.GetFirstValue(tag.Key) == null || tagsToOverwrite.Contains(tag.Key)) // Check if the tag can be overwritten
                                        {
                                            file.SetTag(tag.Key, tag.Value);
                                        }
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failing file is reported with its name and the base error message,
                            // and the rest of the batch continues.
                            exceptions.Add(new Exception(string.Format(ResourceStrings.ErrorDecoding, Path.GetFileName(file.FullPath), ex.GetBaseException().Message), ex));
                        }
                    }
                });

                await Task.WhenAll(iAsyncOp);

                // Removing the processed files from the list is what moves the loop forward; the
                // list ends empty unless the run was cancelled.
                foreach(AudioFile file in buffer)
                {
                    files.Remove(file);
                }
                
                i += buffer.Count;
                this.Progress = (int)(i / count * 100);
                this.view.ReportsBackgroundProgress(this.progress);
            }

            Logger.Instance.LogLongMetrics(id, outputs);
            Logger.Instance.LogMetrics(MetricsType.AcoustidWebserviceCall, nbCall.ToString());
            StopLongProcess(OperationProcess.TagFromFingerprint);
            // Errors are shown after StopLongProcess, so the window is already back to Ready when
            // the warning appears.
            ShowMessageFromExceptions(exceptions);
        }
        
        /// <summary>
        /// Joins the messages of all shown exceptions, one per line, into a single warning, and
        /// only when there is at least one. Logging always runs and uses exceptionsToLog when
        /// given, so a caller can show more errors than it logs.
        /// </summary>
        private static void ShowMessageFromExceptions(IEnumerable<Exception> exceptionsToShow, IEnumerable<Exception> exceptionsToLog = null)
        {
            if(exceptionsToShow.Any())
            {
                StringBuilder sb = new StringBuilder();
                
                foreach(Exception ex in exceptionsToShow)
                {
                    sb.AppendLine(ex.Message);
                }

                DialogService.Default.ShowWarningMessage(sb.ToString());
            }

            Logger.Instance.LogExceptions(exceptionsToLog ?? exceptionsToShow);
        }
        
        #endregion

        #region Save Command

        /// <summary>
        /// Only files with pending changes are saved; Selected keeps collection order by
        /// intersecting changed files with the selection. Any other process value leaves the list
        /// null and nothing is saved.
        /// </summary>
        private async Task SaveItemsExecuteAsync(ItemProcess process)
        {
            List<AudioFile> files = null;

            switch(process)
            {
                case ItemProcess.All:
                    files = AudioFileCollection.Instance.Where(af => af.HasChanges).ToList();
                    break;
                case ItemProcess.Selected:
                    files = AudioFileCollection.Instance.Where(af => af.HasChanges).Intersect(AudioFileCollection.Instance.SelectedFiles).ToList();
                    break;
                case ItemProcess.Checked:
                    files = AudioFileCollection.Instance.CheckedFiles.Where(af => af.HasChanges).ToList();
                    break;
            }

            if(files != null && files.Count != 0)
            {
                await this.SaveItemsAsync(files);
            }
        }
        
        /// <summary>
        /// The shutdown-prevention count is raised before saving and lowered in finally, so it
        /// stays balanced even when the core throws.
        /// </summary>
        private async Task SaveItemsAsync(List<AudioFile> files)
        {
            if(this.isLongProcessRunning)
            {
                throw new InvalidOperationException("A long running operation is already in progress.");
            }

            try
            {
                App.IncrementPreventShutdownReferenceCount();
                this.isLongProcessRunning = true;
                await this.SaveItemsCoreAsync(files);
            }
            finally
            {
                this.isLongProcessRunning = false;
                this.cancelLongProcess = false;
                App.DecrementPreventShutdownReferenceCount();
            }
        }
        
        /// <summary>
        /// Saves files one at a time in list order. InvalidTagInFormatException messages sent while
        /// saving are collected into the same error list until the handler is unregistered after
        /// the loop.
        /// </summary>
        private async Task SaveItemsCoreAsync(List<AudioFile> files)
        {
            List<Exception> exceptions = new List<Exception>();
            Messenger.Default.Register<InvalidTagInFormatException>(this, ex => exceptions.Add(ex));
            StartLongProcess(OperationProcess.SaveItems);
            int id = Logger.Instance.StartLongMetrics(MetricsType.SaveItems);
            List<AudioFile> outputs = new List<AudioFile>(files.Count);
            double i = 0;

            foreach(AudioFile file in files)
            {
                if(cancelLongProcess)
                {
                    break;
                }

                // A file that is playing is stopped before its changes are written.
                if(file.IsPlaying)
                {
                    StopExecute();
                }

                try
                {
                    await file.SaveChanges();
                    outputs.Add(file);
                }
                catch(Exception ex)
                {
                    exceptions.Add(new Exception(string.Format(ResourceStrings.ErrorSave, Path.GetFileName(file.FullPath), ex.GetBaseException().Message), ex));
                }

                // Progress is computed before the counter increments, so 4 files report 0, 25, 50,
                // then 75.
                this.Progress = (int)(i / files.Count * 100);
                i++;
                this.view.ReportsBackgroundProgress(this.progress);
            }

            // The folders of every file passed in are refreshed once each, including files skipped
            // by cancellation or failed saves.
            ExternalCoverManager.Instance.RefreshExternalCoverArtDescriptionAsync(files.Select(file => file.InputPath).Distinct());
            Messenger.Default.Unregister<InvalidTagInFormatException>(this);
            Logger.Instance.LogLongMetrics(id, outputs);
            StopLongProcess(OperationProcess.SaveItems);

            // Errors whose base exception is an IOException or UnauthorizedAccessException are
            // still shown but are left out of the log.
            var IsFiltered = new Func<Exception, bool>(ex => ex is IOException || ex is UnauthorizedAccessException);
            ShowMessageFromExceptions(exceptions, exceptions.Where(ex => !IsFiltered.Invoke(ex.GetBaseException())));
        }

        #endregion

        #region Open Command

        /// <summary>
        /// Each dialog result goes straight to OpenItemsAsync; a cancelled dialog gives null paths,
        /// which end the call at once. The file dialog uses the collection's Filters, and the
        /// folder dialog can change the search option through ref.
        /// </summary>
        private async Task OpenItemsExecuteAsync(OpenItemsProcess process)
        {
            switch(process)
            {
                case OpenItemsProcess.Files:
                    await this.OpenItemsAsync(DialogService.Default.ShowOpenFileDialogForItems(AudioFileCollection.Instance.Filters), process);
                    break;
                case OpenItemsProcess.Folders:
                    SearchOption so = SearchOption.TopDirectoryOnly;
                    string[] folders = DialogService.Default.ShowOpenFolderDialogForItems(ref so);
                    await this.OpenItemsAsync(folders, process, so);            // Only one directory is selectable
                    break;
                case OpenItemsProcess.ApplicationStates:
                    await this.OpenItemsAsync(DialogService.Default.ShowOpenFileDialogForApplicationState(), process);
                    break;
            }
        }

        /// <summary>
        /// Null paths return before the lock is touched. Callers that pass no SearchOption get
        /// AllDirectories.
        /// </summary>
        internal async Task OpenItemsAsync(string[] paths, OpenItemsProcess op, SearchOption so = SearchOption.AllDirectories)
        {
            if(paths == null)
            {
                return;
            }

            // Throws when the flag is set but the lock is free, meaning a long operation other
            // than an open is running; when an open holds the lock, the call falls through and
            // waits.
            if(this.isLongProcessRunning && this.openLock.CurrentCount > 0)
            {
                throw new InvalidOperationException("A long running operation, except opening, is already in progress.");
            }

            // Waiting here runs opens one after another; a second open starts only after the first
            // releases the semaphore in finally.
            await this.openLock.WaitAsync();

            try
            {
                this.isLongProcessRunning = true;
                await this.OpenItemsCoreAsync(paths, op, so);
            }
            finally
            {
                this.isLongProcessRunning = false;
                this.cancelLongProcess = false;
                this.openLock.Release();
            }
        }

        private async Task OpenItemsCoreAsync(string[] paths, OpenItemsProcess op, SearchOption so)
        {
            List<Exception> exceptions = new List<Exception>();
            Messenger.Default.Register<InvalidCharInTagException>(this, ex => exceptions.Add(ex));
            ColumnSettings[] columns = null;
            // Collects the states to load for the paths; columns is passed by ref so the saved
            // column layout can be handed back along with the states.
            HashSet<AudioFileState> afs = GetAudioFileStates(paths, op, so, exceptions, ref columns);

            // With nothing to load, errors are shown and the method returns before
            // StartLongProcess, so no history edition or progress display is started.
            if(afs.Count == 0)
            {
                ShowMessageFromExceptions(exceptions);
                return;
            }

            StartLongProcess(OperationProcess.OpenItems);
            int id = Logger.Instance.StartLongMetrics(MetricsType.OpenItems, op.ToString());
            double i = 0;
            List<AudioFile> files = new List<AudioFile>(afs.Count);

            foreach(AudioFileState state in afs)
            {
                if(cancelLongProcess)
                {
                    break;
                }

                try
                {
                    // A null result is skipped; a state whose Activated is set carries saved data,
                    // which is restored into the new file.
                    AudioFile file = await AudioFileCollection.Instance.GetNewAudioFileAsync(state.Path);

                    if(file != null)
                    {
                        if(state.Activated != null)
                        {
                            file.InitializeFromAudioFileState(state);
                        }

                        files.Add(file);
                    }
                }
                catch(Exception ex)
                {
                    exceptions.Add(new Exception(string.Format(ResourceStrings.ErrorImportation, Path.GetFileName(state.Path), ex.GetBaseException().Message), ex));
                }

                this.Progress = (int)(i / afs.Count * 100);
                i++;
                this.view.ReportsBackgroundProgress(this.progress);
            }

            // Loaded files are added in a single call after the loop; a cancelled run still keeps
            // the files loaded so far.
            if(files.Count != 0)
            {
                AudioFileCollection.Instance.AddAudioFiles(files);
            }

            Messenger.Default.Unregister<InvalidCharInTagException>(this);
            Logger.Instance.LogLongMetrics(id, files);
            StopLongProcess(OperationProcess.OpenItems);

            // The grid layout is restored only when the loaded state supplied one.
            if(columns != null)
            {
                this.view.LoadDataGridSettings(new WorkspaceSettings(nameof(this.OpenItemsCoreAsync), columns, UserSettings.All));
            }
            
            ShowMessageFromExceptions(exceptions);
        }

        #endregion

        #region Get Lyrics

        private async Task GetLyricsExecuteAsync()
        {
            // The overwrite question appears only when some checked file already has lyrics; a
            // null answer cancels the whole command.
            bool? overwrite = AudioFileCollection.Instance.CheckedFiles.Any(af => af.GetFirstValue("LYRICS") != null) ? DialogService.Default.OverwriteExistingTags(ResourceStrings.Lyrics) : true;

            if(!overwrite.HasValue)
            {
                return;
            }

            await this.GetLyricsAsync(AudioFileCollection.Instance.CheckedFiles.ToList(), overwrite.Value);
        }

        private async Task GetLyricsAsync(List<AudioFile> files, bool overwrite)
        {
            if(this.isLongProcessRunning)
            {
                throw new InvalidOperationException("A long running operation is already in progress.");
            }

            try
            {
                this.isLongProcessRunning = true;
                await this.GetLyricsCoreAsync(files, overwrite);
            }
            finally
            {
                this.isLongProcessRunning = false;
                this.cancelLongProcess = false;
            }
        }

        /// <summary>
        /// Fetches lyrics in fixed batches of six, unlike the fingerprint loops. Example: 14 files
        /// give batches of 6, 6 and 2, and Progress becomes 42, 85, then 100.
        /// </summary>
        private async Task GetLyricsCoreAsync(List<AudioFile> files, bool overwrite)
        {
            this.StartLongProcess(OperationProcess.GetLyrics);
            int id = Logger.Instance.StartLongMetrics(MetricsType.TagLyrics);
            double i = 0;
            int count = files.Count;
            int callNb = 0;
            ConcurrentBag<AudioFile> outputs = new ConcurrentBag<AudioFile>();

            while(files.Count != 0 && !this.cancelLongProcess)
            {
                List<AudioFile> buffer = files.Take(6).ToList();

                var iAsyncOp = buffer.Select(async file =>
                {
                    // Files that already have lyrics are skipped unless overwrite is true, and
                    // files lacking ARTIST or TITLE are skipped silently; both still count toward
                    // progress.
                    if(overwrite || file.GetFirstValue("LYRICS") == null)
                    {
                        string artist = file.GetFirstValue("ARTIST");
                        string track = file.GetFirstValue("TITLE");

                        if((artist != null) && (track != null))
                        {
                            try
                            {
                                var lyrics = await LyricsFandomServices.GetSongAsync(artist, track);
                                // Counts only calls that returned; a null result leaves the file
                                // unchanged and out of outputs.
                                Interlocked.Increment(ref callNb);

                                if(lyrics != null)
                                {
                                    file.SetTag("LYRICS", lyrics);
                                    outputs.Add(file);
                                }
                            }
                            catch(Exception ex)
                            {
                                // While no cancel is pending, each error shows a dialog whose
                                // answer can cancel, and the loop then stops after the current
                                // batch; once cancelled, further errors are only logged.
                                if(!this.cancelLongProcess)
                                {
                                  this.cancelLongProcess = DialogService.Default.ShowCancelableErrorMessage(ex.GetBaseException().Message);
                                }

                                Logger.Instance.LogException(ex);
                            }
                        }
                    }
                });

                await Task.WhenAll(iAsyncOp);

                foreach(AudioFile file in buffer)
                {
                    files.Remove(file);
                }

                i += buffer.Count;
                this.Progress = (int)(i / count * 100);
                this.view.ReportsBackgroundProgress(this.progress);
            }

            Logger.Instance.LogLongMetrics(id, outputs);
            Logger.Instance.LogMetrics(MetricsType.LyricsWikiaWebserviceCall, callNb.ToString());
            StopLongProcess(OperationProcess.GetLyrics);
        }
        #endregion

        #region Search Duplicates

        /// <summary>
        /// When every file already has a SimilarityGroupId other than -1, there is nothing to
        /// compute, so the view's SearchDuplicates background display is stopped and the method
        /// returns without taking the long-process flag.
        /// </summary>
        private async Task SearchDuplicatesAsync()
        {
            if(AudioFileCollection.Instance.All(af => af.SimilarityGroupId != -1))
            {
                this.view.StopBackgroundProcess(OperationProcess.SearchDuplicates);
                return;
            }

            if(this.isLongProcessRunning)
            {
                throw new InvalidOperationException("A long running operation is already in progress.");
            }

            try
            {
                this.isLongProcessRunning = true;

                // Fingerprints are computed first for files lacking them; the search itself is
                // skipped if that step was cancelled.
                await this.ComputeFingerprintCoreAsync(AudioFileCollection.Instance);

                if(!this.cancelLongProcess)
                {
                    await this.SearchDuplicatesCoreAsync(AudioFileCollection.Instance);
                }
            }
            finally
            {
                this.isLongProcessRunning = false;
                this.cancelLongProcess = false;
            }
        }

        /// <summary>
        /// Computes fingerprints only for files that have none stored, in batches of
        /// Environment.ProcessorCount. A failure sets the file's SimilarityGroupId to -1, which
        /// keeps the search command available; the search then leaves such files out because they
        /// have no fingerprint.
        /// </summary>
        private async Task ComputeFingerprintCoreAsync(ICollection<AudioFile> files2)
        {
            StartLongProcess(OperationProcess.ComputeFingerprint);
            int id = Logger.Instance.StartLongMetrics(MetricsType.ComputeFingerprint);
            double i = 0;
            List<AudioFile> files = files2.Where(af => !Fingerprinter.HasFingerprint(af.FullPath)).ToList();
            ConcurrentBag<Exception> exceptions = new ConcurrentBag<Exception>();
            ConcurrentBag<AudioFile> outputs = new ConcurrentBag<AudioFile>();
            int count = files.Count;
            int parallelismDegree = Environment.ProcessorCount;

            while(files.Count != 0 && !this.cancelLongProcess)
            {
                List<AudioFile> buffer = files.Take(parallelismDegree).ToList();

                var iAsyncOp = buffer.Select(async file =>
                {
                    try
                    {
                        await Fingerprinter.GetFingerprintAsync(file.FullPath, 0);
                        outputs.Add(file);
                    }
                    catch(Exception ex)
                    {
                        file.SimilarityGroupId = -1;
                        exceptions.Add(new Exception(string.Format(ResourceStrings.ErrorComputingFingerprint, Path.GetFileName(file.FullPath), ex.GetBaseException().Message), ex));
                    }
                });

                await Task.WhenAll(iAsyncOp);

                foreach(AudioFile file in buffer)
                {
                    files.Remove(file);
                }
                
                i += buffer.Count;
                this.Progress = (int)(i / count * 100);
                this.view.ReportsBackgroundProgress(this.progress);
            }

            Logger.Instance.LogLongMetrics(id, outputs);
            StopLongProcess(OperationProcess.ComputeFingerprint);
            ShowMessageFromExceptions(exceptions);
        }

        /// <summary>
        /// Resets every fingerprinted file to group 0, then uses each file still at 0 as a seed. If
        /// the seed has duplicates, it and they get the next id. Example: for A, B and C where only
        /// A and C match, A becomes the seed and A and C get 1, B stays 0, and C is skipped as a
        /// seed.
        /// </summary>
        private async Task SearchDuplicatesCoreAsync(ICollection<AudioFile> files2)
        {
            StartLongProcess(OperationProcess.SearchDuplicates);
            int metricsId = Logger.Instance.StartLongMetrics(MetricsType.SearchDuplicates);
            List<AudioFile> files = files2.Where(af => Fingerprinter.HasFingerprint(af.FullPath)).ToList();

            foreach(AudioFile file in files)
            {
                file.SimilarityGroupId = 0;
            }

            int id = 1;
            double i = 0;

            foreach(AudioFile file in files)
            {
                // On cancel, every file in the list is set to -1, so a partial grouping is
                // discarded and the search command becomes available again.
                if(this.cancelLongProcess)
                {
                    foreach(AudioFile af in files)
                    {
                        af.SimilarityGroupId = -1;
                    }

                    break;
                }

                if(file.SimilarityGroupId == 0)
                {
                    List<AudioFile> duplicates = await Fingerprinter.GetDuplicates(files, file, Settings.Default.SimilarityLevel);

                    if(duplicates.Count > 0)
                    {
                        file.SimilarityGroupId = id;
                        
                        foreach(AudioFile dup in duplicates)
                        {
                            dup.SimilarityGroupId = id;
                        }

                        id++;
                    }
                }

                this.Progress = (int)(i / files.Count * 100);
                i++;
                this.view.ReportsBackgroundProgress(this.progress);
            }

            // The logged value is the next unused id, one more than the number of groups found.
            Logger.Instance.LogLongMetrics(metricsId, id.ToString());
            StopLongProcess(OperationProcess.SearchDuplicates);
        }
        
        #endregion

        /// <summary>
        /// A manual call ignores AutoImportTagsAsKeywords; either way nothing is sent when there is
        /// no current file.
        /// </summary>
        private void ImportTagsAsKeywords(bool manual)
        {
            if(manual || this.autoImportTagsAsKeywords)
            {
                AudioFile af = AudioFileCollection.Instance.CurrentAudioFile;

                if(af != null)
                {
                    Messenger.Default.Send(new AudioFileTagsPushed(af.GetAllFirstTagsWithExtendedMetadata()));
                }
            }
        }

        /// <summary>
        /// An empty collection writes nothing, so an existing file at the path is left untouched.
        /// FileMode.Create replaces the whole file, and silentMode suppresses the error dialog
        /// while still logging.
        /// </summary>
        private void SerializeApplicationState(string path, bool silentMode)
        {
            if(AudioFileCollection.Instance.Count == 0)
            {
                return;
            }

            ApplicationState appState = new ApplicationState
            {
                AudioFilesState = AudioFileCollection.Instance.Select(file => file.ToAudioFileState()).ToList(),
                Columns = this.view.SaveDataGridSettings()
            };

            FileStream fs = null;

            try
            {
                fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                XmlSerializer xmls = new XmlSerializer(typeof(ApplicationState));
                xmls.Serialize(fs, appState);
            }
            catch(Exception ex)
            {
                if(!silentMode)
                {
                    DialogService.Default.ShowErrorMessage(ex.Message);
                }

                Logger.Instance.LogException(ex);
            }
            finally
            {
                fs?.Close();
            }
        }

        /// <summary>
        /// Reads a saved session and returns its file states, replacing columns only when the
        /// session stored a layout. An empty file gives an empty list, and any error is added to
        /// exceptions rather than thrown, also leaving the list empty.
        /// </summary>
        private static List<AudioFileState> DeserializeApplicationState(string file, ref ColumnSettings[] columns, List<Exception> exceptions)
        {
            List<AudioFileState> allFiles = new List<AudioFileState>();
            XmlSerializer xmls = new XmlSerializer(typeof(ApplicationState));

            // Paths whose text contains "recovery" are not added to the Windows jump list's recent
            // category.
            if(!file.Contains("recovery"))
            {
                JumpList.AddToRecentCategory(file);
            }

            try
            {
                using(FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if(fs.Length > 0)
                    {
                        ApplicationState appState = (ApplicationState)xmls.Deserialize(fs);

                        if(appState.Columns != null)
                        {
                            columns = appState.Columns;
                        }

                        allFiles.AddRange(appState.AudioFilesState);
                    }
                }
            }
            catch(Exception ex)
            {
                exceptions.Add(ex);
            }

            return allFiles;
        }
        
        /// <summary>
        /// Writes the checked files in the order the view shows them, one full path per line, with
        /// no directive lines.
        /// </summary>
        private static void SaveItemsAsPlaylist(string path)
        {
            StringBuilder sb = new StringBuilder();

            foreach(string filePath in AudioFileCollection.Instance.GetCheckedFilesInView().Select(af => af.FullPath))
            {
                sb.AppendLine(filePath);
            }

            // Chosen by extension, case-insensitive: ".m3u" uses code page 28591 and any other
            // extension uses UTF-8, the same rule DeserializePlaylist applies when reading.
            Encoding enc = string.Equals(Path.GetExtension(path), ".m3u", StringComparison.OrdinalIgnoreCase) ? Encoding.GetEncoding(28591) : Encoding.UTF8;

            try
            {
                File.WriteAllText(path, sb.ToString(), enc);
            }
            catch(Exception ex)
            {
                DialogService.Default.ShowErrorMessage(ex.Message);
                Logger.Instance.LogException(ex);
            }
        }

        private static List<string> DeserializePlaylist(string file, List<Exception> exceptions)
        {
            List<string> paths = new List<string>();
            Encoding enc = string.Equals(Path.GetExtension(file), ".m3u", StringComparison.OrdinalIgnoreCase) ? Encoding.GetEncoding(28591) : Encoding.UTF8;
            string[] lines = new string[0];

            try
            {
                // If reading fails, lines stays empty, so an empty list comes back with the error
                // recorded.
                lines = File.ReadAllLines(file, enc);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
            }

            foreach(string path in lines)
            {
                // Every line starting with "#" is skipped, so playlist directives have no effect
                // on the result.
                if(!path.StartsWith("#", StringComparison.Ordinal)) // We don't use extension directives for now
                {
                    string p = path;

                    try
                    {
                        // Example: in C:\Music\list.m3u8 the line a\b.mp3 resolves to
                        // C:\Music\a\b.mp3. A blank line resolves to the folder itself, which
                        // File.Exists rejects.
                        if(!Path.IsPathRooted(path)) // Support of relative paths in the m3u files
                        {
                            p = Path.Combine(Path.GetDirectoryName(file), path);
                        }
                    }
                    catch(ArgumentException) // If the path in the m3u file is invalid            
                    {
                        continue;
                    }

                    // Entries that do not exist on disk are dropped without adding an error.
                    if(File.Exists(p))
                    {
                        paths.Add(p);
                    }
                }
            }

            return paths;
        }

        /// <summary>
        /// Sets the status text and opens the side effect that belongs to the operation. Tagging,
        /// lyrics and opening start a history edition, saving sends an edition-started message
        /// instead, and fingerprinting and duplicate search do neither. The view's background
        /// display is started for every operation.
        /// </summary>
        private void StartLongProcess(OperationProcess op)
        {
            switch(op)
            {
                case OperationProcess.TagFromFingerprint:
                    this.Status = ResourceStrings.FingerprintIdentification;
                    HistoryManager.Instance.StartAudioFileEdition(op.ToString(), false);
                    break;
                case OperationProcess.GetLyrics:
                    this.Status = ResourceStrings.GettingLyrics;
                    HistoryManager.Instance.StartAudioFileEdition(op.ToString(), false);
                    break;
                case OperationProcess.OpenItems:
                    this.Status = ResourceStrings.Loading;
                    HistoryManager.Instance.StartAudioFileEdition(op.ToString(), false);
                    break;
                case OperationProcess.SaveItems:
                    this.Status = ResourceStrings.Saving;
                    Messenger.Default.Send(new NotifyAudioFileEditionStarted());
                    break;
                case OperationProcess.SearchDuplicates:
                    this.Status = ResourceStrings.SearchingDuplicates;
                    break;
                case OperationProcess.ComputeFingerprint:
                    this.Status = ResourceStrings.ComputingFingerprint;
                    break;
            }

            this.view.StartBackgroundProcess(op);
        }

        /// <summary>
        /// Must receive the same operation that was passed to StartLongProcess so each history
        /// edition or edition message is closed by its counterpart. It always resets the status to
        /// Ready, stops the view's background display and sets Progress back to 0.
        /// </summary>
        private void StopLongProcess(OperationProcess op)
        {
            switch(op)
            {
                case OperationProcess.TagFromFingerprint:
                    HistoryManager.Instance.StopAudioFileEdition(op.ToString());
                    break;
                case OperationProcess.GetLyrics:
                    HistoryManager.Instance.StopAudioFileEdition(op.ToString());
                    break;
                case OperationProcess.OpenItems:
                    HistoryManager.Instance.StopAudioFileEdition(op.ToString());
                    break;
                case OperationProcess.SaveItems:
                    Messenger.Default.Send(new NotifyAudioFileEditionStopped());
                    break;
            }

            this.Status = ResourceStrings.Ready;
            this.view.StopBackgroundProcess(op);
            this.Progress = 0;
        }

        #endregion
    }
}
