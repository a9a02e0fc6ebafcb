// Stand-in for SharePoint's farm administration types (Microsoft.SharePoint.dll), which can't be
// had here. The farm is one XML file named by the SHAREPOINT_FARM environment variable: SPFarm.Local
// reads it each time it is asked, and every change is written back at once. Deployment, upgrade and
// retraction take effect at once, so no job is ever left behind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPFarm
    {
        private readonly string path;
        private readonly Hashtable properties = new Hashtable();

        private SPFarm(string path)
        {
            this.path = path;
            Root = XDocument.Load(path).Root;
            foreach (XElement property in Root.Elements("Property"))
                properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
        }

        /// <summary>
        /// Null when no farm file is named or the file is missing, as when no farm can be reached.
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return null;
                return new SPFarm(path);
            }
        }

        public Hashtable Properties
        {
            get { return properties; }
        }

        public SPSolutionCollection Solutions
        {
            get { return new SPSolutionCollection(this); }
        }

        internal XElement Root { get; private set; }

        /// <summary>
        /// Stores the property bag.
        /// </summary>
        public void Update()
        {
            Root.Elements("Property").Remove();
            foreach (DictionaryEntry entry in properties)
            {
                if (entry.Value != null)
                    Root.Add(new XElement("Property", new XAttribute("Key", entry.Key), new XAttribute("Value", entry.Value)));
            }
            Save();
        }

        internal void Save()
        {
            Root.Document.Save(path);
        }

        internal IEnumerable<SPWebApplication> WebApplications
        {
            get { return Root.Elements("WebApplication").Select(e => new SPWebApplication(this, e)); }
        }

        internal static Guid IdOf(XElement element, string name)
        {
            return new Guid((string)element.Attribute(name));
        }
    }

    public sealed class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly SPFarm farm;

        internal SPSolutionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        /// <summary>
        /// Null when the farm holds no solution with this id.
        /// </summary>
        public SPSolution this[Guid id]
        {
            get { return this.FirstOrDefault(s => s.Id == id); }
        }

        /// <summary>
        /// Null when the farm holds no solution with this name (case is ignored).
        /// </summary>
        public SPSolution this[string name]
        {
            get { return this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Adds the package at path. A stand-in package is the solution manifest: its root Solution
        /// element carries the SolutionId. The solution is named after the file, in lower case.
        /// </summary>
        public SPSolution Add(string path)
        {
            XElement manifest = XDocument.Load(path).Root;
            Guid id = SPFarm.IdOf(manifest, "SolutionId");
            string name = Path.GetFileName(path).ToLowerInvariant();
            if (this[id] != null || this[name] != null)
                throw new InvalidOperationException(string.Format("A solution with the same name \"{0}\" or id \"{1}\" already exists in the solution store.", name, id));

            XElement element = new XElement("Solution", new XAttribute("Id", id), new XAttribute("Name", name), new XElement("Package", manifest));
            farm.Root.Add(element);
            farm.Save();
            return new SPSolution(farm, element);
        }

        public IEnumerator<SPSolution> GetEnumerator()
        {
            return farm.Root.Elements("Solution").Select(e => new SPSolution(farm, e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An object stored in the farm file, with its id and name.
    /// </summary>
    public abstract class SPPersistedObject
    {
        internal readonly SPFarm farm;
        internal readonly XElement element;

        internal SPPersistedObject(SPFarm farm, XElement element)
        {
            this.farm = farm;
            this.element = element;
        }

        public Guid Id
        {
            get { return SPFarm.IdOf(element, "Id"); }
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
        }
    }

    public sealed class SPSolution : SPPersistedObject
    {
        internal SPSolution(SPFarm farm, XElement element)
            : base(farm, element)
        {
        }

        public Collection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                HashSet<string> ids = new HashSet<string>(element.Elements("DeployedTo").Select(d => (string)d.Attribute("WebApplication")));
                return new Collection<SPWebApplication>(farm.WebApplications.Where(a => ids.Contains(a.Id.ToString())).ToList());
            }
        }

        /// <summary>
        /// Always false: the stand-in's timer jobs finish before the call that starts them returns.
        /// </summary>
        public bool JobExists
        {
            get { return false; }
        }

        public void Deploy(DateTime dtDeploy, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            foreach (SPWebApplication application in webApplications)
            {
                if (!DeployedWebApplications.Any(a => a.Id == application.Id))
                    element.Add(new XElement("DeployedTo", new XAttribute("WebApplication", application.Id)));
            }
            farm.Save();
        }

        /// <summary>
        /// Replaces the stored package with the one at filename, which must carry the same id.
        /// </summary>
        public void Upgrade(string filename)
        {
            XElement manifest = XDocument.Load(filename).Root;
            if (SPFarm.IdOf(manifest, "SolutionId") != Id)
                throw new InvalidOperationException("The solution package does not have the id of the solution \"" + Name + "\".");
            element.Elements("Package").Remove();
            element.Add(new XElement("Package", manifest));
            farm.Save();
        }

        public void Retract(DateTime dtRetract, Collection<SPWebApplication> webApplications)
        {
            HashSet<string> ids = new HashSet<string>(webApplications.Select(a => a.Id.ToString()));
            element.Elements("DeployedTo").Where(d => ids.Contains((string)d.Attribute("WebApplication"))).Remove();
            farm.Save();
        }

        /// <summary>
        /// Removes the solution from the farm; a solution still deployed can't be removed.
        /// </summary>
        public void Delete()
        {
            if (element.Elements("DeployedTo").Any())
                throw new InvalidOperationException("The solution \"" + Name + "\" is deployed and cannot be removed.");
            element.Remove();
            farm.Save();
        }
    }

    public sealed class SPWebService
    {
        private readonly SPFarm farm;

        internal SPWebService(SPFarm farm)
        {
            this.farm = farm;
        }

        /// <summary>
        /// The local farm's content service; null when no farm can be reached.
        /// </summary>
        public static SPWebService ContentService
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return farm == null ? null : new SPWebService(farm);
            }
        }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(farm.WebApplications); }
        }
    }

    /// <summary>
    /// The farm's web services: the stand-in farm has the content service only.
    /// </summary>
    public sealed class SPWebServiceCollection : IEnumerable<SPWebService>
    {
        private readonly SPFarm farm;

        public SPWebServiceCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public IEnumerator<SPWebService> GetEnumerator()
        {
            yield return new SPWebService(farm);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class SPWebApplicationCollection : ReadOnlyCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> applications)
            : base(applications.ToList())
        {
        }
    }

    public sealed class SPWebApplication : SPPersistedObject
    {
        internal SPWebApplication(SPFarm farm, XElement element)
            : base(farm, element)
        {
        }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(element.Elements("Site").Select(e => new SPSite(farm, e))); }
        }
    }

    public sealed class SPSiteCollection : ReadOnlyCollection<SPSite>
    {
        internal SPSiteCollection(IEnumerable<SPSite> sites)
            : base(sites.ToList())
        {
        }
    }
}
