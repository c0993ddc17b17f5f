using System.Windows;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


namespace TalvoNo.Utility
{
    /// <summary>
    /// DeepCopyHelper class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class DeepCopyHelper<T>
    {
        /// <summary>
        /// sourceObject property
        /// copy source
        /// </summary>
        public T SourceObject
        {
            set
            {
                sourceObject = value;
            }
        }

        /// <summary>
        /// sourceObject data
        /// </summary>
        private T sourceObject;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceObject"></param>
        public DeepCopyHelper(T sourceObject)
        {
            this.sourceObject = sourceObject;
        }

        /// <summary>
        /// Deep copy
        /// </summary>
        /// <returns></returns>
        public T DeepCopy()
        {
            // Copies by round-tripping the whole object graph through an in-memory binary stream,
            // so T and everything it references must be marked serializable or Serialize throws.
            // The stream is closed even when serialization fails.
            T retData;
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            try
            {
                bf.Serialize(ms, this.sourceObject);
                // Rewind before reading back; Deserialize would otherwise start at the end of the
                // written data.
                ms.Position = 0;

                retData = (T)bf.Deserialize(ms);
            }
            finally
            {
                ms.Close();
            }

            return retData;
        }
    }
}
