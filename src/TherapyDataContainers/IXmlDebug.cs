using System.Xml;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// A container that can write itself as XML for debugging.
    /// </summary>
    public interface IXmlDebug
    {
        XmlNode ToXml(XmlDocument document);
    }
}
