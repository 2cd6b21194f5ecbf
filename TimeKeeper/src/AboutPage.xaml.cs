/*
 * Code-behind for a phone page whose only work is loading its XAML-defined layout.
 */
using Microsoft.Phone.Controls;

namespace TimeKeeper
{
  public partial class AboutPage : PhoneApplicationPage
  {
    #region Constructor

    public AboutPage()
    {
      InitializeComponent();
    }

    #endregion
  }
}
