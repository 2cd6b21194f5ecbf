/*
 * Assembly-level attribute, applicable at most once, carrying an account name that
 * AssemblyInfoGetter exposes as TwitterAccount.
 */
using System;

namespace TimeKeeper
{
  [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
  public class AssemblyTwitterAccountAttribute : Attribute
  {
    #region Property

    public string Account { get; private set; }

    #endregion

    #region Constructor

    public AssemblyTwitterAccountAttribute(string account)
    {
      Account = account;
    }

    #endregion
  }
}
