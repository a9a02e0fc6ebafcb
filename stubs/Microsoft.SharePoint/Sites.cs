// Stand-in for SharePoint's site types (Microsoft.SharePoint.dll), which can't be had here. Site
// collections, webs, lists and files are elements of the farm file (see SPFarm); a file's check-out
// and check-in are written back to it at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public sealed class SPSite : IDisposable
    {
        private readonly SPFarm farm;
        private readonly XElement element;

        internal SPSite(SPFarm farm, XElement element)
        {
            this.farm = farm;
            this.element = element;
        }

        public SPSite(Guid id)
            : this(SPFarm.Local, s => SPFarm.IdOf(s, "Id") == id, id.ToString())
        {
        }

        /// <summary>
        /// Only a site collection's own URL matches here, ignoring trailing slashes and case.
        /// SharePoint also accepts the URL of a subsite or page inside the collection.
        /// </summary>
        public SPSite(string requestUrl)
            : this(SPFarm.Local, s => string.Equals(((string)s.Attribute("Url")).TrimEnd('/'), requestUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase), requestUrl)
        {
        }

        private SPSite(SPFarm farm, Func<XElement, bool> match, string name)
        {
            this.farm = farm;
            element = farm.Root.Elements("WebApplication").Elements("Site").FirstOrDefault(match);
            if (element == null)
                throw new FileNotFoundException("The site " + name + " could not be found in the Web application.");
        }

        public Guid ID
        {
            get { return SPFarm.IdOf(element, "Id"); }
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPWeb RootWeb
        {
            get { return new SPWeb(farm, this, element.Element("Web")); }
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            XElement web = element.Descendants("Web").FirstOrDefault(w => SPFarm.IdOf(w, "Id") == gWebId);
            if (web == null)
                throw new FileNotFoundException("The web " + gWebId + " could not be found in the site " + Url + ".");
            return new SPWeb(farm, this, web);
        }

        /// <summary>
        /// Does nothing in this stub. In SharePoint, disposing a site frees its unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class SPWeb : IDisposable
    {
        private readonly SPFarm farm;
        private readonly SPSite site;
        private readonly XElement element;

        internal SPWeb(SPFarm farm, SPSite site, XElement element)
        {
            this.farm = farm;
            this.site = site;
            this.element = element;
        }

        public Guid ID
        {
            get { return SPFarm.IdOf(element, "Id"); }
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPSite Site
        {
            get { return site; }
        }

        /// <summary>
        /// The account running the program.
        /// </summary>
        public SPUser CurrentUser
        {
            get { return new SPUser(Environment.UserName); }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(element.Elements("List").Select(e => new SPList(farm, this, e))); }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(element.Elements("Web").Select(e => new SPWeb(farm, site, e))); }
        }

        public SPFile GetFile(Guid uniqueId)
        {
            return Lists.SelectMany(l => l.Items).Select(i => i.File).FirstOrDefault(f => f.UniqueId == uniqueId);
        }

        /// <summary>
        /// Empty in this stub. In SharePoint, disposing a web frees its unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class SPWebCollection : ReadOnlyCollection<SPWeb>
    {
        internal SPWebCollection(IEnumerable<SPWeb> webs)
            : base(webs.ToList())
        {
        }
    }

    public sealed class SPListCollection : ReadOnlyCollection<SPList>
    {
        internal SPListCollection(IEnumerable<SPList> lists)
            : base(lists.ToList())
        {
        }

        public SPList this[string strListName]
        {
            get { return Find(l => l.Title == strListName, strListName); }
        }

        public SPList this[Guid uniqueID]
        {
            get { return Find(l => l.ID == uniqueID, uniqueID.ToString()); }
        }

        private SPList Find(Func<SPList, bool> match, string name)
        {
            SPList list = this.FirstOrDefault(match);
            if (list == null)
                throw new ArgumentException("List '" + name + "' does not exist at this site.");
            return list;
        }
    }

    public sealed class SPList
    {
        private readonly SPFarm farm;
        private readonly SPWeb web;
        private readonly XElement element;

        internal SPList(SPFarm farm, SPWeb web, XElement element)
        {
            this.farm = farm;
            this.web = web;
            this.element = element;
        }

        public Guid ID
        {
            get { return SPFarm.IdOf(element, "Id"); }
        }

        public string Title
        {
            get { return (string)element.Attribute("Title"); }
        }

        public bool ForceCheckout
        {
            get { return (bool?)element.Attribute("ForceCheckout") ?? false; }
        }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(element.Elements("File").Select(e => new SPListItem(new SPFile(farm, web, e)))); }
        }
    }

    public sealed class SPListItemCollection : ReadOnlyCollection<SPListItem>
    {
        internal SPListItemCollection(IEnumerable<SPListItem> items)
            : base(items.ToList())
        {
        }

        /// <summary>
        /// The item whose file has this unique id.
        /// </summary>
        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = this.FirstOrDefault(i => i.File.UniqueId == uniqueId);
                if (item == null)
                    throw new ArgumentException("Item " + uniqueId + " does not exist.");
                return item;
            }
        }
    }

    /// <summary>
    /// The stand-in's lists hold files only, so every item is a file's item.
    /// </summary>
    public sealed class SPListItem
    {
        private readonly SPFile file;

        internal SPListItem(SPFile file)
        {
            this.file = file;
        }

        public SPFile File
        {
            get { return file; }
        }
    }

    public sealed class SPFile
    {
        public enum SPCheckOutStatus
        {
            None,
            ShortTerm,
            LongTerm,
            LongTermOffline
        }

        private readonly SPFarm farm;
        private readonly SPWeb web;
        private readonly XElement element;

        internal SPFile(SPFarm farm, SPWeb web, XElement element)
        {
            this.farm = farm;
            this.web = web;
            this.element = element;
        }

        public Guid UniqueId
        {
            get { return SPFarm.IdOf(element, "UniqueId"); }
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPCheckOutStatus CheckOutStatus
        {
            // A checked-out file always reports LongTerm here. This stub never gives ShortTerm or
            // LongTermOffline, which SharePoint reports for short-term locks and offline
            // check-outs.
            get { return CheckedOutBy == null ? SPCheckOutStatus.None : SPCheckOutStatus.LongTerm; }
        }

        /// <summary>
        /// Null when the file is not checked out.
        /// </summary>
        public SPUser CheckedOutBy
        {
            get
            {
                string name = (string)element.Attribute("CheckedOutBy");
                return string.IsNullOrEmpty(name) ? null : new SPUser(name);
            }
        }

        public void CheckOut()
        {
            // Overwrites any existing check-out with the current account. SharePoint throws
            // instead when another user holds the file.
            element.SetAttributeValue("CheckedOutBy", web.CurrentUser.Name);
            farm.Save();
        }

        public void CheckIn(string checkInComment)
        {
            // The comment is ignored and no version is recorded. SharePoint stores the comment
            // with the checked-in version.
            element.SetAttributeValue("CheckedOutBy", null);
            farm.Save();
        }

        public void Update()
        {
            element.SetAttributeValue("Modified", DateTime.Now.ToString("s"));
            farm.Save();
        }

        /// <summary>
        /// Web parts live in memory only: each manager starts with none.
        /// </summary>
        public SPLimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope)
        {
            // The scope argument is ignored in this stub.
            return new SPLimitedWebPartManager(web);
        }
    }

    public sealed class SPUser
    {
        private readonly string name;

        internal SPUser(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public SPUserToken UserToken
        {
            get { return new SPUserToken(name); }
        }
    }

    public sealed class SPUserToken
    {
        private readonly string name;

        internal SPUserToken(string name)
        {
            this.name = name;
        }

        public bool CompareUser(SPUserToken userTokenCheck)
        {
            return string.Equals(name, userTokenCheck.name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
