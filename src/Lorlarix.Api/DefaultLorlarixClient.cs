/*
 * Sends a signed form POST to a Lorlarix server and returns the reply only if the reply's own
 * signature checks out. Execute takes the request's reflected fields, adds credentials, a Unix
 * timestamp in seconds, charset and version, and signs the whole set with SecurityUtils. The JSON
 * reply is parsed into the response's Parameters, whose sign is then checked either against the
 * app secret or against the public key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Lorlarix.Api {
    public class DefaultLorlarixClient {
        /// <summary>
        /// One HttpClient is shared by every client instance, and Execute blocks on it
        /// synchronously.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// privateKey and publicKey are paths to PEM files, not key text, and are read again on
        /// every RSA sign or verify.
        /// </summary>
        private readonly string serverUrl, appKey, appSecret, sellerId, privateKey, publicKey;

        public DefaultLorlarixClient(string serverUrl, string appKey, string appSecret, string sellerId, string privateKey, string publicKey) {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;
            this.sellerId = sellerId;
            this.privateKey = privateKey;
            this.publicKey = publicKey;
        }

        public T Execute<T>(LorlarixRequest<T> request) where T : LorlarixResponse, new() {
            IDictionary<string, string> parameters = request.GetParameters();
            parameters["appKey"] = appKey;
            parameters["sellerId"] = sellerId;
            parameters["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            parameters["charset"] = "UTF-8";
            parameters["apiVersion"] = "1.0";
            // The sign is added last because Content reads every other entry. signType was already
            // set by GetParameters and picks MD5 or RSA.
            parameters["sign"] = SecurityUtils.Sign(parameters, appSecret, privateKey);

            T response = new T();
            try {
                // A connection failure arrives wrapped in an AggregateException because of
                // .Result. A non-success status does not throw, so its body is still parsed.
                response.Body = http.PostAsync(serverUrl, new FormUrlEncodedContent(parameters)).Result.Content.ReadAsStringAsync().Result;
            } catch (AggregateException) {
                return null;
            }
            response.ParseFrom();
            // The reply's own signType chooses the check. A null result can mean either a
            // transport failure or a bad signature.
            return SecurityUtils.VerifySign(response.Parameters, appSecret, publicKey) ? response : null;
        }
    }

    public static class SecurityUtils {
        public static string Sign(IDictionary<string, string> parameters, string appSecret, string privateKeyPath) {
            if (!IsRsa(parameters)) {
                // This gives lowercase hex of MD5(content + secret). For example, {b="2", a="1",
                // c="", sign="x"} hashes "a=1&b=2" followed by the secret.
                return Convert.ToHexStringLower(MD5.HashData(Content(parameters, appSecret)));
            }
            // RSA signing ignores appSecret and signs the bare content with SHA-256 and PKCS#1
            // v1.5.
            return Convert.ToBase64String(ReadKey(privateKeyPath).SignData(Content(parameters, ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public static bool VerifySign(IDictionary<string, string> parameters, string appSecret, string publicKeyPath) {
            string sign;
            // A missing or empty sign fails before any hashing.
            if (!parameters.TryGetValue("sign", out sign) || sign == "") {
                return false;
            }
            if (!IsRsa(parameters)) {
                // MD5 never reads a key file, so null is passed. The comparison is exact, so
                // uppercase hex would fail.
                return sign == Sign(parameters, appSecret, null);
            }
            return ReadKey(publicKeyPath).VerifyData(Content(parameters, ""), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private static byte[] Content(IDictionary<string, string> parameters, string appSecret) {
            // Null and empty values are dropped, so an absent field and an empty one sign alike.
            // The ordinal sort puts "Z" before "a".
            string content = string.Join("&", parameters.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return Encoding.UTF8.GetBytes(content + appSecret);
        }

        private static bool IsRsa(IDictionary<string, string> parameters) {
            // Both key and value must match, so "rsa" or a missing signType falls back to MD5.
            return parameters.Contains(new KeyValuePair<string, string>("signType", "RSA"));
        }

        private static RSA ReadKey(string path) {
            RSA rsa = RSA.Create();
            rsa.ImportFromPem(File.ReadAllText(path));
            return rsa;
        }
    }
}
