/*
 * Root view model, created lazily on first access to Instance, that owns the stopwatch and timer
 * view models. The About command does not navigate by itself. It raises NavigateRequest with a
 * relative page URI and leaves the navigation to the view's subscribers.
 */
using System;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Microsoft.Phone.Reactive;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace TimeKeeper
{
  public class MainPageViewModel
  {
    #region Singleton

    private static MainPageViewModel instance;

    public static MainPageViewModel Instance
    {
      get { return instance ?? (instance = new MainPageViewModel()); }
    }

    #endregion

    #region Property

    public StopwatchViewModel StopwatchViewModel { get; private set; }
    public TimerViewModel TimerViewModel { get; private set; }

    #endregion

    #region Constructor

    private MainPageViewModel()
    {
      StopwatchViewModel = new StopwatchViewModel();
      TimerViewModel = new TimerViewModel();

      // Built with no condition source, so About stays executable.
      AboutCommand = new ReactiveCommand();

      AboutCommand.Subscribe(_ => OnAboutExecute());
    }

    #endregion

    #region Command：About

    public ReactiveCommand AboutCommand { get; private set; }

    private void OnAboutExecute()
    {
      var uri = new Uri("/View/AboutPage.xaml", UriKind.Relative);
      NavigateRequest.Raise(new NavigateNotification(uri));
    }

    #endregion

    #region Event

    private InteractionRequest<NavigateNotification> navigateRequest;

    public InteractionRequest<NavigateNotification> NavigateRequest
    {
      // Created on first read, so the subscribing view and the raising command share one request
      // object.
      get { return navigateRequest ?? (navigateRequest = new InteractionRequest<NavigateNotification>()); }
    }

    #endregion
  }
}
