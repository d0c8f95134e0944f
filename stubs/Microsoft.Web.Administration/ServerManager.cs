// Stand-in for IIS 7's configuration API (Microsoft.Web.Administration, part of IIS, not on NuGet): only the
// types and members the project calls, reading and writing an applicationHost.config file. Its path is the
// environment variable KNIGHT_APPHOST_CONFIG, else where IIS keeps it
// (%windir%\system32\inetsrv\config\applicationHost.config).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration
{
    /// <summary>The configuration of one IIS server: applicationHost.config, saved by CommitChanges.</summary>
    public class ServerManager
    {
        private readonly string path;
        private readonly XmlDocument doc = new XmlDocument();

        public ServerManager()
        {
            path = Environment.GetEnvironmentVariable("KNIGHT_APPHOST_CONFIG");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetEnvironmentVariable("windir") ?? @"C:\Windows", @"system32\inetsrv\config\applicationHost.config");
            doc.Load(path);
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(doc.DocumentElement);
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(Configuration.Element(doc.DocumentElement, "system.applicationHost/sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(Configuration.Element(doc.DocumentElement, "system.applicationHost/applicationPools")); }
        }

        public void CommitChanges()
        {
            doc.Save(path);
        }
    }

    /// <summary>A configuration file: its sections by path.</summary>
    public class Configuration
    {
        private readonly XmlElement root;

        internal Configuration(XmlElement root) { this.root = root; }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(Element(root, sectionPath));
        }

        /// <summary>The element at a slash-separated path under parent, created where missing.</summary>
        internal static XmlElement Element(XmlElement parent, string elementPath)
        {
            foreach (string name in elementPath.Split('/'))
            {
                XmlElement child = parent[name];
                if (child == null)
                    child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
                parent = child;
            }
            return parent;
        }
    }

    /// <summary>An element of the file; its attributes by name.</summary>
    public class ConfigurationElement
    {
        internal readonly XmlElement Xml;

        internal ConfigurationElement(XmlElement xml) { Xml = xml; }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
            // The value is stored as text and read back as a string, whereas IIS checks values
            // against its schema and returns them typed, such as a bool or a long.
            set { Xml.SetAttribute(attributeName, Convert.ToString(value)); }
        }

        /// <summary>The attribute's value; an empty string when it is not set.</summary>
        public object GetAttributeValue(string attributeName)
        {
            // IIS gives its schema default for an unset attribute and throws for a name its schema
            // does not define; this stub gives an empty string in both cases.
            return Xml.GetAttribute(attributeName);
        }

        public ConfigurationAttributeCollection Attributes
        {
            get { return new ConfigurationAttributeCollection(this); }
        }
    }

    public class ConfigurationAttributeCollection
    {
        private readonly ConfigurationElement element;

        internal ConfigurationAttributeCollection(ConfigurationElement element) { this.element = element; }

        public ConfigurationAttribute this[string name]
        {
            get { return new ConfigurationAttribute(element, name); }
        }
    }

    public class ConfigurationAttribute
    {
        private readonly ConfigurationElement element;
        private readonly string name;

        internal ConfigurationAttribute(ConfigurationElement element, string name) { this.element = element; this.name = name; }

        public object Value
        {
            get { return element[name]; }
            set { element[name] = value; }
        }
    }

    /// <summary>A section, holding one collection of entries.</summary>
    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XmlElement xml) : base(xml) { }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Xml);
        }
    }

    /// <summary>The entries of a section (its child elements other than clear/remove).</summary>
    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XmlElement xml) : base(xml) { }

        /// <summary>The entries by their key, the name attribute.</summary>
        public ConfigurationChildElementCollection ChildElements
        {
            get { return new ConfigurationChildElementCollection(this); }
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(Xml.OwnerDocument.CreateElement(elementTagName));
        }

        public ConfigurationElement AddAt(int index, ConfigurationElement element)
        {
            List<ConfigurationElement> items = Items();
            if (index < items.Count)
                Xml.InsertBefore(element.Xml, items[index].Xml);
            else
                Xml.AppendChild(element.Xml);
            return element;
        }

        public void Remove(ConfigurationElement element)
        {
            Xml.RemoveChild(element.Xml);
        }

        internal List<ConfigurationElement> Items()
        {
            List<ConfigurationElement> items = new List<ConfigurationElement>();
            foreach (XmlNode node in Xml.ChildNodes)
                if (node is XmlElement && node.Name != "clear" && node.Name != "remove")
                    items.Add(new ConfigurationElement((XmlElement)node));
            return items;
        }

        public IEnumerator<ConfigurationElement> GetEnumerator() { return Items().GetEnumerator(); }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationChildElementCollection
    {
        private readonly ConfigurationElementCollection collection;

        internal ConfigurationChildElementCollection(ConfigurationElementCollection collection) { this.collection = collection; }

        /// <summary>The entry whose name is name, or null.</summary>
        public ConfigurationElement this[string name]
        {
            // Entries are matched by their name attribute in this stub; in IIS this indexer finds
            // a child element by its tag name.
            get { return collection.Items().Find(e => (string)e["name"] == name); }
        }
    }
}
