/*
 * Drives the stopwatch screen. Four commands start, stop, lap and reset a LapStopwatch, and their
 * enabled state follows its IsRunning and CanReset flags plus CanLap. While the stopwatch runs, a
 * 100 ms dispatcher timer copies its reading into Elapsed for display. Each lap adds a numbered
 * entry to LapTimeHistory.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Microsoft.Phone.Reactive;

namespace TimeKeeper
{
  public class StopwatchViewModel
  {
    #region Property

    public string Title { get { return "码表"; } }
    private readonly LapStopwatch stopwatch = new LapStopwatch();
    public ReactiveProperty<bool> IsRunning { get { return stopwatch.IsRunning; } }
    public ReactiveProperty<bool> CanReset { get { return stopwatch.CanReset; } }
    public ReactiveProperty<ElapsedTime> Elapsed { get; private set; }
    public ObservableCollection<LapTimeViewModel> LapTimeHistory { get; private set; }
    private IDisposable TimerKiller { get; set; }
    public ReactiveProperty<bool> CanLap { get; private set; }

    #endregion

    #region Constructor

    public StopwatchViewModel()
    {
      Elapsed = new ReactiveProperty<ElapsedTime>(stopwatch.Elapsed, ReactivePropertyMode.DistinctUntilChanged);
      LapTimeHistory = new ObservableCollection<LapTimeViewModel>();
      TimerKiller = null;

      // CombineLatest fires only once both sources have emitted, and the collection emits only on
      // change, so the selector reads Count directly. In trial mode laps stop at three: with Count
      // at 3, CanLap is false even while running.
      CanLap = Observable.FromEvent<NotifyCollectionChangedEventArgs>(LapTimeHistory, "CollectionChanged")
        .CombineLatest(IsRunning, (left, right) => TrialChecker.IsTrial ? right && LapTimeHistory.Count < 3 : right)
        .ToReactiveProperty(mode: ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

      // Clear raises CollectionChanged even on an empty list. That gives CombineLatest its first
      // collection event, so CanLap holds a value before any lap is taken.
      LapTimeHistory.Clear(); // Design Time への対策

      // Start is allowed only while stopped; Stop only while running; Lap while CanLap; Reset only
      // after a stop.
      StartCommand = IsRunning.Select(value => !value).ToReactiveCommand(initialValue: true);
      StopCommand = IsRunning.ToReactiveCommand(initialValue: true);
      LapCommand = CanLap.ToReactiveCommand(initialValue: true);
      ResetCommand = CanReset.ToReactiveCommand(initialValue: true);

      StartCommand.Subscribe(_ => OnStartExecute());
      StopCommand.Subscribe(_ => OnStopExecute());
      LapCommand.Subscribe(_ => OnLapExecute());
      ResetCommand.Subscribe(_ => OnResetExecute());
    }

    #endregion

    #region Command：Start

    public ReactiveCommand StartCommand { get; private set; }

    private void OnStartExecute()
    {
      var elapsed = stopwatch.Elapsed;
      var ms = 100; // 100ms 間隔を生成する
      // Delay to the next 100 ms boundary of the overall time. With 250 ms elapsed, 250 - 200 =
      // 50, so the first tick lands at 300 ms. At 0 ms the delay is a full 100 ms.
      var dueTime = ms - (elapsed.Overall.Milliseconds - elapsed.Overall.Milliseconds / ms * ms);
      stopwatch.Start();
      TimerKiller = Observable
        .Timer(TimeSpan.FromMilliseconds(dueTime), TimeSpan.FromMilliseconds(ms))
        .ObserveOnDispatcher()
        .Subscribe(_ => Elapsed.Value = stopwatch.Elapsed);
    }

    #endregion

    #region Command：Stop

    public ReactiveCommand StopCommand { get; private set; }

    private void OnStopExecute()
    {
      stopwatch.Stop();
      if (TimerKiller != null)
        TimerKiller.Dispose();
      TimerKiller = null;
    }

    #endregion

    #region Command：Lap

    public ReactiveCommand LapCommand { get; private set; }

    private void OnLapExecute()
    {
      // Numbered from 1, computed before the new entry is added.
      var index = (uint)LapTimeHistory.Count + 1;
      var lap = stopwatch.Lap();
      LapTimeHistory.Add(new LapTimeViewModel(index, lap));
    }

    #endregion

    #region Command：Reset

    public ReactiveCommand ResetCommand { get; private set; }

    private void OnResetExecute()
    {
      stopwatch.Reset();
      LapTimeHistory.Clear();
      // Pushes the zeroed reading to the display, since no timer tick arrives while stopped.
      Elapsed.Value = stopwatch.Elapsed;
    }

    #endregion
  }
}
