using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace FentaVex.Core.Net
{
    public static class CookieContainterHelper
    {
        /// <summary>
        /// The cookie file, in the app's own data folder.
        /// </summary>
        public static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "cookies.json");

        /// <summary>
        /// Writes every cookie of the container over the last saved ones; a null container saves
        /// nothing.
        /// </summary>
        public static void Save(CookieContainer cookieContainer)
        {
            if (cookieContainer == null)
            {
                return;
            }
            // GetAllCookies is not in netstandard2.0, but every runtime the app runs on has it.
            var cookies = typeof(CookieContainer).GetMethod("GetAllCookies")?.Invoke(cookieContainer, null) as CookieCollection
                ?? new CookieCollection();
            var saved = cookies.Cast<Cookie>().Select(x => new { x.Name, x.Value, x.Domain, x.Path, x.Expires, x.Secure, x.HttpOnly });
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved));
        }
    }
}
