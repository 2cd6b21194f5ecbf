/*
 * Presents a CountdownTimer to the timer screen by passing through its reactive properties and
 * wiring Start and Stop commands to it. It also exposes a maximum duration of one minute in trial
 * mode and one day otherwise. It saves and restores the user's duration, ring and vibrate choices
 * as child XML elements.
 */
using System;
using System.Xml.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Microsoft.Phone.Reactive;

namespace TimeKeeper
{
  public class TimerViewModel : ISerializable
  {
    #region Property

    public string Title { get { return "定时器"; } }
    private readonly CountdownTimer timer;
    public ReactiveProperty<bool> IsRunning { get { return timer.IsRunning; } }
    public ReactiveProperty<TimeSpan> Duration { get { return timer.Duration; } }
    public ReactiveProperty<TimeSpan> MaxDuration { get; private set; }
    public ReactiveProperty<TimeSpan> CurrentTime { get { return timer.CurrentTime; } }
    public ReactiveProperty<double> Progress { get { return timer.Progress; } }
    public ReactiveProperty<bool> Ring { get { return timer.Ring; } }
    public ReactiveProperty<bool> Vibrate { get { return timer.Vibrate; } }

    #endregion

    #region Constructor

    public TimerViewModel()
    {
      // Read at construction, so TrialChecker.Check must already have run for the trial limit to
      // take effect.
      var max = TrialChecker.IsTrial ? TimeSpan.FromMinutes(1) : TimeSpan.FromDays(1);
      MaxDuration = new ReactiveProperty<TimeSpan>(max, ReactivePropertyMode.DistinctUntilChanged);
      timer = new CountdownTimer();

      // Start is enabled only while stopped, Stop only while running.
      StartCommand = IsRunning.Select(value => !value).ToReactiveCommand(initialValue: true);
      StopCommand = IsRunning.ToReactiveCommand(initialValue: true);

      StartCommand.Subscribe(_ => timer.Start());
      StopCommand.Subscribe(_ => timer.Stop());
    }

    #endregion

    #region Command

    public ReactiveCommand StartCommand { get; private set; }
    public ReactiveCommand StopCommand { get; private set; }

    #endregion

    #region ISerializable

    public void OnSerialize(XElement parent)
    {
      // TimeSpan.ToString output is a format that TimeSpan.Parse reads back, and the bool elements
      // hold text that bool.Parse accepts.
      parent.Add(new XElement("Duration", Duration.Value.ToString()));
      parent.Add(new XElement("Ring", Ring.Value));
      parent.Add(new XElement("Vibrate", Vibrate.Value));
    }

    public bool OnDeserialize(XElement parent)
    {
      try
      {
        // Fields are assigned in order, so a failure on Ring or Vibrate leaves the earlier values
        // already applied. A missing element throws on .Value and is reported as false.
        Duration.Value = TimeSpan.Parse(parent.Element("Duration").Value);
        Ring.Value = bool.Parse(parent.Element("Ring").Value);
        Vibrate.Value = bool.Parse(parent.Element("Vibrate").Value);
        return true;
      }
      catch { return false; }
    }

    #endregion
  }
}
