// Stand-in for IIS 7's configuration API: sites, applications, virtual directories and application pools
// of applicationHost.config's system.applicationHost section.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public class SiteCollection : List<Site>
    {
        internal SiteCollection(XmlElement sites)
        {
            foreach (XmlElement site in sites.SelectNodes("site"))
                Add(new Site(site));
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XmlElement xml) : base(xml) { }

        public long Id
        {
            get { return long.Parse(Xml.GetAttribute("id")); }
        }

        /// <summary>
        /// This builds a new list on every call, so adding to it changes no XML. That differs from
        /// the library's ApplicationCollection, whose Add creates an application.
        /// </summary>
        public List<Application> Applications
        {
            get
            {
                List<Application> apps = new List<Application>();
                foreach (XmlElement app in Xml.SelectNodes("application"))
                    apps.Add(new Application(app));
                return apps;
            }
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XmlElement xml) : base(xml) { }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Xml); }
        }
    }

    public class VirtualDirectoryCollection
    {
        private readonly XmlElement application;

        internal VirtualDirectoryCollection(XmlElement application) { this.application = application; }

        /// <summary>The virtual directory at path, or null.</summary>
        public ConfigurationElement this[string path]
        {
            get
            {
                foreach (XmlElement dir in application.SelectNodes("virtualDirectory"))
                    if (dir.GetAttribute("path") == path)
                        return new ConfigurationElement(dir);
                return null;
            }
        }

        public ConfigurationElement Add(string path, string physicalPath)
        {
            XmlElement dir = application.OwnerDocument.CreateElement("virtualDirectory");
            dir.SetAttribute("path", path);
            dir.SetAttribute("physicalPath", physicalPath);
            application.AppendChild(dir);
            return new ConfigurationElement(dir);
        }

        public void Remove(ConfigurationElement element)
        {
            application.RemoveChild(element.Xml);
        }
    }

    public class ApplicationPoolCollection : List<ApplicationPool>
    {
        internal ApplicationPoolCollection(XmlElement pools)
        {
            foreach (XmlElement pool in pools.SelectNodes("add"))
                Add(new ApplicationPool(pool));
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XmlElement xml) : base(xml) { }

        public string Name
        {
            get { return Xml.GetAttribute("name"); }
        }
    }
}
