/*
 * Immutable list entry pairing a lap's 1-based number, assigned by StopwatchViewModel, with its
 * overall and split times.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace TimeKeeper
{
  public class LapTimeViewModel : NotificationObject
  {
    #region Property

    public uint Index { get; private set; }
    public ElapsedTime Elapsed { get; private set; }

    #endregion

    #region Constructor

    public LapTimeViewModel(uint index, ElapsedTime elapsed)
    {
      Index = index;
      Elapsed = elapsed;
    }

    #endregion
  }
}
