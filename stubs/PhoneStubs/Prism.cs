// Stand-in for Prism 4 (Microsoft.Practices.Prism), which no registry serves: the view models' base class
// and the interaction request by which a view model asks its view to act.
using System;
using System.ComponentModel;

namespace Microsoft.Practices.Prism.ViewModel
{
  public abstract class NotificationObject : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
  public class Notification { }

  public class InteractionRequestedEventArgs : EventArgs
  {
    public InteractionRequestedEventArgs(Notification context)
    {
      Context = context;
    }

    public Notification Context { get; private set; }
  }

  public class InteractionRequest<T> where T : Notification
  {
    public event EventHandler<InteractionRequestedEventArgs> Raised;

    public void Raise(T context)
    {
      Raised?.Invoke(this, new InteractionRequestedEventArgs(context));
    }
  }
}
