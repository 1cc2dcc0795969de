/*
 * Wraps a Mixpanel client as a lazily created singleton for sending events and people properties,
 * and queries Mixpanel's engage endpoint to fetch stored person properties by email. Initialize
 * replaces the client with one that carries fixed super-properties, so it has to run before
 * tracking if those fields are wanted. A successful lookup leaves the first matching person's
 * properties in accountProperties, and a miss or an error sets it to null. Every public method
 * returns at once while disableAll is true. The classes at the end mirror the shape of the engage
 * response for Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Mixpanel;
using Newtonsoft.Json;
using OpenSesameApp.Utils;

namespace OpenSesameApp.Analytica
{
    public sealed class Analytics
    {  
        public static string MixpanelDebugToken = "<MIXPANEL_DEBUG_TOKEN>";
        public static string MixpanelProductionToken = "<MIXPANEL_PRODUCTION_TOKEN>";

        /// <summary>
        /// Chosen once, when the type is initialised. Changing it later only affects clients built
        /// after that, through Initialize.
        /// </summary>
        public static string MixpanelToken = MixpanelProductionToken;

        public MixpanelClient mc;

        public mixProperties accountProperties = null;

        private Analytics()
        {
            // Set before the first client is built, so requests made through ServicePointManager
            // negotiate TLS 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            mc = new MixpanelClient(MixpanelToken, null);
        }

        /// <summary>
        /// While this is true, Initialize, TrackAsync and PeopleSetAsync do nothing, and
        /// loadMixpanelPersonProperties returns false without touching accountProperties.
        /// </summary>
        private static readonly bool disableAll = true;

        /// <summary>
        /// Lazy defaults to thread-safe initialisation, so concurrent first reads of Instance share
        /// a single Analytics object.
        /// </summary>
        private static readonly Lazy<Analytics> lazy =
            new Lazy<Analytics>(() => new Analytics()); 

        public static Analytics Instance { get { return lazy.Value; } }

        /// <summary>
        /// The dictionary becomes the client's super-properties, so distinct id, email,
        /// installation id and window title go with later calls on the new client.
        /// </summary>
        public void Initialize(string distinctId, string accountEmail, string installationId) {
            if (disableAll) return;
            // update the underlying mixpanel instance
            this.mc = new MixpanelClient(MixpanelToken, null, new Dictionary<string, string> {
                { "distinct_id", distinctId },
                { "Email", accountEmail },
                { "Installation Id", installationId },
                { "Windows Flavor", FlavorManager.MainWindowTitle }
            });
        }

        public async void TrackAsync(string eventName, object properties = null)
        {
            if (disableAll) return;
            // call it with MixpanelClient's object
            await this.mc.TrackAsync(eventName, properties);
        }

        public async void PeopleSetAsync(object distinctId, object properties)
        {
            if (disableAll) return;
            // call it with MixpanelClient's object
            await this.mc.PeopleSetAsync(distinctId, properties);
        }

        public async Task<Boolean> loadMixpanelPersonProperties(string emailAddress)
        {
            if (disableAll) return false;
            try
            {
                string url = "https://mixpanel.com/api/2.0/engage/";
                WebClient wc = new WebClient();

                string credentials = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes("<MIXPANEL_API_SECRET>:"));
                wc.Headers[HttpRequestHeader.Authorization] = $"Basic {credentials}";

                wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; " +
                                             "Windows NT 5.2; .NET CLR 1.0.3705;)");

                // Backslashes are escaped first and quotes second, so that the quote escapes are
                // not doubled. A null email becomes an empty string, and the filter then looks for
                // an empty $email.
                string escapedEmail = (emailAddress ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                wc.QueryString.Add("where", "properties[\"$email\"] == \"" + escapedEmail + "\"");

                string result = await wc.DownloadStringTaskAsync(new Uri(url));

                var job = JsonConvert.DeserializeObject<MixpanelJSONResponse>(result);

                // Only the first result is kept when several people share the email.
                if (job.results.Count > 0)
                {
                    this.accountProperties = job.results[0].Properties;
                    return true;
                }

                this.accountProperties = null;
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show("An error occured communicating to server. Please check your internet connection and try again", "Attention");
                Console.WriteLine("Exception in querying mixpanel for person details:\n" + e.ToString());
                this.accountProperties = null;
                return false;
            }
        }
        
    }

    /// <summary>
    /// Properties of one person from the engage response. The $-prefixed keys are mapped
    /// explicitly, and the block fields bind by their own names.
    /// </summary>
    [JsonObject(Title = "Properties")]
    public class mixProperties
    {
        [JsonProperty(PropertyName = "$created")]
        public DateTime Created { get; set; }

        [JsonProperty(PropertyName = "$email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "$name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName="$last_seen")]
        public DateTime LastSeen { get; set; }


        public Boolean AccountBlocked { get; set; }
        
        public string BlockReason { get; set; }

        public string BlockedVersions { get; set; }
    }

    public class Result
    {
        [JsonProperty(PropertyName = "$distinct_id")]
        public string DistinctId { get; set; }
        
        [JsonProperty(PropertyName = "$properties")]
        public mixProperties Properties { get; set; }
    }

    /// <summary>
    /// Property names match the response's JSON keys, so Json.NET binds them without attributes.
    /// </summary>
    public class MixpanelJSONResponse
    {
        public int page { get; set; }
        public int page_size { get; set; }
        public System.Collections.Generic.List<Result> results { get; set; }
        public string session_id { get; set; }
        public string status { get; set; }
        public int total { get; set; }
    }
}
