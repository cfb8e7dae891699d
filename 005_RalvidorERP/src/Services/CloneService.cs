/*
 * Deep-copies an object graph by serializing it with BinaryFormatter into memory and deserializing
 * the result, so every object in the graph must be serializable.
 */
namespace Ralvidor.ERP.Services
{
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    internal static class CloneService
    {
        public static T DeepCopy<T>(this T objectToCopy)
        { 
            //Serializer the object
            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(memoryStream, objectToCopy);

            // Rewinds the stream so that deserialization reads from the first byte written.
            memoryStream.Position = 0;

            //Deserialize the serializer stream into object
            var copiedObject = (T)binaryFormatter.Deserialize(memoryStream);

            memoryStream.Close();
            memoryStream.Dispose();

            return copiedObject;
        }
    }
}
