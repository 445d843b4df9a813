/*
 * Reads fruit grades from the web API's "fruitgrade" path, either as a plain list for
 * IFruitGradeQuery or as a ResultMessage for syncing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class FruitGradeWebQuery : IFruitGradeQuery, IBasicSyncQuery<FruitGrade>
    {
        private const string path = "fruitgrade";
        private readonly YummyWebApiClient webapi;

        public FruitGradeWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }

        public async Task<IEnumerable<FruitGrade>> GetAllAsync()
        {
            // The plain list request uses the path with a trailing slash and the client's default
            // serialisation, whereas PullAllAsync names Linq_Expression explicitly.
            return await webapi.GetAsync<IEnumerable<FruitGrade>>($"{path}/");
        }

        public async Task<ResultMessage<IEnumerable<FruitGrade>>> PullAllAsync()
        {
            return await webapi.GetResultMessageAsync<IEnumerable<FruitGrade>>(path,SerializationMethod.Linq_Expression);
        }
    }
}
