/*
 * Prism interaction notification carrying the URI of the page to navigate to; the URI may be null.
 */
using System;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace TimeKeeper
{
  public class NavigateNotification : Notification
  {
    #region Property

    public Uri Uri { get; set; }

    #endregion

    #region Constructor

    public NavigateNotification(Uri uri = null)
    {
      Uri = uri;
    }

    #endregion
  }
}
