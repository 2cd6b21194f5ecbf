using System.Xml.Linq;

namespace TimeKeeper
{
  /// <summary>
  /// Settings that are saved into, and restored from, an XML element.
  /// </summary>
  public interface ISerializable
  {
    void OnSerialize(XElement parent);

    /// <summary>
    /// Returns false when the element does not hold the settings.
    /// </summary>
    bool OnDeserialize(XElement parent);
  }
}
