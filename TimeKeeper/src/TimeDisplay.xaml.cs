/*
 * User control that exposes the time to show as a bindable Time dependency property defaulting to
 * zero. Bindings set the value through SetValue directly, so logic added to the CLR setter would
 * not run.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TimeKeeper
{
  public partial class TimeDisplay : UserControl
  {
    #region Property

    public TimeSpan Time
    {
      get { return (TimeSpan)GetValue(TimeProperty); }
      set { SetValue(TimeProperty, value); }
    }

    public static readonly DependencyProperty TimeProperty =
      DependencyProperty.Register("Time", typeof(TimeSpan), typeof(TimeDisplay), new PropertyMetadata(TimeSpan.Zero));

    #endregion

    #region Constructor

    public TimeDisplay()
    {
      InitializeComponent();
    }

    #endregion
  }
}
