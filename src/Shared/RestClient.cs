/*
 * Sends one HTTP request with HttpWebRequest and returns the response body as a string. The
 * constructors fix the endpoint, verb, JSON content type and optional body. MakeRequest then adds
 * a Basic Authorization header, writes the body for POST and reads the reply. Errors never escape:
 * a 401 becomes the string "Unauthorized" and every other failure becomes "Failed", so callers
 * must tell these markers apart from real response text.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using static ZenneTia.TordaBex.Optimize.Shared.OptimizeEnums;
using System.Net.Http;
using GalaSoft.MvvmLight.Command;
using System.Linq;
using ZenneTia.TordaBex.Optimize.Shared;
namespace ZenneTia.TordaBex.Optimize.Shared
{
    public class RestClient
    {
        public string EndPoint { get; set; }
        public HttpVerb Method { get; set; }
        public string ContentType { get; set; }
        public string PostData { get; set; }

        public RestClient()
        {
            // Without an endpoint argument, the client targets the base API URL with GET and no
            // body.
            EndPoint = Constants.Trirriga_API_URL;
            Method = HttpVerb.GET;
            ContentType = "application/json";
            PostData = "";
        }
        public RestClient(string endpoint)
        {
            EndPoint = endpoint;
            Method = HttpVerb.GET;
            ContentType = "application/json";
            PostData = "";
        }

        public RestClient(string endpoint, HttpVerb method)
        {
            EndPoint = endpoint;
            Method = method;
            ContentType = "application/json";
            PostData = "";
        }

        public RestClient(string endpoint, HttpVerb method, string postData)
        {
            EndPoint = endpoint;
            Method = method;
            ContentType = "application/json";
            PostData = postData;
        }

        /// <summary>
        /// username and password override the stored user's credentials only when non-empty; an
        /// empty argument falls back to App.UserDetails.User.
        /// </summary>
        public string MakeRequest(bool tokenRequired, string username = "", string password = "")
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(EndPoint);

                request.Method = Method.ToString();
                request.ContentLength = 0;
                request.ContentType = ContentType;
                // Timeout is in milliseconds, so a request waits up to 60 seconds.
                request.Timeout = 60000;

                    StringBuilder cred = new StringBuilder(3);
                    if (!string.IsNullOrEmpty(username))
                        cred.Append(username);
                    else
                        cred.Append(App.UserDetails.User.UserName);
                    cred.Append(":");
                    if (!string.IsNullOrEmpty(password))
                        cred.Append(password);
                    else
                        cred.Append(App.UserDetails.User.Password);
                    // For example, user "ann" with password "pw" forms "ann:pw", which is
                    // ASCII-encoded and then Base64-encoded to "YW5uOnB3" for the header.
                    var encoded = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(cred.ToString()));
                    request.Headers.Add("Authorization", "Basic " + encoded);
                // A body is written only for POST with non-empty PostData. ContentLength is set to
                // its UTF-8 byte count before the stream opens; otherwise it stays 0.
                if (!string.IsNullOrEmpty(PostData) && Method == HttpVerb.POST)
                {
                    var encoding = new UTF8Encoding();
                    var bytes = encoding.GetBytes(PostData);
                    request.ContentLength = bytes.Length;

                    using (var writeStream = request.GetRequestStream())
                    {
                        writeStream.Write(bytes, 0, bytes.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string responseValue = string.Empty;

                    // GetResponse itself throws WebException for error statuses; this check turns
                    // any remaining non-200 status into an exception, which the catch below
                    // reduces to "Failed".
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        string message = String.Format("Request failed. Received HTTP {0}", response.StatusCode);
                        throw new ApplicationException(message);
                    }

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (responseStream != null)
                            using (var reader = new StreamReader(responseStream))
                            {
                                responseValue = reader.ReadToEnd();
                            }
                    }

                    return responseValue;
                }
            }
            catch (Exception ex)
            {
                // Only this exact 401 message text maps to "Unauthorized"; any other message,
                // including other HTTP errors and timeouts, yields "Failed".
                if (ex.Message != null && ex.Message == "The remote server returned an error: (401) Unauthorized.")
                {
                    return "Unauthorized";
                }
                return "Failed";
            }
        }
    }
}
