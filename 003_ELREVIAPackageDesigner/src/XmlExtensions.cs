/*
 * Adds a new child element to a container and returns it, so callers can keep appending to it.
 */
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner
{
    public static class XmlExtensions
    {
        public static XElement AddElement(this XContainer container, XName name, params object[] content)
        {
            var xml = new XElement(name, content);
            container.Add(xml);
            return xml;
        }
    }
}
