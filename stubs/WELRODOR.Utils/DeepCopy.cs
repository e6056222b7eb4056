// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace WELRODOR.Utils
{
    /// <summary>Deep copies of [Serializable] object graphs (through binary serialization).</summary>
    public static class DeepCopy
    {
        /// <summary>A deep copy of <paramref name="source"/>; null gives null. The type must be [Serializable].</summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
            {
                return default(T);
            }

            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
