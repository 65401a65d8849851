using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using com.lanbenia.http.events;
using com.lanbenia.http.proxy;

namespace com.lanbenia.http
{
    /// <summary>
    /// *************************************************************************************************
    /// Implements a traditional synchronous request/response streaming HTTP post (ie. the underlying     *
    /// implementation makes the GetResponse() call that blocks until the response is available). The     *
    /// results of a MakeXXXPostRequest() call can be obtained by calling GetResponse() to get back a     *
    /// Byte[] array, GetResponseCode() and so forth. The handler must be initialized with Init() before  *
    /// making a request.                                                                                 *
    /// *************************************************************************************************
    /// </summary>
    public class WebRequestHandlerImpl : WebRequestHandler
    {
        private const string USER_AGENT = "LanneRel#API"; // Default value of the C# user agent

        /// <summary>
        /// Null until Init, and every other member uses it. An HttpWebRequest serves one request,
        /// so Init must run again before each new request.
        /// </summary>
        private HttpWebRequest connection;


        // Request Methods
        // ===============

        public override void MakeFormUrlEncodedPostRequest(String encodedQueryString, String encoding)
        {
            // Setting the Content-Type to "application/x-www-form-urlencoded; charset=<encoding>"
            connection.ContentType = string.Format("application/x-www-form-urlencoded; charset={0}", encoding);

            InfoWriteLine("Obtaining the request's OutputStream");
            // Content type and length must be set before this call; HttpWebRequest rejects those
            // changes once the request stream is open.
            Stream os = connection.GetRequestStream();

            InfoWriteLine("Writing to the request's OutputStream");
            // The query string is written as given, so it must already be URL-encoded.
            WriteText(os, encodedQueryString, encoding);

            InfoWriteLine("Closing the request's OutputStream");
            os.Close();
        }


        public override void MakeOctetStreamPostRequest(FileInfo binaryFile, bool useStreamingMode,
                                                        com.lanbenia.http.events.UploadProgressChangedEventHandler listener)
        {
            if (useStreamingMode)
            {
                InfoWriteLine("Using 'FixedLengthStreamingMode' with Content-Length=" + binaryFile.Length);

                // Send the body unchunked and unbuffered, with a fixed Content-Length.
                connection.SendChunked = false;
                // With both chunking and buffering off, ContentLength must be set before
                // GetRequestStream, as it is below. Outside streaming mode the body is buffered,
                // so progress tracks copying into the buffer rather than sending.
                connection.AllowWriteStreamBuffering = false;
            }

            connection.ContentType = "binary/octet-stream";

            // Sets the "Content-Length: binaryFile.Length" header in the HTTP request
            connection.ContentLength = binaryFile.Length;

            InfoWriteLine("Obtaining the request's OutputStream");
            Stream os = connection.GetRequestStream();

            InfoWriteLine("Writing to the request's OutputStream");
            Stream fis = new FileStream(binaryFile.FullName, FileMode.Open, FileAccess.Read);

            try
            {
                WriteFile(os, fis, binaryFile.Length, listener);
            }
            finally
            {
                fis.Close();
            }

            InfoWriteLine("Closing the request's OutputStream");
            os.Close();
        }


        public override void MakeMultiPartPostRequest(Dictionary<string, Object> formParameters,
                                                      string boundaryString, string encoding, bool useStreamingMode,
                                                      com.lanbenia.http.events.UploadProgressChangedEventHandler listener)
        {
            if (useStreamingMode)
            {
                // CHUNK_SIZE only sets the read size in WriteFile; the connection chooses its own
                // chunk framing. Chunking lets the body go out without a known total length.
                InfoWriteLine("Using 'ChunkedStreamingMode' with CHUNK_SIZE=" + CHUNK_SIZE);

                connection.SendChunked = true;
                connection.AllowWriteStreamBuffering = false;
            }

            // The same boundaryString frames the body, so header and body agree.
            connection.ContentType = string.Format("multipart/form-data; boundary={0}", boundaryString);

            InfoWriteLine("Obtaining the request's OutputStream");
            Stream os = connection.GetRequestStream();

            InfoWriteLine("Writing to the request's OutputStream");
            WriteMultiPartPostRequestBody(os, boundaryString, formParameters, encoding, listener);

            InfoWriteLine("Closing the request's OutputStream");
            os.Close();
        }


        public override byte[] GetResponse()
        {
            Stream response = null;

            try
            {
                InfoWriteLine("Obtaining the response's InputStream");
                // Error statuses throw WebException here instead of returning a body;
                // GetResponseCode reads them.
                HttpWebResponse res = (HttpWebResponse) connection.GetResponse();
                response = res.GetResponseStream();

                InfoWriteLine("Reading from the response's InputStream\r\n");
                return GetBytes(response);
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
        }


        public override int GetResponseCode()
        {
            HttpStatusCode responseCode;

            try
            {
                // This also obtains the response, so it sends the request if GetResponse() has not
                // run yet.
                HttpWebResponse response = (HttpWebResponse) connection.GetResponse();
                responseCode = response.StatusCode;
            }
            catch (WebException exception)
            {
                // ProtocolError means the server answered with an error status, so codes such as
                // 401 are returned instead of thrown; timeouts and connection failures still
                // propagate.
                if (exception.Status == WebExceptionStatus.ProtocolError) // Need to check this way to avoid faulty exception bubbling
                {
                    HttpWebResponse response = (HttpWebResponse) exception.Response;
                    responseCode = response.StatusCode;
                    // Nothing reads an error response's body, so it is closed to free its connection.
                    response.Close();
                }
                else
                {
                    throw exception; // Since we are dealing with exceptions, this will terminate the thread it happens in
                }
            }

            return (int) responseCode;
        }


        // Common methods
        // ==============

        public override void SetConnectTimeout(int timeout)
        {
            // Milliseconds before GetRequestStream or GetResponse gives up.
            connection.Timeout = timeout;
        }


        public override void SetReadTimeout(int timeout)
        {
            connection.ReadWriteTimeout = timeout;
        }


        /// <summary>
        /// Sets the header with the given name on the request, replacing any existing value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public override void AddHeader(String name, String value)
        {
            // Restricted headers such as Content-Type, Content-Length or User-Agent throw
            // ArgumentException here; they are set through properties.
            connection.Headers[name] = value;
        }


        /// <summary>
        /// Adds user agent literally in case the customer wants to use their own liking, such as 
        /// Google's Chrome or something.
        /// </summary>
        /// <param name="userAgentValue"></param>
        public override void AddUserAgentHeader(String userAgentValue)
        {
            // Setting the User-Agent the C# way
            connection.UserAgent = userAgentValue;
        }


        public override String GetDefaultUserAgentHeaderValue()
        {
            return (USER_AGENT);
        }


        public override int GetUnauthorizedResponseCodeConstant()
        {
            return ((int) HttpStatusCode.Unauthorized);
        }


        public override bool ReleaseResources()
        {
            // Nothing special needs to be released explicitly or otherwise
            return (true);
        }


        public override void Init(Uri url, ProxyData proxyData, System.Net.ICredentials credentials)
        {
            // The cast fails for non-HTTP schemes. Without proxy data the default proxy is kept.
            connection = (HttpWebRequest) HttpWebRequest.Create(url);

            if (proxyData != null)
            {
                var proxy = NewProxy(proxyData);
                connection.Proxy = proxy;
            }

            if (credentials != null)
            {
                connection.Credentials = credentials;
            }

            connection.Method = "POST"; // If you want to do an HTTP GET then you would use this: "GET"
        }

        private static IWebProxy NewProxy(ProxyData proxyData) {
            // A supplied IWebProxy wins over host and port; its Credentials are replaced when
            // username and password are both set.
            IWebProxy proxy = proxyData.proxy != null ? proxyData.proxy : new WebProxy(proxyData.host, proxyData.port);
            if (proxyData.username != null && proxyData.password != null) {
                proxy.Credentials = new NetworkCredential(proxyData.username, new string(proxyData.password));
            }

            return proxy;
        }

    }
}
