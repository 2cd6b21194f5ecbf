/*
 * Single-use assembly attribute holding a URL string, read back through
 * AssemblyInfoGetter.BlogUrl.
 */
using System;

namespace TimeKeeper
{
  [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
  public class AssemblyUrlAttribute : Attribute
  {
    #region Property

    public string Url { get; private set; }

    #endregion

    #region Constructor

    public AssemblyUrlAttribute(string url)
    {
      Url = url;
    }

    #endregion
  }
}
