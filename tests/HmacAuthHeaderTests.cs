/*
 * Tests credential checking and the HMAC-SHA256 authorization header built by HmacAuthHeader. The
 * signature test reads the id, ts and nonce back out of a generated header. It rebuilds the
 * newline-joined request string, computes the HMAC independently with the framework class, and
 * requires the same lowercase hex.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using com.lanbenia.apiwrapper;
using Xunit;

namespace Lanbenia.Tests
{
    public class HmacAuthHeaderTests
    {
        /// <summary>
        /// 32 hex digits, which the signature test turns into the 16 raw key bytes.
        /// </summary>
        private const string Key = "00112233445566778899aabbccddeeff";

        /// <summary>
        /// Each case gives the exact message SetUpApiCredentials must throw: an id with a space or
        /// an empty id, then a key with a non-hex digit or an odd number of digits.
        /// </summary>
        [Theory]
        [InlineData("bad id", Key, "Invalid API ID.")]
        [InlineData("", Key, "Invalid API ID.")]
        [InlineData("id", "0g", "Invalid API key.")]
        [InlineData("id", "abc", "Invalid API key.")]
        public void InvalidIdOrKeyIsRejected(string id, string key, string message)
        {
            var wrapper = new MitigationAPIWrapper();
            var e = Assert.Throws<ArgumentException>(() => wrapper.SetUpApiCredentials(id, key));
            Assert.Equal(message, e.Message);
        }

        /// <summary>
        /// Strips the scheme and one space, then splits on commas and each pair at its first '='
        /// only, so values may contain '='; a repeated name keeps its last value.
        /// </summary>
        private static Dictionary<string, string> Fields(string header)
        {
            Assert.StartsWith(HmacAuthHeader.SCHEME + " ", header);
            var fields = new Dictionary<string, string>();
            foreach (string pair in header.Substring(HmacAuthHeader.SCHEME.Length + 1).Split(','))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                fields[kv[0]] = kv[1];
            }
            return fields;
        }

        [Fact]
        public void SignatureIsTheHmacOfTheRequestFields()
        {
            string header = HmacAuthHeader.HmacSha256.CalculateAuthorizationHeader(
                "my-id", Key, "127.0.0.1", "/api/getapplist.do", "?a=1", "POST");
            var f = Fields(header);
            Assert.Equal("my-id", f["id"]);
            // ts and nonce come from the header because they change per call; path and query are
            // signed as one string.
            string data = string.Join("\n", "my-id", "127.0.0.1", "/api/getapplist.do?a=1", "POST", f["ts"], f["nonce"]);
            byte[] key = new byte[16];
            for (int i = 0; i < 16; i++) key[i] = Convert.ToByte(Key.Substring(i * 2, 2), 16);
            using (var hmac = new HMACSHA256(key))
            {
                // Lowercase hex without dashes, the form the header is expected to carry.
                string expected = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data))).Replace("-", "").ToLowerInvariant();
                Assert.Equal(expected, f["sig"]);
            }

            // The same request signed again gets a new nonce; another method or path another signature.
            var again = Fields(HmacAuthHeader.HmacSha256.CalculateAuthorizationHeader("my-id", Key, "127.0.0.1", "/api/getapplist.do", "?a=1", "POST"));
            Assert.NotEqual(f["nonce"], again["nonce"]);
            // Same ts and nonce, so only the method differs between the two signatures.
            Assert.NotEqual(HmacAuthHeader.HmacSha256.Sign("my-id", Key, "127.0.0.1", "/api/getapplist.do?a=1", "POST", f["ts"], f["nonce"]),
                HmacAuthHeader.HmacSha256.Sign("my-id", Key, "127.0.0.1", "/api/getapplist.do?a=1", "GET", f["ts"], f["nonce"]));
            Assert.NotEqual(f["sig"],
                HmacAuthHeader.HmacSha256.Sign("my-id", Key, "127.0.0.1", "/api/deleteapp.do?a=1", "POST", f["ts"], f["nonce"]));
        }
    }
}
