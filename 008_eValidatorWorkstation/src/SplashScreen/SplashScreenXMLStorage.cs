using System;
using System.IO;
using System.Xml;

namespace SplashScreen
{
    /// <summary>
    /// Keeps the splash screen's progress timing of the last start in an XML file in the user's
    /// application data folder. A missing or unreadable file reads as empty values.
    /// </summary>
    public static class SplashScreenXMLStorage
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALVAVIA Life Sciences", "eValidator", "SplashScreen.xml");

        public static string Interval
        {
            get { return Read("interval"); }
            set { Write("interval", value); }
        }

        public static string Percents
        {
            get { return Read("percents"); }
            set { Write("percents", value); }
        }

        private static string Read(string name)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(FilePath);
                return doc.DocumentElement.GetAttribute(name);
            }
            catch
            {
                return "";
            }
        }

        private static void Write(string name, string value)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(FilePath);
            }
            catch
            {
                doc.LoadXml("<splashscreen/>");
            }
            doc.DocumentElement.SetAttribute(name, value ?? "");
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            doc.Save(FilePath);
        }
    }
}
