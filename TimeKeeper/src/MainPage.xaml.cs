/*
 * Main page that takes the shared view model as its binding source and follows its navigation
 * requests. It keeps the phone from locking while the stopwatch or the timer runs, calling the
 * preventer only when the combined running state changes.
 */
using System;
using Microsoft.Phone.Controls;

namespace TimeKeeper
{
  public partial class MainPage : PhoneApplicationPage
  {
    #region Property

    private bool screenLockPrevented;

    #endregion

    #region Constructor

    public MainPage()
    {
      InitializeComponent();
      var viewModel = MainPageViewModel.Instance;
      DataContext = viewModel;

      // The notification's context must be a NavigateNotification, or the cast throws.
      viewModel.NavigateRequest.Raised += (sender, e) => NavigationService.Navigate(((NavigateNotification)e.Context).Uri);

      // The idle lock is off while the stopwatch or the timer runs.
      viewModel.StopwatchViewModel.IsRunning.Subscribe(_ => UpdateScreenLock());
      viewModel.TimerViewModel.IsRunning.Subscribe(_ => UpdateScreenLock());
    }

    #endregion

    #region Method

    private void UpdateScreenLock()
    {
      var viewModel = MainPageViewModel.Instance;
      var running = viewModel.StopwatchViewModel.IsRunning.Value || viewModel.TimerViewModel.IsRunning.Value;
      // Repeated calls with no change are skipped, so Enable and Disable alternate: starting the
      // timer while the stopwatch already runs calls neither.
      if (running == screenLockPrevented)
        return;
      screenLockPrevented = running;
      if (running)
        ScreenLockPreventer.Enable();
      else
        ScreenLockPreventer.Disable();
    }

    #endregion
  }
}
