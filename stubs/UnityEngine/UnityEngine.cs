/*
 * Plain stand-in for the Unity engine, holding only what the SDK calls. A coroutine runs to its end at
 * once, nested ones too; WWW does its HTTP request when it is made. The setting (environment variable)
 * WWW_SERVER, such as http://127.0.0.1:5080, sends every request to that server instead of the URL's
 * scheme, host and port, keeping path and query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
    public class MonoBehaviour {
        public void StartCoroutine(IEnumerator routine) {
            // Unity resumes a coroutine once per frame and honours yielded values such as
            // WaitForSeconds; this stub ignores any yielded value that is not an IEnumerator and
            // returns void, not a Coroutine.
            while (routine.MoveNext())
                if (routine.Current is IEnumerator nested) StartCoroutine(nested);
        }

        /// <summary>
        /// Does nothing here, while Unity stops the coroutines started under that method name.
        /// </summary>
        public void StopCoroutine(string methodName) { }
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));
        public static string deviceModel => RuntimeInformation.OSDescription;
    }

    public class WWWForm {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class WWW {
        static readonly HttpClient client = new HttpClient();
        public string text = "";
        public string error;

        public WWW(string url) => Send(new HttpRequestMessage(HttpMethod.Get, Target(url)));

        public WWW(string url, WWWForm form) => Send(new HttpRequestMessage(HttpMethod.Post, Target(url)) {
            Content = new FormUrlEncodedContent(form.fields)
        });

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            var request = new HttpRequestMessage(HttpMethod.Post, Target(url)) { Content = new ByteArrayContent(postData) };
            foreach (var header in headers)
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            Send(request);
        }

        static string Target(string url) {
            string server = Environment.GetEnvironmentVariable("WWW_SERVER");
            return string.IsNullOrEmpty(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        void Send(HttpRequestMessage request) {
            try {
                using HttpResponseMessage response = client.Send(request);
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) {
                error = e.Message;
            }
        }
    }
}
