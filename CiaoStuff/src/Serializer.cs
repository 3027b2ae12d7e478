using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;

namespace CiaoStuff
{
    /// <summary>
    /// Represents a Xml serializer
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Represents the available formatter types
        /// </summary>
        public enum FormatterType
        {
            SOAP ,
            Binary
        }

        /// <summary>
        /// Saves an object to a file
        /// </summary>
        /// <param name="o">The object you want to save</param>
        /// <param name="FileName">The destination file</param>
        public static void SaveObject(object o, string FileName, FormatterType Format)
        {
            // Any value other than Binary falls through to SOAP. File.Create replaces an existing
            // file, and the object must be serializable.
            if (Format == FormatterType.Binary)
            {
                BinaryFormatter bin = new BinaryFormatter();
                Stream fs = File.Create(FileName);
                bin.Serialize(fs, o);
                fs.Close();
            }
            else
            {
                SoapFormatter b = new SoapFormatter();
                Stream fs = File.Create(FileName);
                b.Serialize(fs, o);
                fs.Close();
            }
        }

        /// <summary>
        /// Loads an object from a specified file
        /// </summary>
        /// <param name="FileName">The file containg the serialized object</param>
        /// <returns>The object</returns>
        public static object LoadObject(string FileName, FormatterType Format)
        {
            // Format must match the one SaveObject used for this file, or null is returned.
            if (Format == FormatterType.Binary)
            {
                // Starts as an empty memory stream so the finally block always has something to
                // close, even when File.OpenRead throws.
                Stream fs = new MemoryStream();
                try
                {
                    BinaryFormatter b = new BinaryFormatter();
                    fs = File.OpenRead(FileName);
                    return b.Deserialize(fs);
                }
                catch
                {
                    // Any failure, such as a missing file, unreadable data or a format mismatch,
                    // returns null instead of throwing.
                    return null;
                }
                finally
                {
                    fs.Close();
                }
            }
            else
            {
                Stream fs = new MemoryStream();
                try
                {
                    SoapFormatter b = new SoapFormatter();
                    fs = File.OpenRead(FileName);
                    return b.Deserialize(fs);
                }
                catch
                {
                    return null;
                }
                finally
                {
                    fs.Close();
                }
            }
        }
    }
}
