/*
 * Tests the static XmlHelp helpers, which create an XML file on disk, insert into it and update
 * it, with each call taking the file's path. Each test works on its own temp file named by a new
 * Guid, which Dispose deletes. The tests show that a parent can be found by XPath or by element
 * name, and that attributes are applied only when the insert flag is true. Attribute updates throw
 * when the attribute or node is missing, while the child-value form of UpdateNode changes every
 * direct match and returns false for a missing parent. Edits on two threads to separate files stay
 * apart, and element search by attribute reaches any depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Tvt.XmlHelp;
using Xunit;

namespace Tests
{
    public class XmlHelpTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Builds a dictionary from alternating keys and values; for example,
        /// D("id","a","status","New") gives id=a and status=New, and a repeated key keeps its last
        /// value.
        /// </summary>
        private static Dictionary<string, string> D(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        private XmlDocument Load()
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        private void CreateWithPackage()
        {
            XmlHelp.CreateXmlDocument(file, "Results", "utf-8", D("version", "1"));
            // The true flag applies the attributes, and "text" becomes the element's inner text.
            XmlHelp.InsertNode(file, "/Results", "Package", true, D("id", "a", "status", "New"), "text", null, null);
        }

        [Fact]
        public void X1_BuildsAndUpdatesResultFile()
        {
            XmlHelp.CreateXmlDocument(file, "Results", "utf-8", D("version", "1"));
            // The last two arguments give child elements with their text and then attributes keyed
            // by child name, so ReturnCode starts empty with expected="0".
            XmlHelp.InsertNode(file, "/Results", "Package", true, D("id", "demo01", "status", "New"), null,
                D("Title", "Demo", "ReturnCode", ""),
                new Dictionary<string, Dictionary<string, string>> { { "ReturnCode", D("expected", "0") } });
            XmlHelp.InsertAttributes(file, "/Results", "Package", null, null, D("reboot", "false"));
            // This form finds the parent by name and the element by key attribute, matching the
            // Package whose id is demo01, and then sets its status.
            Assert.True(XmlHelp.UpdateNode(file, "Results", "Package", "id", "demo01", D("status", "Installed"), null));
            // The four-argument form sets the text of each ReturnCode under /Results/Package.
            Assert.True(XmlHelp.UpdateNode(file, "/Results/Package", "ReturnCode", "0"));

            XmlDocument doc = Load();
            Assert.Equal("1", doc.DocumentElement.GetAttribute("version"));
            // A null parent name searches the given nodes without narrowing them to a parent.
            XmlElement package = XmlHelp.GetXmlElement(doc.DocumentElement.ChildNodes, null, "Package", "id", "demo01");
            Assert.Equal("Installed", package.GetAttribute("status"));
            Assert.Equal("false", package.GetAttribute("reboot"));
            Assert.Equal("Demo", package["Title"].InnerText);
            Assert.Equal("0", package["ReturnCode"].InnerText);
            Assert.Equal("0", package["ReturnCode"].GetAttribute("expected"));
        }

        [Fact]
        public void InsertNode_FindsParentByXPathOrByElementName_AndFailsWithoutOne()
        {
            CreateWithPackage();
            // "Package" is not an absolute path, so the parent is found by element name; the false
            // flag drops the attributes.
            XmlHelp.InsertNode(file, "Package", "Child", false, D("ignored", "x"), "c", null, null);
            XmlElement child = (XmlElement)Load().SelectSingleNode("/Results/Package/Child");
            Assert.Equal("c", child.InnerText);
            Assert.False(child.HasAttribute("ignored"));

            // With no parent found, the error is wrapped in a plain Exception whose message
            // carries this prefix.
            var e = Assert.Throws<Exception>(() => XmlHelp.InsertNode(file, "Missing", "Child", false, null, null, null, null));
            Assert.StartsWith("InsertNode catch an error:", e.Message);
        }

        [Fact]
        public void UpdateNode_AttributeThatIsMissingThrows_TextReplacesContent()
        {
            CreateWithPackage();
            // Updating an attribute the element lacks throws instead of adding the attribute.
            Assert.Throws<Exception>(() => XmlHelp.UpdateNode(file, "Results", "Package", "id", "a", D("nothere", "1"), null));
            // A null key and value match the Package; an empty attribute set with text only
            // replaces its content.
            Assert.True(XmlHelp.UpdateNode(file, "/Results", "Package", null, null, D(), "new"));
            Assert.Equal("new", Load().SelectSingleNode("/Results/Package").InnerText);

            // Calls that name a missing element throw, and the checks below show the file is left
            // as it was.
            Assert.Throws<Exception>(() => XmlHelp.UpdateNode(file, "/Results", "Other", null, null, D("id", "x"), "x"));
            Assert.Throws<Exception>(() => XmlHelp.InsertAttributes(file, "/Results", "Other", null, null, D("y", "1")));
            XmlElement package = (XmlElement)Load().SelectSingleNode("/Results/Package");
            Assert.Equal("a", package.GetAttribute("id"));
            Assert.Equal("new", package.InnerText);
            Assert.False(package.HasAttribute("y"));
        }

        [Fact]
        public void CallsOnTwoThreads_EachEditOnlyTheirOwnFile()
        {
            string other = file + ".other.xml";
            var errors = new List<Exception>();
            // Each thread inserts 100 Packages into its own file and sets attributes there;
            // exceptions are gathered under a lock because List is not thread-safe.
            System.Threading.ThreadStart edit(string path) => () =>
            {
                try
                {
                    for (int i = 0; i < 100; i++)
                    {
                        XmlHelp.InsertNode(path, "/Results", "Package", true, D("file", path), null, null, null);
                        XmlHelp.InsertAttributes(path, "/Results", "Package", null, null, D("file", path));
                    }
                }
                catch (Exception e) { lock (errors) errors.Add(e); }
            };
            try
            {
                XmlHelp.CreateXmlDocument(file, "Results", "utf-8", null);
                XmlHelp.CreateXmlDocument(other, "Results", "utf-8", null);
                var threads = new[] { new System.Threading.Thread(edit(file)), new System.Threading.Thread(edit(other)) };
                foreach (var t in threads) t.Start();
                foreach (var t in threads) t.Join();
                Assert.Empty(errors);
                // All 100 Packages in the first file carry its own path and none carry the other
                // path, so calls on different paths do not mix content.
                Assert.Equal(100, Load().SelectNodes("/Results/Package[@file='" + file + "']").Count);
                Assert.Equal(0, Load().SelectNodes("/Results/Package[@file!='" + file + "']").Count);
            }
            finally
            {
                File.Delete(other);
            }
        }

        [Fact]
        public void UpdateNode_ChildValueForm_UpdatesEveryMatchAndReportsMissingParent()
        {
            XmlHelp.CreateXmlDocument(file, "Results", "utf-8", null);
            // One Package holds a nested Rc of 1, and two more Rc elements with 2 and 3 sit
            // directly under Results.
            XmlHelp.InsertNode(file, "/Results", "Package", false, null, null, D("Rc", "1"), null);
            XmlHelp.InsertNode(file, "/Results", "Rc", false, null, "2", null, null);
            XmlHelp.InsertNode(file, "/Results", "Rc", false, null, "3", null, null);
            // Both direct Rc children become 9, while the Rc nested in Package keeps 1.
            Assert.True(XmlHelp.UpdateNode(file, "/Results", "Rc", "9"));
            XmlDocument doc = Load();
            Assert.Equal(2, doc.SelectNodes("/Results/Rc[.='9']").Count);
            Assert.Equal("1", doc.SelectSingleNode("/Results/Package/Rc").InnerText);
            // A missing parent makes this form return false instead of throwing.
            Assert.False(XmlHelp.UpdateNode(file, "/Nothing", "Rc", "9"));
        }

        [Fact]
        public void GetXmlElement_MatchesAttributeValueAtAnyDepth()
        {
            XmlHelp.CreateXmlDocument(file, "Results", "utf-8", null);
            XmlHelp.InsertNode(file, "/Results", "Group", false, null, null, null, null);
            XmlHelp.InsertNode(file, "/Results/Group", "Package", true, D("id", "a"), null, null, null);
            XmlHelp.InsertNode(file, "/Results/Group", "Package", true, D("id", "b"), "B", null, null);
            XmlDocument doc = Load();
            Assert.Equal("B", XmlHelp.GetXmlElement(doc.DocumentElement.ChildNodes, null, "Package", "id", "b").InnerText);
            // Naming Group as the parent narrows the search, and the same element is found either
            // way.
            Assert.Equal("B", XmlHelp.GetXmlElement(doc.DocumentElement.ChildNodes, "Group", "Package", "id", "b").InnerText);
            // When no element matches the attribute value, null is returned.
            Assert.Null(XmlHelp.GetXmlElement(doc.DocumentElement.ChildNodes, null, "Package", "id", "c"));
        }
    }
}
