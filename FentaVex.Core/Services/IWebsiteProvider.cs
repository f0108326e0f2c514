/*
 * Exposes the known websites and looks up the remote service for a website by its name.
 */
using FentaVex.Core.Entities;
using FentaVex.Core.Remote;
using System.Collections.Generic;

namespace FentaVex.Core.Services
{
    public interface IWebsiteProvider
    {
        List<Website> Websites { get; }
        IRemoteWebsite GetRemoteService(string websiteName);
    }
}
