/*
 * Wraps two tag number GET calls on the web API under the tagnumber route, returning ResultMessage
 * wrappers rather than raw values.
 */
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public class TagNumberWebQuery : IBasicSyncQuery<TagNumber>
    {
        private const string path = "tagnumber";
        private readonly YummyWebApiClient webapi;

        public TagNumberWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<ResultMessage<IEnumerable<TagNumber>>> PullAllAsync()
        {
            return await webapi.GetResultMessageAsync<IEnumerable<TagNumber>>(path, SerializationMethod.NewtonsoftJson);
        }

        public async Task<ResultMessage<int>> GetAutoIdAsync(int tagNumber, string region)
        {
            // Builds tagnumber/autoid/{tagNumber}/{region}; unlike PullAllAsync, it passes no
            // serialization method.
            return await webapi.GetExpectResultMessageAsync<int>($"{path}/autoid/{tagNumber}/{region}");
        }
    }
}
