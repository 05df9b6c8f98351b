using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.Configuration;
using ObmeLia.DataAnnotations;
using ObmeLia.Utilities;

namespace ObmeLia.Command
{
    /// <summary>
    /// Asks the app to open a page in the user's default browser.
    /// </summary>
    [DataContract]
    public class OpenSystemBrowserCommand : BasePostCommand, IPostCommand
    {
        [IgnoreDataMember]
        public CommandType Type => CommandType.OpenSystemBrowser;

        [DataMember(Name = "url", IsRequired = true), Required]
        public Uri Url { get; internal set; }

        [DataMember(Name = "eh_serv_url"), PriveLio]
        public Uri EndpointHealthServUrl { get; internal set; }

        public OpenSystemBrowserCommand(Uri url, Uri endpointHealthServUrl, string originNonce)
            : base(originNonce)
        {
            Url = url;
            EndpointHealthServUrl = endpointHealthServUrl;
        }

        /// <summary>
        /// Only pages on the list of addresses the app may open in a browser are accepted.
        /// </summary>
        public void Validate()
        {
            if (!WebUtilities.IsValidValnovanUri(Url, Constants.UriAllowLists.OpenURI))
            {
                throw new ArgumentException("The page to open is not on the allowed list: " + Url);
            }
        }
    }
}
