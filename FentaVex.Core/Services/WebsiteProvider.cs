/*
 * Builds the fixed set of remote site services once, in the constructor. Their Website entries are
 * exposed as a list, and each service is indexed by website name for lookup.
 */
using FentaVex.Core.Entities;
using FentaVex.Core.Remote;
using System.Collections.Generic;

namespace FentaVex.Core.Services
{
    public class WebsiteProvider : IWebsiteProvider
    {
        public List<Website> Websites { get; }
        private readonly Dictionary<string, IRemoteWebsite> _remoteWebsites;

        public IRemoteWebsite GetRemoteService(string websiteName)
        {
            // The lookup matches the name exactly, and an unknown name returns null rather than
            // throwing.
            if (_remoteWebsites.ContainsKey(websiteName))
            {
                return _remoteWebsites[websiteName];
            }

            return null;
        }

        public WebsiteProvider()
        {
            Websites = new List<Website>();
            _remoteWebsites = new Dictionary<string, IRemoteWebsite>();
            // Init runs only after both collections exist, because it fills them.
            Init();
        }

        private void Init()
        {
            var services = new IRemoteWebsite[]
            {
                new MangaNato(),
                new MangaKakalot(),
                new ReadComicOnline(),
                new NetTruyenWebsite(),
                new TruyenVNWebsite()
            };

            foreach (var service in services)
            {
                Websites.Add(service.Website);
                // Dictionary.Add throws if two services report the same Name, which makes
                // construction fail.
                _remoteWebsites.Add(service.Website.Name, service);
            }
        }
    }
}
