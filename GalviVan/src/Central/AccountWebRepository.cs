/*
 * Implements the account repository over the web API. The current user is fetched from
 * user/current and the API's result message is returned as it comes.
 */
using System;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Central;

public class AccountWebRepository : IAccountRepository
{
    private readonly YummyWebApiClient apiClient;
    private readonly ILoggerFacade logger;

    public AccountWebRepository(YummyWebApiClient apiClient, ILoggerFacade logger)
    {
        this.apiClient = apiClient;
        this.logger = logger;
    }

    public async Task<ResultMessage<YummyUser>> GetCurrentUserAsync()
    {
        return await apiClient.GetResultMessageAsync<YummyUser>($"user/current");
    }
}
