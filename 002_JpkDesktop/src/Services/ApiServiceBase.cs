using System;

namespace Jpk.Desktop.Services
{
    public abstract class ApiServiceBase
    {
        private const string BaseUrl = "https://e-dokumenty.mf.gov.pl/api";

        public ApiServiceBase()
        {
        }

        /// <summary>
        /// Absolute URIs pass through unchanged; relative ones are joined to BaseUrl with exactly
        /// one slash, e.g. "/storage/status/x" gives ".../api/storage/status/x".
        /// </summary>
        protected string PrepareUri(string uriString)
        {
            if (Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
                return uriString;

            return $"{BaseUrl}/{uriString.TrimStart('/')}";
        }
    }
}
