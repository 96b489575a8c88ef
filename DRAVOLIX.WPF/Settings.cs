/*
 * Stores the one setting, the output folder, as XML in the user's application data folder. Read
 * deserializes that file; on any failure it builds defaults pointing at the Desktop, writes them
 * out and returns them. Save overwrites the file and only prints errors to the console, so callers
 * never learn that a write failed.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DRAVOLIX.WPF
{
    [Serializable]
    public class Settings
    {
        private const string SettingsFileName = "DRAVOLIX.xml";

        public string OutputPath { get; set; }

        public static Settings Read()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));

                // FileMode.Open throws when the file is missing, and a document with a DTD throws
                // as well; both go to the catch below, which overwrites the file with defaults.
                using (FileStream settingsFileStream = 
                    new FileStream(GetSettingsFilePath(), FileMode.Open))
                using (XmlReader reader = XmlReader.Create(settingsFileStream,
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    return serializer.Deserialize(reader) as Settings;
                }
            }
            catch
            {   
                var defaults = new Settings() 
                { 
                    OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) 
                };
                defaults.Save();
                return defaults;
            }
        }

        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));

                // FileMode.Create truncates any existing file before the new XML is written.
                using (FileStream settingsFileStream =
                    new FileStream(GetSettingsFilePath(), FileMode.Create))
                {
                    serializer.Serialize(settingsFileStream, this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        
        private static string GetSettingsFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                SettingsFileName);
        }
    }
}
