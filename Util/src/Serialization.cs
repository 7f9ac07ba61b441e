/*
 * Saves an object of a given type to an XML file and reads it back with XmlSerializer, opening and
 * closing the file within each call.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Util
{
    /// <summary>
    /// Reads and writes settings objects as XML files.
    /// </summary>
    public static class Serialization
    {
        public static object DeserializeFromXML(Type type, string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void SerializeToXML(Type type, object obj, string path)
        {
            // File.Create replaces any existing file's contents.
            using (var stream = File.Create(path))
            {
                new XmlSerializer(type).Serialize(stream, obj);
            }
        }
    }
}
