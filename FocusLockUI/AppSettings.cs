using System;
using System.IO;
using System.Xml;

namespace FocusLockUI
{
    /// <summary>
    /// Reads and writes string settings as child elements of a single &lt;Settings&gt; root in a
    /// per-product XML file.
    /// </summary>
    class AppSettings
    {
        private XmlDocument settings;
        private string settingsFile;


        internal AppSettings(string ProductName)
        {
            // The file sits under LocalApplicationData\Jalrobex\Licenses and is named after
            // ProductName, so each product keeps its own file.
            settingsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Optec\Licenses\" + ProductName + ".xml";
        }
        
        internal AppSettings()
        {
            settingsFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Optec\Licenses\Default.xml";
        }
        /// <summary>
        /// Loads the user settings from the XML file.
        /// If the file does not exist it creates the default XML data.
        /// </summary>
        internal void Load()
        {
            // Any load failure, such as a missing or malformed file, is swallowed and leaves an
            // empty document.
            try
            {
                settings = new XmlDocument();
                settings.Load(settingsFile);
            }
            catch (Exception)
            {
            }

            // This guarantees a <Settings> root exists, which GetProperty and SetProperty rely on,
            // even when nothing was loaded.
            if (settings.SelectSingleNode("/Settings") == null)
            {
                // Create the initial settings
                settings.AppendChild(settings.CreateElement("Settings", null));
            }
        }

        /// <summary>
        /// Saves the user's settings to the XML file.
        /// </summary>
        internal void Save()
        {
            // Save failures are ignored, so a settings change can be lost without any error.
            try
            {
                // The directory is created first because XmlDocument.Save does not create missing
                // folders.
                var dir = Path.GetDirectoryName(settingsFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                settings.Save(settingsFile);
            }
            catch (Exception)
            {             
            }
        }

        /// <summary>
        /// Gets an application setting based on its name.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <returns>The value of the setting or <b>null</b> if not found.</returns>
        internal string GetProperty(string name)
        {
            // The name is placed directly into an XPath, so it must be a valid element name with
            // no path characters.
            XmlNode node = settings.SelectSingleNode("/Settings/" + name);
            if (node == null)
            {
                return null;
            }
            else
            {
                return node.InnerText;
            }
        }

        internal void SetProperty(string name, string value)
        {
            XmlNode node = settings.SelectSingleNode("/Settings/" + name);
            if (node != null)
            {
                node.InnerText = value;
            }
            else
            {
                // A missing setting is added as a new element at the end of <Settings>.
                node = settings.CreateNode(XmlNodeType.Element, name, null);
                node.InnerText = value;

                settings.DocumentElement.SelectSingleNode("/Settings").AppendChild(node);
            }
        }
    }
}
