// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.dll), which can't be had here.
// Web parts live in memory only: a page's manager starts with none, and AddWebPart and DeleteWebPart
// change that manager's list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
    }

    public sealed class SPLimitedWebPartManager : IDisposable
    {
        private readonly SPWeb web;
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> webParts = new List<System.Web.UI.WebControls.WebParts.WebPart>();

        internal SPLimitedWebPartManager(SPWeb web)
        {
            this.web = web;
        }

        public SPWeb Web
        {
            get { return web; }
        }

        public ReadOnlyCollection<System.Web.UI.WebControls.WebParts.WebPart> WebParts
        {
            get { return webParts.AsReadOnly(); }
        }

        public void AddWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart, string zoneId, int zoneIndex)
        {
            webParts.Insert(Math.Min(Math.Max(zoneIndex, 0), webParts.Count), webPart);
        }

        public void DeleteWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            webParts.Remove(webPart);
        }

        public void Dispose()
        {
        }
    }
}
