/*
 * Wraps a Stopwatch with lap splitting and with reactive running and reset flags. LapStart
 * remembers the overall time of the last lap mark, so each split is measured from there. Elapsed
 * reads the current split without moving that mark, while Lap moves it.
 */
using System;
using System.Diagnostics;
using Reactive.Bindings;

namespace TimeKeeper
{
  public struct ElapsedTime
  {
    #region Property

    public TimeSpan Overall { get; set; }
    public TimeSpan Lap { get; set; }

    #endregion
  }

  public class LapStopwatch
  {
    #region Property

    private readonly Stopwatch stopwatch = new Stopwatch();
    public ReactiveProperty<bool> IsRunning { get; private set; }
    public ReactiveProperty<bool> CanReset { get; private set; }

    public ElapsedTime Elapsed
    {
      get
      {
        var elapsed = stopwatch.Elapsed;
        var lap = elapsed.Subtract(LapStart);
        return new ElapsedTime { Overall = elapsed, Lap = lap };
      }
    }

    private TimeSpan LapStart { get; set; }

    #endregion

    #region Constructor

    public LapStopwatch()
    {
      IsRunning = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
      CanReset = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
      LapStart = TimeSpan.Zero;
    }

    #endregion

    #region Method

    public void Start()
    {
      if (IsRunning.Value)
        throw new InvalidOperationException("タイマーは実行中です");
      stopwatch.Start();
      IsRunning.Value = true;
      CanReset.Value = false;
    }

    public void Stop()
    {
      // Pausing keeps the accumulated time, so a later Start resumes rather than restarts. It also
      // enables CanReset.
      stopwatch.Stop();
      IsRunning.Value = false;
      CanReset.Value = true;
    }

    public ElapsedTime Lap()
    {
      var elapsed = stopwatch.Elapsed;
      // With marks at 5 s and 12 s, the second call returns Overall 12 s and Lap 7 s.
      var lap = elapsed.Subtract(LapStart);
      LapStart = elapsed;
      return new ElapsedTime { Overall = elapsed, Lap = lap };
    }

    public void Reset()
    {
      if (IsRunning.Value)
        throw new InvalidOperationException("タイマーは実行中です");
      // Zeroes both the stopwatch and the lap mark so the next split counts from zero.
      stopwatch.Reset();
      CanReset.Value = false;
      LapStart = TimeSpan.Zero;
    }

    #endregion
  }
}
