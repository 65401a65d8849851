namespace com.lanbenia.http.util
{
    /// <summary>
    /// *************************************************************************************************************************
    /// Internal class designed to mitigate the differences in behaviour when retrofitting the java HttpUtility.Urlcode() for use
    /// in the C# version of the API wrapper. Specifically when using the http request object with urlencoded data you should
    /// not call urlEncode() and rather specify this in the request object. This class just ignores the call, while the Java 
    /// version that is being cloned does not.
    /// 
    /// This implementation is very specifically concerned with a simple pass-through and is very much a hack. Using this class
    /// in this way is NOT a good example to any developer and is not in keeping with how the C# webrequest handler is designed.
    /// *************************************************************************************************************************
    /// </summary>
    internal static class HttpUtility
    {
        /// <summary>
        /// Returns the argument unchanged, null included. No characters are escaped, so whatever is
        /// passed in reaches the request exactly as given.
        /// </summary>
        public static string UrlEncode(string urlParam)
        {
            return urlParam;
        }
    }
}
