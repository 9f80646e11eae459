/*
 * Common contract for items and properties: writing and reading XML, copying content into a
 * package folder, and validation that returns messages.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner
{
    public interface ISerializableItem
    {
        bool IsSerializable { get; }
        string SerializationName { get; }
        void Serialize(XContainer parent);
        void Deserialize(XElement element);
        void PackContentToPackage(string baseDir);
        ICollection<IMessage> Check();
    }
}
