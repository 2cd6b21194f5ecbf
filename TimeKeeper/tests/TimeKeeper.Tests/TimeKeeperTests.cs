/*
 * Runs the TimeKeeper app in process once for the whole test run and tests its pages and view
 * models. The tests cover trial limits against the full version, the stopwatch's and timer's
 * commands, timer settings kept across closing, the about page, the idle lock and the time
 * display. All tests share one app, one MainPageViewModel.Instance and one isolated store, so
 * parallel runs are turned off. Phone's static constructor runs on first use and wipes storage
 * before the app starts. Its helpers press commands only when they are enabled and poll conditions
 * with a timeout.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Reactive.Bindings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimeKeeper.Tests
{
  /// <summary>
  /// One app for the whole run, as on the phone: created on a clean store, launched, and showing the
  /// start page.
  /// </summary>
  internal static class Phone
  {
    public static readonly PhoneApplicationFrame Frame;
    public static readonly object StartPage;

    static Phone()
    {
      // Relative paths then resolve from the test output folder.
      Directory.SetCurrentDirectory(AppContext.BaseDirectory);
      // Each test run keeps its own isolated storage: both test hosts would share one otherwise.
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppContext.BaseDirectory);
      // Removing the store means no settings or sessions from an earlier run are left when the app
      // starts.
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        store.Remove();
      Frame = (PhoneApplicationFrame)new App().RootVisual;
      // Launching is raised before the first navigation, as on the phone.
      PhoneApplicationService.Current.RaiseLaunching();
      Frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
      StartPage = Frame.Content;
    }

    public static void Press(ReactiveCommand command)
    {
      // A disabled command is skipped rather than run, like a tap on a disabled button.
      if (command.CanExecute())
        command.Execute();
    }

    public static bool[] Enabled(params ReactiveCommand[] commands)
    {
      return commands.Select(command => command.CanExecute()).ToArray();
    }

    public static void WaitFor(Func<bool> condition, int seconds = 10)
    {
      // Polls every 20 ms and fails once the deadline has passed; the condition is checked first,
      // so one that is already true never fails.
      var deadline = DateTime.Now.AddSeconds(seconds);
      while (!condition())
      {
        Assert.True(DateTime.Now < deadline, "timed out");
        Thread.Sleep(20);
      }
    }

    /// <summary>
    /// Runs the body as the full version, then goes back to the store's answer.
    /// </summary>
    public static void AsFullVersion(Action body)
    {
      LicenseInformation.PaidForTests = true;
      // Check runs again after each change so that TrialChecker follows the new answer, and
      // finally restores the trial even when the body fails.
      TrialChecker.Check();
      try { body(); }
      finally
      {
        LicenseInformation.PaidForTests = false;
        TrialChecker.Check();
      }
    }
  }

  public class TimeKeeperTests
  {
    private readonly PhoneApplicationFrame frame = Phone.Frame;

    [Fact]
    public void StartShowsMainPageUnderTheTrialAndStartsTheAnalyticsSession()
    {
      var page = Assert.IsType<MainPage>(Phone.StartPage);
      Assert.Same(MainPageViewModel.Instance, page.DataContext);
      Assert.True(TrialChecker.IsTrial);
      // In the trial, the timer's longest duration is one minute.
      Assert.Equal(TimeSpan.FromMinutes(1), MainPageViewModel.Instance.TimerViewModel.MaxDuration.Value);

      // The analytics library stores its paused session when the app is deactivated.
      PhoneApplicationService.Current.RaiseDeactivated();
      // Some folder of the store must now hold a file; Activated is raised afterwards so the app
      // is active again for the other tests.
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
        Assert.NotEmpty(store.GetDirectoryNames("*").SelectMany(folder => store.GetFileNames(folder + "/*")));
      PhoneApplicationService.Current.RaiseActivated();
    }

    [Fact]
    public void StopwatchStartsLapsStopsAndResetsWithThreeLapsInATrial()
    {
      var stopwatch = new StopwatchViewModel();
      var commands = new[] { stopwatch.StartCommand, stopwatch.StopCommand, stopwatch.LapCommand, stopwatch.ResetCommand };
      // States come in the order start, stop, lap, reset, and at first only start is enabled.
      Assert.Equal(new[] { true, false, false, false }, Phone.Enabled(commands));
      Phone.Press(stopwatch.StartCommand);
      Assert.Equal(new[] { false, true, true, false }, Phone.Enabled(commands));
      Phone.WaitFor(() => stopwatch.Elapsed.Value.Overall > TimeSpan.FromMilliseconds(250));
      // Five laps are pressed, but the trial keeps three, numbered from 1.
      for (int i = 0; i < 5; i++)
        Phone.Press(stopwatch.LapCommand);
      Assert.Equal(3, stopwatch.LapTimeHistory.Count);
      Assert.Equal(new uint[] { 1, 2, 3 }, stopwatch.LapTimeHistory.Select(lap => lap.Index));

      Phone.Press(stopwatch.StopCommand);
      var stopped = stopwatch.Elapsed.Value.Overall;
      // After stopping, the elapsed time must not move during 250 ms.
      Thread.Sleep(250);
      Assert.Equal(stopped, stopwatch.Elapsed.Value.Overall);
      Assert.Equal(new[] { true, false, false, true }, Phone.Enabled(commands));

      Phone.Press(stopwatch.ResetCommand);
      Assert.Empty(stopwatch.LapTimeHistory);
      Assert.Equal(TimeSpan.Zero, stopwatch.Elapsed.Value.Overall);
      Assert.True(stopwatch.StartCommand.CanExecute());

      Phone.AsFullVersion(() =>
      {
        var full = new StopwatchViewModel();
        Phone.Press(full.StartCommand);
        for (int i = 0; i < 5; i++)
          Phone.Press(full.LapCommand);
        Assert.Equal(5, full.LapTimeHistory.Count);
        Phone.Press(full.StopCommand);
      });
    }

    [Fact]
    public void TimerCountsDownRingsAndVibratesStopsRewindsAndStartsAgain()
    {
      var timer = new TimerViewModel();
      timer.Duration.Value = TimeSpan.FromSeconds(2);
      Assert.Equal(new[] { true, false }, Phone.Enabled(timer.StartCommand, timer.StopCommand));
      var devices = new StringWriter();
      var error = Console.Error;
      // The speaker and vibration report on standard error. It is captured in a synchronized
      // writer because those writes may come from a thread other than the test's.
      Console.SetError(TextWriter.Synchronized(devices));
      try
      {
        Phone.Press(timer.StartCommand);
        Assert.False(timer.StartCommand.CanExecute());
        Phone.WaitFor(() => timer.CurrentTime.Value == TimeSpan.Zero);
        Phone.WaitFor(() => devices.ToString().Contains("vibration: buzzing"));
        Assert.Equal(100d, timer.Progress.Value);
        Assert.Contains("speaker: playing", devices.ToString());

        // Stopping silences the speaker, rewinds to the set duration and puts progress back to
        // zero.
        Phone.Press(timer.StopCommand);
        Assert.Contains("speaker: stopped", devices.ToString());
        Assert.Equal(TimeSpan.FromSeconds(2), timer.CurrentTime.Value);
        Assert.Equal(0d, timer.Progress.Value);

        Phone.Press(timer.StartCommand);
        Assert.True(timer.IsRunning.Value);
        Phone.WaitFor(() => timer.CurrentTime.Value < TimeSpan.FromSeconds(2));
        Phone.Press(timer.StopCommand);
      }
      finally
      {
        // Standard error is restored even when an assert fails.
        Console.SetError(error);
      }
      // The full version raises the longest duration to one day.
      Phone.AsFullVersion(() => Assert.Equal(TimeSpan.FromDays(1), new TimerViewModel().MaxDuration.Value));
    }

    [Fact]
    public void TimerSettingsOutliveClosingAndMissingOnesAreRefused()
    {
      var timer = MainPageViewModel.Instance.TimerViewModel;
      timer.Duration.Value = TimeSpan.FromSeconds(42);
      timer.Ring.Value = false;
      timer.Vibrate.Value = false;
      // Closing saves the timer's settings. The values are then changed, so the check after
      // Launching proves they were loaded from storage.
      PhoneApplicationService.Current.RaiseClosing();

      timer.Duration.Value = TimeSpan.Zero;
      timer.Ring.Value = true;
      timer.Vibrate.Value = true;
      PhoneApplicationService.Current.RaiseLaunching();
      Assert.Equal(TimeSpan.FromSeconds(42), timer.Duration.Value);
      Assert.False(timer.Ring.Value);
      Assert.False(timer.Vibrate.Value);

      // A fresh timer's settings with the Ring element removed are incomplete, and OnDeserialize
      // must refuse them.
      var settings = new XElement("Settings");
      new TimerViewModel().OnSerialize(settings);
      settings.Element("Ring").Remove();
      Assert.False(timer.OnDeserialize(settings));
    }

    [Fact]
    public void AboutCommandShowsAboutPageWithTheAppsTitleAndVersion()
    {
      MainPageViewModel.Instance.AboutCommand.Execute();

      Assert.IsType<AboutPage>(frame.Content);
      var info = new AssemblyInfoGetter();
      Assert.Equal("TimeKeeper", info.Title);
      Assert.Equal(new Version(1, 0, 0, 0), info.Version);
      Assert.NotNull(info.TwitterAccount);
    }

    [Fact]
    public void IdleLockIsOffWhileTheStopwatchOrTheTimerRuns()
    {
      var viewModel = MainPageViewModel.Instance;
      var service = PhoneApplicationService.Current;
      // The shared view model may still hold another test's duration, so one that the trial allows
      // is set first.
      viewModel.TimerViewModel.Duration.Value = TimeSpan.FromMinutes(1);

      Phone.Press(viewModel.StopwatchViewModel.StartCommand);
      Assert.Equal(IdleDetectionMode.Disabled, service.UserIdleDetectionMode);
      Phone.Press(viewModel.TimerViewModel.StartCommand);
      Phone.Press(viewModel.StopwatchViewModel.StopCommand);
      Assert.Equal(IdleDetectionMode.Disabled, service.UserIdleDetectionMode);
      Phone.Press(viewModel.TimerViewModel.StopCommand);
      // The idle lock comes back only once both the stopwatch and the timer have stopped.
      Assert.Equal(IdleDetectionMode.Enabled, service.UserIdleDetectionMode);
    }

    [Fact]
    public void TimeDisplayShowsItsTime()
    {
      var display = new TimeDisplay();
      Assert.Equal(TimeSpan.Zero, display.Time);
      display.Time = TimeSpan.FromSeconds(90);
      Assert.Equal(TimeSpan.FromSeconds(90), display.Time);
    }
  }
}
