/*
 * Downloads a JSON document over HTTPS from a fixed address and returns the value stored under the
 * requested key as a string. On any failure it retries once, and it returns an empty string if
 * both attempts fail.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WelnoDor
{
    public class ActualVersionCheck
    {
        /// <summary>
        /// A single static client is shared by every call rather than created per request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        private const string serverName = "updates.example/app-versions.html";

        public static async Task<string> Get(string app)
        {
            try
            {
                // This is a process-wide setting, so it also affects other connections made
                // through ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                dynamic response = JsonConvert.DeserializeObject(
                    await client.GetStringAsync(@"https://" + serverName));
                // If the key is missing, the indexer yields null and ToString throws, which sends
                // control to the retry.
                return response[app].ToString();
            }
            catch (Exception)
            {
                try
                {
                    dynamic response = JsonConvert.DeserializeObject(
                        await client.GetStringAsync(@"https://" + serverName));
                    return response[app].ToString();
                }
                catch (Exception)
                {
                    // Callers see an empty string for every failure, including a missing key, so
                    // they must check for it.
                    return "";
                }
            }
        }
    }
}
