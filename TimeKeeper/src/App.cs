using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace TimeKeeper
{
  /// <summary>
  /// The start that the phone calls: checks the trial before any view model exists, restores the
  /// timer's settings and starts the analytics session when launched or activated, and saves the
  /// settings when deactivated or closed.
  /// </summary>
  public class App : Application
  {
    #region Property

    private const string AnalyticsKey = "TIMEKEEPER-ANALYTICS-KEY";
    private const string SettingsFile = "TimerSettings.xml";

    #endregion

    #region Constructor

    public App()
    {
      var service = new PhoneApplicationService();
      TrialChecker.Check();
      RootVisual = new PhoneApplicationFrame();

      service.Launching += (sender, e) => OnStart();
      service.Activated += (sender, e) => OnStart();
      service.Deactivated += (sender, e) => SaveSettings();
      service.Closing += (sender, e) => SaveSettings();
    }

    #endregion

    #region Method

    private static void OnStart()
    {
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
      {
        if (store.FileExists(SettingsFile))
        {
          using (var stream = store.OpenFile(SettingsFile, FileMode.Open, FileAccess.Read))
            MainPageViewModel.Instance.TimerViewModel.OnDeserialize(XElement.Load(stream));
        }
      }
      ZalnoRen.Api.StartSession(AnalyticsKey);
    }

    private static void SaveSettings()
    {
      var settings = new XElement("Settings");
      MainPageViewModel.Instance.TimerViewModel.OnSerialize(settings);
      using (var store = IsolatedStorageFile.GetUserStoreForApplication())
      using (var stream = store.CreateFile(SettingsFile))
        settings.Save(stream);
    }

    #endregion
  }
}
