using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace CommunicationObjects
{
    /// <summary>
    /// A simple serialization helper class
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Serialize an object to string
        /// </summary>
        /// <returns>serialized object</returns>
        public static string SerializeObject<T>(this T serializableObject)
        {
            // Uses the runtime type, so a derived object writes its own fields. DeSerializeObject
            // reads with typeof(T), so the reader must name that concrete type.
            XmlSerializer xmlSerializer = new XmlSerializer(serializableObject.GetType());
            //StringWriter returns wrong encoding string "utf-16" instead of wanted "utf-8", we'll use base64encoding to 
            //get it to work.
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, serializableObject);
                // The XML text, whose header declares utf-16, is sent as UTF-8 bytes in Base64.
                // The header is ignored when the text is read back through a StringReader.
                return Base64Encode(textWriter.ToString());
            }
        }

        /// <summary>
        /// Serialize an object to a file
        /// </summary>
        public static void SerializeObject<T>(T serializableObject, string filePathAndName)
        {
            // A null object writes no file and raises no error.
            if (serializableObject == null) { return; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                XmlSerializer xmlSerializer = new XmlSerializer(serializableObject.GetType());
                FileInfo f = new FileInfo(filePathAndName);
                // Creates any missing parent folders and does nothing if they already exist.
                f.Directory.Create();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    xmlSerializer.Serialize(memoryStream, serializableObject);
                    // Rewinds so XmlDocument reads from the start of what was just written.
                    memoryStream.Position = 0;
                    xmlDocument.Load(memoryStream);
                    xmlDocument.Save(filePathAndName);
                    memoryStream.Close();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Deserialize an object
        /// </summary>
        public static T DeSerializeObject<T>(string serializedObject)
        {
            // Null or empty input returns default(T), which is null for reference types.
            if (String.IsNullOrEmpty(serializedObject)) { return default(T); }

            T deserializedObject = default(T);

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                // Input that is not valid Base64 throws FormatException here.
                using (TextReader textReader = new StringReader(Base64Decode(serializedObject)))
                {
                    deserializedObject = (T)xmlSerializer.Deserialize(textReader);
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return deserializedObject;
        }

        /// <summary>
        /// Deserialize an object from a file
        /// </summary>
        /// <param name="fileName">the file to read the object from</param>
        public static T DeSerializeObjectFromFile<T>(string fileName)
        {
            if (String.IsNullOrEmpty(fileName)) { return default(T); }

            T deserializedObject = default(T);

            try
            {
                string xml = string.Empty;
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, DTDs and external entities named in the file are not fetched.
                xDoc.XmlResolver = null;
                //load the file inside your xmlDocument Object we have created above
                xDoc.Load(fileName);

                //you can take the content of the xDoc object is string object called xml
                xml = xDoc.OuterXml;

                using (TextReader textReader = new StringReader(xml))
                {
                    Type type = typeof(T);
                    XmlSerializer serializer = new XmlSerializer(type);
                    using (XmlTextReader xrdr = new XmlTextReader(textReader) { XmlResolver = null })
                    {
                        deserializedObject = (T)serializer.Deserialize(xrdr);
                        xrdr.Close();
                    }
                    textReader.Close();
                }

                return deserializedObject;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// base 64 encode string
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            // Example: "Hi" is bytes 0x48 0x69, encoded as "SGk=".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// base 64 decode string
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
