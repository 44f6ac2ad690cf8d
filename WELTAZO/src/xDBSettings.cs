/*
 * Reads named connection strings from DBSettings.xml, where each is a ConnectionString element
 * with Name and Value attributes. The file is reloaded on every call and resolved against the
 * process's current directory. XmlResolver is null, so no external DTD or entity is fetched.
 */
using System.Collections.Generic;
using System.Xml;

namespace WELTAZO
{
    public static class xDBSettings
    {
        public static Dictionary<string, string> GetConnectionStrings()
        {
            XmlDocument settingsDoc = new XmlDocument();
            settingsDoc.XmlResolver = null;
            settingsDoc.Load("DBSettings.xml");
            XmlNodeList nodes = settingsDoc.GetElementsByTagName("ConnectionString");
            Dictionary<string, string> connections = new Dictionary<string, string>();

            foreach (XmlNode node in nodes)
            {
                // A Name that appears twice makes Add throw ArgumentException, and an element
                // missing either attribute throws a NullReferenceException.
                connections.Add(node.Attributes["Name"].Value, node.Attributes["Value"].Value);
            }

            return connections;
        }

        public static string GetConnectionString(string databaseName)
        {
            XmlDocument settingsDoc = new XmlDocument();
            settingsDoc.XmlResolver = null;
            settingsDoc.Load("DBSettings.xml");
            XmlNodeList nodes = settingsDoc.GetElementsByTagName("ConnectionString");
            string connection = "";

            foreach (XmlNode node in nodes)
            {
                // Every element is scanned, so the last match wins, and "" is returned when no
                // name matches.
                if (node.Attributes["Name"].Value == databaseName)
                {
                    connection = node.Attributes["Value"].Value;
                }
            }

            return connection;
        }
    }
}
