/*
 * Demonstrates XmlHelp by writing a result file to the given path, or to result.xml in the temp
 * folder. It adds one Package element, changes its attributes and child text, then loads the file
 * back. It prints the file and the element found by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Tvt.XmlHelp.Example
{
    /// <summary>
    /// Builds a small result file with XmlHelp and prints it: XmlHelpExample.exe [file].
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "result.xml");
            XmlHelp.CreateXmlDocument(file, "Results", "utf-8", new Dictionary<string, string> { { "version", "1" } });
            XmlHelp.InsertNode(file, "/Results", "Package", true,
                new Dictionary<string, string> { { "id", "demo01" }, { "status", "Pending" } }, null,
                new Dictionary<string, string> { { "Title", "Demo tool" }, { "ReturnCode", "" } },
                new Dictionary<string, Dictionary<string, string>> { { "ReturnCode", new Dictionary<string, string> { { "expected", "0" } } } });
            XmlHelp.InsertAttributes(file, "/Results", "Package", null, null, new Dictionary<string, string> { { "reboot", "false" } });
            XmlHelp.UpdateNode(file, "Results", "Package", "id", "demo01", new Dictionary<string, string> { { "status", "Installed" } }, null);
            XmlHelp.UpdateNode(file, "/Results/Package", "ReturnCode", "0");

            // The file is loaded fresh after the XmlHelp calls, so the lookup sees what they wrote
            // to disk.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // The search covers only the direct children of the root element.
            XmlElement found = XmlHelp.GetXmlElement(doc.DocumentElement.ChildNodes, null, "Package", "id", "demo01");
            Console.WriteLine(File.ReadAllText(file));
            // found is used with no null check, so the program ends with an exception when no
            // matching Package is returned.
            Console.WriteLine("found: " + found.GetAttribute("id") + " " + found.GetAttribute("status"));
        }
    }
}
