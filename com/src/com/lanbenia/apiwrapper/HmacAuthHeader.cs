using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace com.lanbenia.apiwrapper
{
    /// <summary>
    /// Builds the HMAC-signed Authorization header used with an API ID and a hex API key.
    ///
    /// The header reads:
    ///   LANBENIA-HMAC-SHA256 id=&lt;id&gt;,ts=&lt;milliseconds since 1970 UTC&gt;,nonce=&lt;32 hex digits&gt;,sig=&lt;64 hex digits&gt;
    /// and sig is the lower-case hex HMAC-SHA256, under the bytes of the hex key, of the UTF-8 text
    ///   id \n host \n path and parameters \n method \n ts \n nonce
    /// so a server that knows the key can rebuild the text from the request and the header's own
    /// fields, and check it.
    /// </summary>
    public static class HmacAuthHeader
    {
        /// <summary>
        /// Name of the scheme that starts the header value.
        /// </summary>
        public const string SCHEME = "LANBENIA-HMAC-SHA256";

        /// <summary>
        /// True when the value can stand as an HTTP token in the header (letters, digits and
        /// the token punctuation; no spaces, commas or '=').
        /// </summary>
        public static bool IsValidAuthHeaderToken(string token)
        {
            return token != null && Regex.IsMatch(token, @"^[A-Za-z0-9!#$%&'*+.^_`|~-]+$");
        }

        /// <summary>
        /// True for a non-empty hex string of whole bytes (an even number of hex digits).
        /// </summary>
        public static bool IsValidHexBinary(string hex)
        {
            return hex != null && Regex.IsMatch(hex, @"^(?:[0-9A-Fa-f]{2})+$");
        }

        /// <summary>
        /// Decodes a hex string that IsValidHexBinary accepts.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        /// <summary>
        /// Lower-case hex of the bytes.
        /// </summary>
        public static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The HMAC-SHA256 signing.
        /// </summary>
        public static class HmacSha256
        {
            /// <summary>
            /// Returns the Authorization header value for one request, with a fresh timestamp and
            /// nonce. urlParams is the request's parameter text ("?a=1&amp;b=2") or null.
            /// </summary>
            public static string CalculateAuthorizationHeader(string id, string key, string host, string uri,
                string urlParams, string method)
            {
                string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                    .TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
                byte[] nonceBytes = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(nonceBytes);
                }
                string nonce = ToHex(nonceBytes);
                string signature = Sign(id, key, host, uri + (urlParams ?? string.Empty), method, timestamp, nonce);
                return string.Format("{0} id={1},ts={2},nonce={3},sig={4}", SCHEME, id, timestamp, nonce, signature);
            }

            /// <summary>
            /// The signature over the request's fields, as CalculateAuthorizationHeader puts it in
            /// the header.
            /// </summary>
            public static string Sign(string id, string key, string host, string pathAndParams, string method,
                string timestamp, string nonce)
            {
                string data = string.Join("\n", new string[] { id, host, pathAndParams, method, timestamp, nonce });
                using (HMACSHA256 hmac = new HMACSHA256(FromHex(key)))
                {
                    return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
                }
            }
        }
    }
}
