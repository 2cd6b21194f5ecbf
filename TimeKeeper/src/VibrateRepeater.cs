/*
 * Repeats a vibration pulse of the given length, separated by the given gap, until stopped. The
 * first pulse fires immediately; with 1000 ms and 480 ms, pulses start every 1480 ms. Start stops
 * any earlier run first.
 */
using System;
using Microsoft.Devices;
using Microsoft.Phone.Reactive;

namespace TimeKeeper
{
  public static class VibrateRepeater
  {
    #region Property

    private static IDisposable TimerKiller { get; set; }

    #endregion

    #region Method

    public static void Start(TimeSpan duration, TimeSpan interval)
    {
      Stop();
      TimerKiller = Observable
        .Timer(TimeSpan.Zero, duration + interval)
        .ObserveOnDispatcher()
        .Subscribe(_ => VibrateController.Default.Start(duration));
    }

    public static void Stop()
    {
      VibrateController.Default.Stop();
      if (TimerKiller != null)
        TimerKiller.Dispose();
      TimerKiller = null;
    }

    #endregion
  }
}
