using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using com.lanbenia.http;
using com.lanbenia.http.util;
using com.lanbenia.http.events;
using com.lanbenia.http.proxy;
using System.Reflection;
using System.Configuration;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Responsible with creating an implmentation of WebClient pointed at the base address of the API service.
    /// 
    /// Additionally, it offers the ability to setup an HTTP(S) proxy via an IWebProxy instance or via host port
    /// username and password combinations (or any combinations of these four), and to setup credentials.
    /// </summary>
    public abstract class AbstractAPIWrapper
    {
        /// <summary>
        /// HTTP authorization header name.
        /// </summary>
        private const string AUTHORIZATION_HEADER = "Authorization";

        /// <summary>
        /// Default base address of the API service.
        /// </summary>
        private const string DEFAULT_BASE_ADDRESS = "https://api.service.example/";

        /// <summary>
        /// The base address of the API service. Defaults to DEFAULT_BASE_ADDRESS, but can be overridden
        /// via the application configuration file.
        /// </summary>
        public static readonly string BASE_ADDRESS;

        /// <summary>
        /// Static constructor for initializing the base address.
        /// </summary>
        static AbstractAPIWrapper()
        {
            // Runs once per application domain, and BASE_ADDRESS cannot change afterwards.
            string baseAddress = DEFAULT_BASE_ADDRESS;

            // Any failure while reading configuration falls back to the default. An exception
            // escaping a static constructor would leave the type unusable for the rest of the
            // domain.
            try
            {
                string currentAssemblyLocation = Assembly.GetExecutingAssembly().Location;
                // Opens the .config file named after this assembly's own path, not the host
                // application's configuration.
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(currentAssemblyLocation);

                if (configuration != null && configuration.HasFile)
                {
                    AppSettingsSection appSettingsSection = configuration.AppSettings;

                    if (appSettingsSection != null)
                    {
                        KeyValueConfigurationCollection keyValueConfigurationCollection = appSettingsSection.Settings;

                        if (keyValueConfigurationCollection != null)
                        {
                            KeyValueConfigurationElement keyValueConfigurationElement = keyValueConfigurationCollection["baseaddress"];

                            if (keyValueConfigurationElement != null)
                            {
                                string baseAddressValue = keyValueConfigurationElement.Value;

                                // Empty values and values starting with '$' are ignored, and the
                                // default is kept.
                                if (!string.IsNullOrEmpty(baseAddressValue) && !baseAddressValue.StartsWith("$"))
                                {
                                    baseAddress = baseAddressValue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore potential exceptions
            }

            BASE_ADDRESS = baseAddress;
        }

        /// <summary>
        /// The web client for sending requests to the API service.
        /// </summary>
        protected com.lanbenia.http.WebClient webClient;

        #region methods to setup proxy
        /// <summary>
        /// Setup proxy for API wrapper
        /// </summary>
        /// <param name="webProxy">web proxy</param>
        public void SetUpProxy(IWebProxy webProxy)
        {
            // Replaces any earlier proxy setting.
            webClient.ProxyData = new ProxyData(webProxy, null, null);
        }

        /// <summary>
        /// Setup proxy for API wrapper
        /// </summary>
        /// <param name="host">host</param>
        /// <param name="port">port</param>
        public void SetUpProxy(string host, string port)
        {
            this.SetUpProxy(host, port, null, null);
        }

        /// <summary>
        /// Setup proxy for API wrapper
        /// </summary>
        /// <param name="host">hostname</param>
        /// <param name="port">port</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public void SetUpProxy(string host, string port, string username, string password)
        {
            // A null or non-numeric port leaves portNumber at 0 instead of throwing.
            int portNumber = 0;
            try
            {
                portNumber = int.Parse(port);
            }
            catch (Exception) { }

            // The password is passed as a char array, and a null password stays null.
            webClient.ProxyData = new ProxyData(host, portNumber, username, password != null ? password.ToCharArray() : null);
        }
        #endregion

        #region methods to setup API credentials
        /// <summary>
        /// Setup API wrapper credentials
        /// </summary>
        /// <param name="credentials">ICredentials</param>
        public void SetUpCredentials(ICredentials credentials)
        {
            // Clearing first leaves only one authentication scheme active.
            ClearCredentials();
            webClient.Credentials = credentials;
        }

        /// <summary>
        /// Setup API wrapper credentials
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public void SetUpCredentials(string username, string password)
        {
            // Example: user a and password b give "a:b", which is "YTpi" in UTF-8 Base64, so the
            // header is "Basic YTpi".
            ClearCredentials();
            string credentials = string.Format("{0}:{1}", username, password);
            string authorizationBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            string authorizationHeaderValue = string.Format("Basic {0}", authorizationBase64);
            webClient.Headers[AUTHORIZATION_HEADER] = authorizationHeaderValue;
        }

        /// <summary>
        /// Setup API wrapper credentials using API ID and API key
        /// </summary>
        /// <param name="apiID">API ID string</param>
        /// <param name="apiKey">API key string</param>
        public void SetUpApiCredentials(string apiID, string apiKey)
        {
            // Both values are checked before ClearCredentials, so invalid input throws and leaves
            // the existing credentials in place.
            if (!string.IsNullOrEmpty(apiID) && HmacAuthHeader.IsValidAuthHeaderToken(apiID))
            {
                if (!string.IsNullOrEmpty(apiKey) && HmacAuthHeader.IsValidHexBinary(apiKey))
                {
                    ClearCredentials();
                    // The header is recomputed before every request from the host, URI, parameters
                    // and method, so each request carries its own signature. The handler is kept
                    // in preMakeRequest so ClearCredentials can detach it; a handler left attached
                    // would keep overwriting the header.
                    webClient.PreMakeRequest += preMakeRequest = (e) =>
                    {
                        string authorizationHeaderValue = HmacAuthHeader.HmacSha256.CalculateAuthorizationHeader(
                            apiID, apiKey, e.HostName, e.UriString, e.UrlParams, e.HttpMethod);
                        webClient.Headers[AUTHORIZATION_HEADER] = authorizationHeaderValue;
                    };
                }
                else
                {
                    throw new ArgumentException("Invalid API key.");
                }
            }
            else
            {
                throw new ArgumentException("Invalid API ID.");
            }
        }

        /// <summary>
        /// Clear API credentials (BASIC and HMAC) for access to API endpoint.
        /// </summary>
        private void ClearCredentials()
        {
            // Resets all three ways credentials can be set: the Credentials property, a fixed
            // Authorization header and the signing handler.
            webClient.Credentials = null;
            if (webClient.Headers.ContainsKey(AUTHORIZATION_HEADER))
            {
                webClient.Headers.Remove(AUTHORIZATION_HEADER);
            }
            if (preMakeRequest != null)
            {
                webClient.PreMakeRequest -= preMakeRequest;
                preMakeRequest = null;
            }
        }

        /// <summary>
        /// PreMakeRequest event callback to calculate authorization header for each request.
        /// </summary>
        private PreMakeRequestEventHandler preMakeRequest;
        #endregion

        /// <summary>
        /// Simple constructor.
        /// Creates an instance of WebClient and sets its base address.
        /// </summary>
        protected AbstractAPIWrapper()
        {
            webClient = new com.lanbenia.http.WebClient();
            webClient.BaseAddress = BASE_ADDRESS;
        }
    }
}
