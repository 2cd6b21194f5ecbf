/*
 * Counts a set duration down one second at a time and, on reaching zero, loops a ringtone and
 * repeats a vibration until stopped. State lives in reactive properties so a view model can bind
 * to them. Ticks arrive through the dispatcher, so every update happens on the UI thread. Start
 * counts down from CurrentTime. Stop cancels the countdown, silences the alarm and rewinds
 * CurrentTime to Duration, so Stop must follow each finished run to clear the alarm.
 */
using System;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Microsoft.Phone.Reactive;
using Microsoft.Practices.Prism.ViewModel;

namespace TimeKeeper
{
  public class CountdownTimer : NotificationObject
  {
    #region Property

    public ReactiveProperty<bool> IsRunning { get; private set; }
    public ReactiveProperty<TimeSpan> Duration { get; private set; }
    public ReactiveProperty<TimeSpan> CurrentTime { get; private set; }
    public ReactiveProperty<double> Progress { get; private set; }
    public ReactiveProperty<bool> Ring { get; private set; }
    public ReactiveProperty<bool> Vibrate { get; private set; }
    private IDisposable TimerKiller { get; set; }
    private readonly MediaRepeater player;

    #endregion

    #region Constructor

    public CountdownTimer()
    {
      IsRunning = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
      Duration = new ReactiveProperty<TimeSpan>(TimeSpan.Zero, ReactivePropertyMode.DistinctUntilChanged);
      // CurrentTime follows every change to Duration while the countdown can also write to it, so
      // editing Duration resets the remaining time.
      CurrentTime = Duration.ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged);
      Progress = new ReactiveProperty<double>(0, ReactivePropertyMode.DistinctUntilChanged);
      Ring = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged);
      Vibrate = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged);
      player = new MediaRepeater(new Uri("Audio/Ringtone.wav", UriKind.Relative));
    }

    #endregion

    #region Method

    public void Start()
    {
      var vibrateDuration = TimeSpan.FromMilliseconds(1000);
      var vibrateInterval = TimeSpan.FromMilliseconds(480);
      IsRunning.Value = true;

      // A zero or negative remaining time skips the countdown and fires the alarm at once with
      // full progress.
      if (CurrentTime.Value <= TimeSpan.Zero)
      {
        Progress.Value = 100d;
        if (Ring.Value) player.Play();
        if (Vibrate.Value) VibrateRepeater.Start(vibrateDuration, vibrateInterval);
      }
      else
      {
        TimerKiller = Observable
          .Interval(TimeSpan.FromSeconds(1))
          .ObserveOnDispatcher()
          .Subscribe(_ =>
          {
            CurrentTime.Value = CurrentTime.Value.Subtract(TimeSpan.FromSeconds(1));
            // Percent of Duration elapsed. For example, a Duration of 60 s with 45 s left gives
            // (60 - 45) * 100 / 60 = 25. A zero Duration divides by zero, hence the NaN and
            // infinity guard below.
            var value = (Duration.Value.TotalSeconds - CurrentTime.Value.TotalSeconds) * 100d / Duration.Value.TotalSeconds;
            Progress.Value = double.IsNaN(value) || double.IsInfinity(value) ? 0 : value;

            if (CurrentTime.Value > TimeSpan.Zero)
              return;
            if (TimerKiller != null)
              TimerKiller.Dispose();
            TimerKiller = null;

            if (Ring.Value) player.Play();
            if (Vibrate.Value) VibrateRepeater.Start(vibrateDuration, vibrateInterval);
          });
      }
    }

    public void Stop()
    {
      if (TimerKiller != null)
        TimerKiller.Dispose();
      TimerKiller = null;
      player.Stop();
      VibrateRepeater.Stop();
      IsRunning.Value = false;
      CurrentTime.Value = Duration.Value;
      Progress.Value = 0;
    }

    #endregion
  }
}
