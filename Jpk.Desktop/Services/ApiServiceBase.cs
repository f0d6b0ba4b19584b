/*
 * Resolves relative API paths against a base address, which is read once from configuration, and
 * passes absolute addresses through unchanged.
 */
using System;
using System.Configuration;

namespace Jpk.Desktop.Services
{
    public abstract class ApiServiceBase
    {
        private const string DefaultBaseUrl = "https://e-dokumenty.mf.gov.pl/api";

        /// <summary>
        /// The appSettings key ApiBaseUrl points the program at another gateway address.
        /// </summary>
        private static readonly string BaseUrl = (ConfigurationManager.AppSettings["ApiBaseUrl"] ?? DefaultBaseUrl).TrimEnd('/');

        public ApiServiceBase()
        {
        }

        protected string PrepareUri(string uriString)
        {
            if (Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
                return uriString;

            // Slashes are trimmed on both sides, so "storage/status" and "/storage/status" both
            // give exactly one separator after the base.
            return $"{BaseUrl}/{uriString.TrimStart('/')}";
        }
    }
}
