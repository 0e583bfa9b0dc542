/*
 * Persists a map of name to focus offset in FocusOffsets.xml under LocalApplicationData\FocusLock,
 * using XMLReadWriteSettings. saveOffsets writes a comma-joined "Names" entry plus one entry per
 * key holding its offset as text. loadOffsets reads "Names" back, splits it on commas, and
 * converts each named entry to a double.
 */
using System.Collections.Concurrent;
using XMLSettingsFile;
using System;

namespace FocusLockUI
{
    static class FilterWheelOffsetStorage
    {

        static private string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\FocusLock";
        static string focusOffsetsFileName = "FocusOffsets.xml";

        static internal void saveOffsets(ConcurrentDictionary<string, double> dictionary)
        {
            // Keys are joined in enumeration order, so keys "Red" and "Blue" give "Red,Blue"; an
            // empty dictionary leaves null and no file is written.
            string names = null;
            foreach(string key in dictionary.Keys)
            {
                if (names == null) names = key;
                else
                    names = names + "," + key;
            }
            if (names != null)
            {
                XMLSettingsFile.XMLReadWriteSettings xml = new XMLReadWriteSettings();
                xml.setupFile(path + "\\", focusOffsetsFileName, "FocusOffsets");
                xml.writeSettings("Names", names);
                foreach (string key in dictionary.Keys)
                {
                    double offset;
                    // If the key has been removed concurrently, TryGetValue leaves offset at 0 and
                    // 0 is saved.
                    dictionary.TryGetValue(key, out offset);
                    xml.writeSettings(key, offset.ToString());
                }
                xml.saveSettings();
            }
        }

        static internal ConcurrentDictionary<string, double> loadOffsets()
        {

            ConcurrentDictionary<string, double> dictionary = new ConcurrentDictionary<string, double>();
            XMLReadWriteSettings xml = new XMLReadWriteSettings();
            try
            {
                // Any failure to load, such as a missing file, returns the empty dictionary.
                xml.loadSettings(path + "\\", focusOffsetsFileName);
            }catch(Exception)
            {
                return dictionary;
            }

            string[] names = new string[0];
            // An empty "Names" value leaves the array empty, so nothing is added; TryAdd keeps the
            // first of duplicate names.
            if (xml.getValueAtKey("Names") != "")
            {
                names = xml.getValueAtKey("Names").Split(',');
            }
            foreach (string name in names)
            {
                dictionary.TryAdd(name, Convert.ToDouble(xml.getValueAtKey(name)));
            }

            return dictionary;

        }


    }
}
