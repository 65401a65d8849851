/*
 * Abstract base for POST request handlers. Subclasses supply connection setup, headers, timeouts,
 * the three request body formats and response access, and the base class adds shared helpers for
 * them. The helpers write encoded text, copy a file with progress reporting, build a
 * multipart/form-data body and read a response stream into a byte array. The multipart writer uses
 * WriteText for boundaries and part headers and WriteFile for FileInfo values, so only file parts
 * raise progress events. The verbose flag, set by SetVerboseMode, is the only instance state here
 * and decides whether InfoWriteLine prints timestamped console lines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using com.lanbenia.http.events;

namespace com.lanbenia.http
{
    /// <summary>
    ///************************************************************************************************* 
    ///WebRequestHandler provides an abstraction for initiating POST based web requests with or          *
    ///without parameters. It only needs to be initialized with a target URL and makes readying this     *
    ///information for a request easy, regardless of the type of request. A caller can supply a listener *
    ///to react to upload progress. The interface allows for application of different implementations of *
    ///the underlying request logic while plugging nicely into the application's logic.                   *
    ///*************************************************************************************************                  
    /// </summary>
    public abstract class WebRequestHandler
    {
        // Globally used constants
        private const string DELIMITER = "--";
        /// <summary>
        /// CRLF ends every boundary and header line in the multipart body, and two of them in a row
        /// end a part's headers.
        /// </summary>
        private const string CRLF = "\r\n";

        /// <summary>
        /// WriteFile reads and writes the file in buffers of this many bytes, so progress can
        /// advance at most once per 64 KiB chunk.
        /// </summary>
        protected const int CHUNK_SIZE = 65536; // #bytes in streaming-mode chunks
        /// <summary>
        /// Starts as false, so InfoWriteLine prints nothing until SetVerboseMode(true) is called.
        /// </summary>
        private bool verbose;

        public abstract void MakeFormUrlEncodedPostRequest(string encodedQueryString, string encoding);

        public abstract void MakeOctetStreamPostRequest(FileInfo binaryFile, bool useStreamingMode,
                                                        UploadProgressChangedEventHandler listener);

        public abstract void MakeMultiPartPostRequest(Dictionary<string, Object> formParameters,
                                                      string boundaryString, string encoding,
                                                      bool useStreamingMode,
                                                      UploadProgressChangedEventHandler listener);

        public abstract void Init(Uri url, com.lanbenia.http.proxy.ProxyData proxyData, System.Net.ICredentials credentials);
        public abstract void SetConnectTimeout(int timeout);
        public abstract void SetReadTimeout(int timeout);
        public abstract void AddHeader(String name, String value);
        public abstract void AddUserAgentHeader(String userAgentValue);
        public abstract String GetDefaultUserAgentHeaderValue();
        public abstract Byte[] GetResponse();
        public abstract int GetResponseCode();
        public abstract int GetUnauthorizedResponseCodeConstant();
        public abstract bool ReleaseResources(); // true: All good, | false: no can do


        // Common methods (to be used by other subclasses where possible)
        // ==============================================================

        protected virtual void WriteFile(Stream requestOutputStream, Stream fileInputStream, long totalBytesToSend,
                                         UploadProgressChangedEventHandler listener)
        {
            // If either stream is null, nothing is copied and the listener gets no events, not
            // even the starting 0%.
            if ((requestOutputStream != null) && (fileInputStream != null))
            {
                int bytesRead = -1;
                int totalBytesRead = 0;
                int currentProgressPercentage = 0;
                int lastReportedProgressPercentage = 0;

                // When the total is zero or negative, the bytes are still copied below, but no
                // progress is logged or reported at all.
                if (totalBytesToSend > 0)
                {
                    // The starting 0% report is logged, and the listener gets it with
                    // IsSignificant set to true.
                    InfoWriteLine(String.Format("{0} / {1} [{2}%]", 0, totalBytesToSend, 0));
                    if (listener != null)
                        listener(new UploadProgressChangedEventArgs(0, 0, totalBytesToSend, true));
                }

                byte[] buffer = new byte[CHUNK_SIZE];

                // The loop runs until Read returns 0. Each chunk is flushed before the next read,
                // so data leaves chunk by chunk rather than all at the end.
                while ((bytesRead = fileInputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    requestOutputStream.Write(buffer, 0, bytesRead);
                    requestOutputStream.Flush();

                    if (totalBytesToSend > 0)
                    {
                        totalBytesRead += bytesRead;
                        // The percentage is truncated toward zero. For example, with a 100000-byte
                        // file the first 65536-byte chunk gives 65.536, which becomes 65, and the
                        // remaining 34464 bytes give exactly 100.
                        int progressPercentage = (int) (1.0*totalBytesRead/totalBytesToSend*100);

                        // A chunk only produces an event when it raises the whole-number
                        // percentage. Values above 100, which occur if the stream holds more bytes
                        // than the stated total, are ignored.
                        if ((progressPercentage > currentProgressPercentage) &&
                            (progressPercentage <= 100))
                        {
                            // Console logging is throttled to steps of at least 5 points since the
                            // last logged value, plus the final 100%.
                            if ((progressPercentage >= lastReportedProgressPercentage + 5) ||
                                (progressPercentage == 100))
                            {
                                InfoWriteLine(String.Format("{0} / {1} [{2}%]", totalBytesRead, totalBytesToSend, progressPercentage));
                                lastReportedProgressPercentage = progressPercentage;
                            }

                            currentProgressPercentage = progressPercentage;
                            // The listener hears about every rise, not just the logged ones.
                            // IsSignificant is true only when this step was also logged: after a
                            // log at 65, a rise to 68 is reported as not significant.
                            if (listener != null)
                                listener(new UploadProgressChangedEventArgs(progressPercentage, totalBytesRead,
                                                                            totalBytesToSend,
                                                                            (lastReportedProgressPercentage ==
                                                                             progressPercentage)));
                        }
                    }
                }
            }
        }


        protected virtual void WriteText(Stream requestOutputStream, string text, string encoding)
        {
            if ((requestOutputStream != null) && (text != null))
            {
                // Encoding.GetEncoding throws for an encoding name it does not recognise, so a bad
                // name fails on the first piece of text written.
                byte[] data = Encoding.GetEncoding(encoding).GetBytes(text);
                if (data != null)
                    requestOutputStream.Write(data, 0, data.Length);
            }
        }


        /// <summary>
        /// Builds the HTTP content and outputs it to the previously opened output stream. 
        /// The outputted content will look like this:
        /// -----  CUT HERE  -----
        /// --0xKhTmLbOuNdArY + CRLF
        /// Content-Disposition: form-data; name="name[0]" + 2*CRLF
        /// value[0] + CRLF
        ///
        /// i*(         --0xKhTmLbOuNdArY + CRLF
        /// Content-Disposition: form-data; name="name[i]" + 2*CRLF
        /// value[i] + CRLF
        ///     )
        ///
        /// --0xKhTmLbOuNdArY-- + CRLF
        /// ------  TO HERE  ------      
        /// </summary>
        protected virtual void WriteMultiPartPostRequestBody(Stream requestOutputStream, string boundaryString,
                                                             Dictionary<String, Object> formParameters,
                                                             string encoding,
                                                             UploadProgressChangedEventHandler listener)
        {
            // Add all of the form parameters
            if ((formParameters != null) && (formParameters.Count > 0))
            {
                // Parts are written in the dictionary's enumeration order.
                foreach (KeyValuePair<string, object> param in formParameters)
                {
                    if (!param.Equals(default(KeyValuePair<string, object>)))
                    {
                        string pairName = param.Key;
                        Object pairValue = param.Value;

                        // An entry with a null name or a null value produces no part at all.
                        if ((pairName != null) && (pairValue != null))
                        {
                            // A FileInfo value becomes a file part carrying the file's name and an
                            // application/octet-stream content type. Any other value is sent as
                            // text.
                            if (pairValue is FileInfo)
                            {
                                FileInfo binaryFile = (FileInfo) pairValue;
                                // The file is opened before this part's boundary is written. If
                                // opening fails, the exception leaves earlier parts already
                                // written and this part missing.
                                FileStream fileInputStream = new FileStream(binaryFile.FullName, FileMode.Open,
                                                                            FileAccess.Read);
                                try
                                {
                                    string contentType = "application/octet-stream";

                                    WriteText(requestOutputStream, DELIMITER + boundaryString + CRLF, encoding);
                                    WriteText(requestOutputStream,
                                              string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"",
                                                            pairName, binaryFile.Name) + CRLF, encoding);
                                    WriteText(requestOutputStream,
                                              string.Format("Content-Type: {0}",
                                                            (contentType != null) ? contentType : "application/octet-stream"
                                                      ) + "\r\n\r\n", encoding);
                                    
                                    // Progress is measured against this one file's length, so each
                                    // file part restarts the listener's percentage from 0.
                                    WriteFile(requestOutputStream, fileInputStream, binaryFile.Length, listener);
                                    WriteText(requestOutputStream, CRLF, encoding);
                                }
                                finally
                                {
                                    // The file is closed even when writing to the request stream
                                    // throws.
                                    fileInputStream.Close();
                                }
                            }
                            else
                            {
                                WriteText(requestOutputStream, DELIMITER + boundaryString + CRLF, encoding);

                                WriteText(requestOutputStream,
                                          string.Format("Content-Disposition: form-data; name=\"{0}\"",
                                                        pairName) + "\r\n\r\n", encoding);

                                // Non-file values are sent through ToString, so an integer 42 goes
                                // out as the text "42".
                                WriteText(requestOutputStream, pairValue.ToString(), encoding);
                                WriteText(requestOutputStream, CRLF, encoding);
                            }
                        }
                    }
                }
            }

            // The closing boundary, with its trailing "--", is always written. With no usable
            // parameters the body is only this closing line.
            WriteText(requestOutputStream, DELIMITER + boundaryString + DELIMITER, encoding);
            WriteText(requestOutputStream, CRLF, encoding);
        }


        /// <summary>
        /// Reads until the stream reports end of data, blocking as needed, and returns every byte
        /// in order. The stream is not closed here; that is left to the caller.
        /// </summary>
        protected virtual Byte[] GetBytes(Stream responseInputStream)
        {
            MemoryStream responseBuffer = new MemoryStream();
            byte[] buffer = new byte[16384];
            int bytesRead = 0;

            while ((bytesRead = responseInputStream.Read(buffer, 0, buffer.Length)) > 0)
                responseBuffer.Write(buffer, 0, bytesRead);

            responseBuffer.Flush();

            return responseBuffer.ToArray();
        }


        protected virtual void InfoWriteLine(String message)
        {
            // The timestamp comes from NewFormattedDate: local time, in square brackets, as a
            // two-digit year, month, day and 24-hour time.
            if (verbose) Console.WriteLine(NewFormattedDate() + " " + message);
        }


        public virtual void SetVerboseMode(bool verboseMode)
        {
            this.verbose = verboseMode;
        }


        /// <summary>
        /// A null or empty dictionary adds nothing. Pairs with a null name or value are skipped,
        /// and the rest are passed to AddHeader one at a time.
        /// </summary>
        public virtual void AddHeaders(Dictionary<String, String> headers)
        {
            if ((headers != null) && (headers.Count > 0))
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!header.Equals(default(KeyValuePair<string, string>)))
                    {
                        String name = header.Key;
                        String value = header.Value;
                        if ((name != null) && (value != null))
                            AddHeader(name, value);
                    }
                }
            }
        }


        /// <summary>
        /// Asks the subclass for the response code and compares it with the subclass's own
        /// unauthorized constant, so the comparison does not depend on the transport.
        /// </summary>
        public virtual bool IsUnauthorized()
        {
            InfoWriteLine("Reading the response code");
            int responseCode = GetResponseCode();
            InfoWriteLine("Response code: " + responseCode);
            return (responseCode == GetUnauthorizedResponseCodeConstant());
        }


        /// <summary>
        /// Uses the local clock rather than UTC.
        /// </summary>
        private static String NewFormattedDate()
        {
            return (System.DateTime.Now.ToString("[yy.MM.dd HH:mm:ss]"));
        }
    }
}
