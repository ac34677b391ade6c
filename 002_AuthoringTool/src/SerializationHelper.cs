using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace AuthoringTool
{
    public static class SerializationHelper
    {
        /// <summary>
        /// A copy of obj that shares no object with it, made by serializing its whole graph;
        /// fields marked [NonSerialized] are left at their defaults in the copy. null gives null.
        /// </summary>
        public static T DeepCopy<T>(this T obj) where T : IDeepCopieable
        {
            if (obj == null)
            {
                return default(T);
            }

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
