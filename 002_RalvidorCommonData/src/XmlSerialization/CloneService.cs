/*
 * Deep-copies an object by serializing it to an in-memory XML stream and deserializing it again,
 * so only what XmlSerializer writes, such as public read/write members, reaches the copy. Any
 * failure returns false with dst left at its default.
 */
using System;
using System.IO;

namespace Ralvidor.CommonData.XmlSerialization
{
    // www.codeproject.net/Articles/11503/A-Generic-Way-to-Clone-Any-Object-in-C
    // http://www.codeproject.net/Tips/434007/Deep-Copying-using-XmlSerializer
    public class CloneService
    {
        // will not work for some types
        public static bool Clone<T>(T src, out T dst)
        {
            dst = default(T);
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    var serializer = XmlSerializerService.GetXmlSerializer<T>();
                    serializer.Serialize(ms, src);
                    // Rewinds the stream so deserialization reads from the start of what was just
                    // written.
                    ms.Position = 0;
                    dst = (T)serializer.Deserialize(ms);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
