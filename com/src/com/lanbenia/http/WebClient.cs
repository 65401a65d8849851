/*
 * Sends HTTP POST requests and returns the response as raw bytes or as UTF-8 text. A request
 * either sends the QueryString as a form-urlencoded body, or uploads a file as an octet stream
 * with the parameters moved into the URL. MakeRequest builds the URL and gets a request handler,
 * whose type is found once by reflection and cached in a static field. It raises PreMakeRequest,
 * sends the request, and repeats the attempt after an unauthorized reply, up to
 * numberOfRetriesOn401 times. The static settings are shared by every instance and are read once
 * from the assembly's config file by the static constructor. UploadFileAsync runs the same upload
 * on its own thread and reports the outcome through UploadFileCompleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using com.lanbenia.http.events;
using com.lanbenia.http.proxy;

namespace com.lanbenia.http
{
	public class WebClient
	{
        #region Private Fields

        /// <summary>
        /// Pause in milliseconds that WaitBeforeRetry inserts between unauthorized attempts.
        /// </summary>
        private const int RETRY_TIMEOUT_MS = 2000;
        /// <summary>
        /// The URL query is encoded as ISO-8859-1, while the form body and the decoded response use
        /// UTF-8.
        /// </summary>
        private const string RequestURLQueryStringEncoding = "ISO-8859-1";
        private const string RequestBodyQueryStringEncoding = "UTF-8";
        private const string ResponseBodyEncoding = "UTF-8";
        /// <summary>
        /// Set on the first NewWebRequestHandler call and reused afterwards, so the assembly scan
        /// runs only while it is still null.
        /// </summary>
        private static Type webRequestHandlerType = null;
        #endregion

        #region Public Fields

        /// <summary>
        /// Extra attempts after an unauthorized reply. The default 0 means a single attempt, and a
        /// negative value also gives one attempt. The "retries" app setting can override it.
        /// </summary>
        public static sbyte numberOfRetriesOn401 = 0;
		/// <summary>
		/// Passed to the handler for file uploads only; the "lfmode" app setting can override it.
		/// </summary>
		public static bool useStreamingMode = true;
		/// <summary>
		/// Copied into every new handler through SetVerboseMode; the "verbose" app setting can
		/// override it.
		/// </summary>
		public static bool verbose = false;
        #endregion

        #region Public Properties

        public Dictionary<string, string> Headers;//header keys are case insensitive, and there is no guarantee on ordering of inserted header keys
        public NameValueCollection QueryString;//query string keys are case sensitive (they are not converted to lower or upper or any other case), and the ordering of inserted query string keys is preserved
        public ICredentials Credentials;
        public ProxyData ProxyData;//The proxy should have defaultCredentials = true, so the webclient uses the local credentilas, or use proxyDataObj.setCredentials(username,password)
        /// <summary>
        /// When null or empty, uriString must be an absolute URI. Otherwise uriString is resolved
        /// against this address by the standard Uri rules.
        /// </summary>
        public string BaseAddress;
        #endregion

        /// <summary>
        /// Raised before every attempt, retries included, on the thread making the request.
        /// </summary>
        public event PreMakeRequestEventHandler PreMakeRequest;

		/// <summary>
		/// Raised on the uploading thread each time the handler reports progress.
		/// </summary>
		public event events.UploadProgressChangedEventHandler UploadProgressChanged;

		/// <summary>
		/// Raised once per UploadFileAsync call, on its worker thread, carrying either the
		/// exception or the result string.
		/// </summary>
		public event events.UploadFileCompletedEventHandler UploadFileCompleted;

		/// <summary>
		/// Still sends a POST: with no file, QueryString goes out as the form body.
		/// </summary>
		public byte[] DownloadData(string uriString)// throws Exception
		{
			return MakeRequest(uriString, null);
		}

		public string DownloadString(string uriString)// throws Exception
		{
			return System.Text.Encoding.GetEncoding(ResponseBodyEncoding).GetString(MakeRequest(uriString, null));
		}

		/// <summary>
		/// A null filePath gives a plain form POST, the same request as DownloadString.
		/// </summary>
		public string UploadFile(string uriString, string filePath)// throws Exception
		{
			return System.Text.Encoding.GetEncoding(ResponseBodyEncoding).GetString(MakeRequest(uriString, filePath == null ? null : new FileInfo(filePath)));
		}

		/// <summary>
		/// Returns at once. The thread is a foreground thread by default, so it keeps the process
		/// alive until the upload finishes.
		/// </summary>
		public void UploadFileAsync(string uriString, string filePath, object userState)
		{
			Thread thread;
			thread = new Thread(new ThreadStart(() =>
			{
				string resultString = null;
				Exception exception = null;
				try
				{
					resultString = UploadFile(uriString, filePath);
				}
				catch (Exception e)
				{
					exception = e;
				}
				// Called after the try/catch, so it runs on success and on failure; with no
				// subscriber, the result and any error are dropped.
				OnUploadFileCompletedEvent(exception, userState, resultString);
			}));
			thread.Start();
		}

		/// <summary>
		/// Builds the URL once, then loops: each attempt gets a fresh handler, adds the Headers,
		/// and sends either the form body or the file. The finally block releases the last handler
		/// even when sending throws.
		/// </summary>
		protected virtual byte[] MakeRequest(string uriString, FileInfo binaryFile)// throws Exception
		{
			// Only uploads get a URL query, made from a copy of QueryString plus a filename entry.
			// Form posts carry their parameters in the body instead.
			NameValueCollection queryString = (binaryFile == null ? null : GetURLQueryStringForFileUpload(QueryString, binaryFile));
			Uri url = BuildURL(BaseAddress, uriString, queryString, RequestURLQueryStringEncoding);
			// A local copy is counted down so that the static setting stays unchanged for later
			// calls.
			sbyte numberOfRetries = numberOfRetriesOn401;
			WebRequestHandler webRequestHandler = null;
			try
			{
				string urlParams;
				do
				{
					// This text is used only for the PreMakeRequest notice and is not part of the
					// request itself.
					urlParams = queryString == null ? null : urlNameValueCollectionToString(queryString);
					OnPreMakeRequestEvent(url.Host, url.AbsolutePath, urlParams, "POST");
					webRequestHandler = NewWebRequestHandler(url, ProxyData, Credentials);
					webRequestHandler.AddHeaders(Headers);
					if (binaryFile == null)
					{
						// The body is "k=v&k2=v2" with no leading "?", encoded as UTF-8.
						webRequestHandler.MakeFormUrlEncodedPostRequest(GetURLEncodedQueryString(QueryString, false, RequestBodyQueryStringEncoding), RequestBodyQueryStringEncoding);
					}
					else
					{
						webRequestHandler.MakeOctetStreamPostRequest(binaryFile, useStreamingMode, delegate(events.UploadProgressChangedEventArgs e)
                        {
                            OnUploadProgressChangedEvent(e.ProgressPercentage, e.BytesSent, e.TotalBytesToSend, e.IsSignificant);
                        });
					}
				} while (numberOfRetries-- > 0 && webRequestHandler.IsUnauthorized() && webRequestHandler.ReleaseResources() && WaitBeforeRetry());
				// The response is read from the last handler, which may be the one that got the
				// unauthorized reply.
				return webRequestHandler.GetResponse();
			}
			finally
			{
				// The handler is null if MakeRequest threw before the first handler was built.
				// Handlers from earlier attempts were already released in the loop condition.
				if (webRequestHandler != null)
				{
					webRequestHandler.ReleaseResources();
				}
			}
		}

		/// <summary>
		/// Copies the caller's collection so that QueryString is left as it was. A "save_as" value
		/// overrides the file name: with save_as=a.txt and file b.bin, filename becomes a.txt;
		/// without save_as it becomes b.bin.
		/// </summary>
		private static NameValueCollection GetURLQueryStringForFileUpload(NameValueCollection queryString, FileInfo binaryFile)
		{
			NameValueCollection urlQueryString = queryString == null ? new NameValueCollection() : new NameValueCollection(queryString);
			string saveAs = urlQueryString.Get("save_as");
			urlQueryString["filename"] = saveAs != null ? saveAs : binaryFile.Name;
			return urlQueryString;
		}

		private static Uri BuildURL(string baseAddress, string endPointPath, NameValueCollection queryString, string encoding)// throws Exception
		{
			endPointPath += queryString == null ? "" : GetURLEncodedQueryString(queryString, true, encoding);
			return baseAddress == null || "".Equals(baseAddress) ? new Uri(endPointPath) : new Uri(new Uri(baseAddress), endPointPath);
		}

		private static WebRequestHandler NewWebRequestHandler(Uri url, ProxyData proxyData, ICredentials credentials)// throws Exception
		{
			WebRequestHandler webRequestHandler = NewWebRequestHandler();
			webRequestHandler.Init(url, proxyData, credentials);
			webRequestHandler.SetConnectTimeout(-1);
			webRequestHandler.SetReadTimeout(-1);
			webRequestHandler.AddUserAgentHeader(webRequestHandler.GetDefaultUserAgentHeaderValue());
			webRequestHandler.SetVerboseMode(verbose);
			return webRequestHandler;
		}

		/// <summary>
		/// Tries the names in the listed order against the assemblies already loaded. The first
		/// type deriving from WebRequestHandler is cached, and the method calls itself once to
		/// create an instance. If nothing matches, WebRequestHandlerImpl is cached, so assemblies
		/// loaded later are never searched.
		/// </summary>
		private static WebRequestHandler NewWebRequestHandler()
		{
			if (webRequestHandlerType == null)
			{
				string[] webRequestHandlerTypeNames =
                {
                    "Lanbenia.VisualStudio.AddIn.Api.ACWebRequestHandler",
                    "Lanbenia.TFS.Activity.Api.ACWebRequestHandler",
                    "Lanbenia.TFS.Synchronizer.Api.ACWebRequestHandler"
                };
				foreach (String webRequestHandlerTypeName in webRequestHandlerTypeNames)
				{
					try
					{
						foreach (Assembly curAsm in AppDomain.CurrentDomain.GetAssemblies())//not available on Pocket PC compact Framework!
						{
							try
							{
								// This local variable hides the static field, which is therefore
								// assigned through WebClient. qualifier.
								Type webRequestHandlerType = curAsm.GetType(webRequestHandlerTypeName);
								if (webRequestHandlerType != null && typeof(WebRequestHandler).IsAssignableFrom(webRequestHandlerType))
								{
									WebClient.webRequestHandlerType = webRequestHandlerType;
									// The field is now set, so this recursive call goes straight
									// to creating the instance.
									return NewWebRequestHandler();
								}
							}
							catch (Exception)
							{
							}
						}
					}
					catch (Exception)
					{
					}
				}
				WebClient.webRequestHandlerType = typeof(WebRequestHandlerImpl);
			}

			WebRequestHandler webRequestHandler;
			try
			{
				// Passing true allows a non-public parameterless constructor. If creation fails,
				// only this call falls back to WebRequestHandlerImpl, and the cached type is kept.
				webRequestHandler = (WebRequestHandler)Activator.CreateInstance(webRequestHandlerType, true);
			}
			catch (Exception)
			{
				webRequestHandler = new WebRequestHandlerImpl();
			}
			return webRequestHandler;
		}

		/// <summary>
		/// Keys are added unencoded and values URL-encoded; pairs with a null key or value are
		/// skipped. For example, {a:"x y", b:null} with the separator flag gives "?a=x+y". A key
		/// added twice yields one pair whose values are joined by a comma before encoding.
		/// </summary>
		private static string GetURLEncodedQueryString(NameValueCollection queryString, bool includeURLQueryStringSeparator, string encoding)// throws Exception
		{
			string retQueryString = "";
			if (queryString != null && queryString.Count > 0)
			{
				StringBuilder retQueryStringSB = new StringBuilder();
				foreach (string key in queryString.Keys)
				{
					if (key != null)
					{
						object value = queryString[key];
						if (value != null)
						{
							retQueryStringSB.Append(retQueryStringSB.Length == 0 ? (includeURLQueryStringSeparator ? "?" : "") : "&");
							retQueryStringSB.Append(key + "=" + UrlEncode(value.ToString(), encoding));
						}
					}
				}
				retQueryString = retQueryStringSB.ToString();
			}
			return retQueryString;
		}

		/// <summary>
		/// Returns "" if encoding throws, for example on an unknown encoding name, so the pair
		/// becomes "key=".
		/// </summary>
		private static string UrlEncode(string urlParam, string encoding)
		{
			string encodedUrlParam = "";
			try
			{
				encodedUrlParam = HttpUtility.UrlEncode(urlParam, System.Text.Encoding.GetEncoding(encoding));
			}
			catch (Exception)
			{
			}
			return encodedUrlParam;
		}

		/// <summary>
		/// Concatenates five hex numbers below int.MaxValue. Each number is 1 to 8 digits long, up
		/// to "7fffffff", so the boundary is 5 to 40 characters.
		/// </summary>
		private static string NewMultiPartBoundaryString()
		{
			StringBuilder boundary = new StringBuilder();
			Random rand = new Random();
			//Random generating the same numbers if they are being generated very close each others: ref http://www.dotnetcurry.com/ShowArticle.aspx?ID=402
			for (int i = 0; i < 5; i++)
			{
				boundary.Append(Convert.ToString(rand.Next(int.MaxValue), 16));
			}
			return boundary.ToString();
		}

		/// <summary>
		/// Always returns true so that it can sit in the retry condition's &amp;&amp; chain.
		/// </summary>
		private static bool WaitBeforeRetry()
		{
			try
			{
				Thread.Sleep(RETRY_TIMEOUT_MS);
			}
			catch (Exception)
			{
			}
			return true;
		}

		/// <summary>
		/// Handlers run synchronously, before the handler for that attempt is created.
		/// </summary>
		protected void OnPreMakeRequestEvent(string hostName, string uriString, string urlParams, string httpMethod)
		{
			if (PreMakeRequest != null)
			{
				PreMakeRequest(new PreMakeRequestEventArgs(hostName, uriString, urlParams, httpMethod));
			}
		}

		protected void OnUploadProgressChangedEvent(int progressPercentage, long bytesSent, long totalBytesToSend, bool isSignificant)
		{
			if (UploadProgressChanged != null)
			{
				UploadProgressChanged(new events.UploadProgressChangedEventArgs(progressPercentage, bytesSent, totalBytesToSend, isSignificant));
			}
		}

		private void OnUploadFileCompletedEvent(Exception error, object userState, string result)
		{
			if (UploadFileCompleted != null)
			{
				UploadFileCompleted(new events.UploadFileCompletedEventArgs(error, userState, result));
			}
		}

		/// <summary>
		/// Creates empty Headers and QueryString so that callers can add entries directly;
		/// Credentials, ProxyData and BaseAddress start as null.
		/// </summary>
		public WebClient()
		{
			Headers = new Dictionary<string, string>();
			QueryString = new NameValueCollection();
		}

		/// <summary>
		/// Runs once before WebClient is first used. The protocol change applies to the whole
		/// process, because ServicePointManager is global.
		/// </summary>
		static WebClient()
		{
			#region Reading params from app config
			try
			{
				// Turns off TLS 1.0 and SSL 3 and turns on TLS 1.1 and 1.2, keeping any other
				// flags that were already set.
				ServicePointManager.SecurityProtocol &= ~SecurityProtocolType.Tls;
				ServicePointManager.SecurityProtocol &= ~SecurityProtocolType.Ssl3;
				ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

				//System.Configuration.ConfigurationSettings.AppSettings can't be used: It does NOT re-read config.exe file when it changes
				//  http://stackoverflow.com/questions/3958671/app-setting-values-are-not-updating-from-app-config-after-changed-during-debuggi
				//  http://www.csharp-examples.net/open-another-configuration-file/
				string dirPath = Assembly.GetExecutingAssembly().Location;
				// OpenExeConfiguration opens the .config file named after the file path it is
				// given.
				Configuration configuration = ConfigurationManager.OpenExeConfiguration(dirPath);
				if (configuration != null && configuration.HasFile)
				{
					AppSettingsSection appSettings = configuration.AppSettings;
					if (appSettings != null)
					{
						KeyValueConfigurationCollection appSettingsCollection = appSettings.Settings;
						if (appSettingsCollection != null)
						{
							try
							{
								KeyValueConfigurationElement entry = appSettingsCollection["retries"];
								// Each setting is parsed in its own try block, so a bad value
								// keeps only that default. A missing key re-parses the current
								// default, leaving it unchanged. Values outside -128..127 throw
								// here and are ignored.
								numberOfRetriesOn401 = sbyte.Parse(entry != null ? entry.Value : numberOfRetriesOn401.ToString());
							}
							catch (Exception)
							{
							}
							try
							{
								KeyValueConfigurationElement entry = appSettingsCollection["lfmode"];
								useStreamingMode = bool.Parse(entry != null ? entry.Value : useStreamingMode.ToString());
							}
							catch (Exception)
							{
							}
							try
							{
								KeyValueConfigurationElement entry = appSettingsCollection["verbose"];
								verbose = bool.Parse(entry != null ? entry.Value : verbose.ToString());
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including in the protocol lines, skips the remaining settings and
				// is only written to standard error.
				System.Console.Error.WriteLine("{0} {1}", ex.Message, ex.StackTrace);
			}
			#endregion
		}

		/// <summary>
		/// Produces the "?k=v&amp;..." text passed to PreMakeRequest. It always encodes as UTF-8,
		/// so for non-ASCII values it can differ from the real URL, which uses ISO-8859-1. Pairs
		/// with a null key or value are left out.
		/// </summary>
		private string urlNameValueCollectionToString(NameValueCollection collection)
		{
			if (collection == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			sb.Append('?');
			bool appended = false;
			for (int i = 0; i < collection.Count; i++)
			{
				string key = collection.GetKey(i);
				string value = collection.Get(i);
				if (key != null && value != null)
				{
					if (appended)
						sb.Append("&");
					sb.Append(key);
					sb.Append("=");
					sb.Append(HttpUtility.UrlEncode(value, System.Text.Encoding.UTF8));
					appended = true;
				}
			}
			// Only the "?" was written, meaning no pair qualified.
			if (sb.Length == 1)
			{
				return null;
			}
			return sb.ToString();
		}

	}
}
