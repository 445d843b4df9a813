/*
 * Fetches secrets from the web API under the "secrets" path and asks for Protobuf-serialised
 * results wrapped in a result message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.App;

public class AppSecretQuery
{
    readonly YummyWebApiClient webapi;
    readonly string secretPath = "secrets";

    public AppSecretQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }
    public async Task<ResultMessage<Dictionary<string, string>>> RequestStandardSecretsAsync(ApplicationDomain application)
    {
        // The domain enum is sent as its integer value, so an ApplicationDomain with value 3
        // requests secrets/3.
        return await webapi.GetExpectResultMessageAsync<Dictionary<string, string>>($"{secretPath}/{(int)application}", SerializationMethod.Protobuf);
    }
    public async Task<ResultMessage<string>> RequestSecretAsync( string name)
    {
        // The name is appended straight onto the path, so the name "x" requests secrets/x.
        return await webapi.GetExpectResultMessageAsync<string>(secretPath + "/" + name, SerializationMethod.Protobuf);
    }
}
