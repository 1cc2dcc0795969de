// Stand-in for the Mixpanel analytics client (Mixpanel.MixpanelClient): sends nothing.
using System.Threading.Tasks;

namespace Mixpanel
{
    public class MixpanelClient
    {
        public MixpanelClient(string token, object config, object superProperties = null)
        {
        }

        /// <summary>
        /// Nothing is sent; the result is false (not tracked).
        /// </summary>
        public Task<bool> TrackAsync(string @event, object properties)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Nothing is sent; the result is false (not stored).
        /// </summary>
        public Task<bool> PeopleSetAsync(object distinctId, object properties)
        {
            return Task.FromResult(false);
        }
    }
}
