using System.Collections.Generic;
using System.Xml;

namespace Zentevik.Obtedex.TherapyDataContainers.Utilities
{
    public static class XMLUtility
    {
        /// <summary>
        /// Appends a Data element with the number of samples to parent and, unless countOnly is
        /// set, one Value child per sample, in list order.
        /// </summary>
        public static void ToXmlData<T>(XmlDocument document, XmlElement parent, List<T> data, bool countOnly)
        {
            XmlElement dataNode = document.CreateElement("Data");
            dataNode.SetAttribute("Count", data.Count.ToString());
            if (!countOnly)
            {
                foreach (T value in data)
                {
                    XmlElement valueNode = document.CreateElement("Value");
                    valueNode.InnerText = value.ToString();
                    dataNode.AppendChild(valueNode);
                }
            }
            parent.AppendChild(dataNode);
        }
    }
}
