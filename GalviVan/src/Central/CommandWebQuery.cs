/*
 * Reads command state back from the web API under the app path. It can fetch the status of one
 * command by its GUID, and the records still being processed for a command type. Failed requests
 * become empty answers rather than errors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Central;

namespace GalviVan.Central {
    public class CommandWebQuery {
        const string path = "app";
        readonly YummyWebApiClient webapi;

        public CommandWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        /// <summary>
        /// Returns null when the request fails, so null means the status is unknown, not that the
        /// command was unsuccessful.
        /// </summary>
        public async Task<(bool Success, bool Processed, string Message)?> GetCommandStatusAsync(Guid commandGuid)
        {
            var res = await webapi.GetResultMessageAsync<(bool Success, bool Processed, string Message)>($"{path}/commandstatus/{commandGuid}");
            if (res.Success) {
                return res.Result;
            }
            return null;
        }

        public async Task<IEnumerable<CommandRecord>> PeekProcessingAsync(Type commandType)
        {
            // Only the type's short name is sent, so a type named SaveWorker queries
            // app/commandprocessing/SaveWorker.
            var qName = commandType.Name;
            var res = await webapi.GetResultMessageAsync<IEnumerable<CommandRecord>>($"{path}/commandprocessing/{qName}");
            if (res.Success) {
                return res.Result;
            } else {
                return new List<CommandRecord>();
            }
        }
    }
}
