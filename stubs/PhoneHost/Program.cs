// The phone's part: stands in for the phone that loads the app. In the app's folder it creates App,
// raises Launching, navigates to the start page that WMAppManifest.xml names and says which page shows;
// at the end of its input it raises Closing and gives the app the seconds the phone gives before it ends.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var app = new TimeKeeper.App();
PhoneApplicationService.Current.RaiseLaunching();

var startPage = (string)XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage");
var frame = (PhoneApplicationFrame)app.RootVisual;
frame.Navigate(new Uri("/" + startPage, UriKind.Relative));
Console.WriteLine("showing " + frame.Content.GetType().FullName);

while (Console.ReadLine() != null)
{
}
PhoneApplicationService.Current.RaiseClosing();
Thread.Sleep(TimeSpan.FromSeconds(10));
Environment.Exit(0);
