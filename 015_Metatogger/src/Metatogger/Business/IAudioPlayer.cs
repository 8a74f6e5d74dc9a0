/*
 * Playback contract for the UI: the current file, duration, settable position, open and paused
 * state, and play, pause-resume and stop commands, with change notifications.
 */
using System;
using System.ComponentModel;
using DevExpress.Mvvm;
using Metatogger.Data;

namespace Metatogger.Business;

public interface IAudioPlayer : INotifyPropertyChanged
{
    AudioFile CurrentAudioFile { get; }
    TimeSpan Duration { get; }
    TimeSpan Position { get; set; }
    bool IsOpen { get; }
    bool IsPaused { get; }
    DelegateCommand PauseResumeCommand { get; }
    DelegateCommand PlayCommand { get; }
    DelegateCommand StopCommand { get; }
}
