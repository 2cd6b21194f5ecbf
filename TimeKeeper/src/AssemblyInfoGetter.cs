/*
 * Reads descriptive metadata from an assembly's attributes through reflection, by default from the
 * assembly holding this class. Each property does a fresh lookup on every read through one generic
 * helper and yields null when the attribute is absent. Version is the exception: it comes from the
 * assembly name instead.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

namespace TimeKeeper
{
  public sealed class AssemblyInfoGetter
  {
    #region Property

    public Assembly Assembly { get; private set; }
    public string Title { get { return QueryAttribute<AssemblyTitleAttribute>()?.Title; } }
    public string Description { get { return QueryAttribute<AssemblyDescriptionAttribute>()?.Description; } }
    public string Configuration { get { return QueryAttribute<AssemblyConfigurationAttribute>()?.Configuration; } }
    public string Company { get { return QueryAttribute<AssemblyCompanyAttribute>()?.Company; } }
    public string Product { get { return QueryAttribute<AssemblyProductAttribute>()?.Product; } }
    public string Copyright { get { return QueryAttribute<AssemblyCopyrightAttribute>()?.Copyright; } }
    public string Trademark { get { return QueryAttribute<AssemblyTrademarkAttribute>()?.Trademark; } }
    public string Culture { get { return QueryAttribute<AssemblyCultureAttribute>()?.Culture; } }
    /// <summary>
    /// Nullable so that an absent ComVisibleAttribute reads as null rather than false.
    /// </summary>
    public bool? ComVisible { get { return QueryAttribute<ComVisibleAttribute>()?.Value; } }
    public string Guid { get { return QueryAttribute<GuidAttribute>()?.Value; } }
    /// <summary>
    /// Taken from the assembly name, not from an attribute.
    /// </summary>
    public Version Version { get { return Assembly.GetName().Version; } }
    public string FileVersion { get { return QueryAttribute<AssemblyFileVersionAttribute>()?.Version; } }
    public string NeutralLanguage { get { return QueryAttribute<NeutralResourcesLanguageAttribute>()?.CultureName; } }
    public string TwitterAccount { get { return QueryAttribute<AssemblyTwitterAccountAttribute>()?.Account; } }
    public string BlogUrl { get { return QueryAttribute<AssemblyUrlAttribute>()?.Url; } }

    #endregion

    #region Constructor

    public AssemblyInfoGetter()
      : this(Assembly.GetExecutingAssembly())
    {
    }

    public AssemblyInfoGetter(Assembly assembly)
    {
      // Rejected up front because every property reads from this assembly.
      if (assembly == null)
        throw new ArgumentNullException();
      Assembly = assembly;
    }

    #endregion

    #region Method

    private T QueryAttribute<T>() where T : Attribute
    {
      // Returns null when the attribute is not applied, and the null-conditional accesses in the
      // properties turn that into a null result.
      return (T)Attribute.GetCustomAttribute(Assembly, typeof(T));
    }

    #endregion
  }
}
