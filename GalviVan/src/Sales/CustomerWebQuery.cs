/*
 * Fetches every customer from the customer endpoint and returns an empty list, not an error, when
 * the response is unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Types;

namespace GalviVan.Sales
{
	public class CustomerWebQuery : ICustomerQuery
	{
		private readonly YummyWebApiClient webapi;

		private const string customerPath = "customer/";

		public CustomerWebQuery(YummyWebApiClient api)
		{
			webapi = api;
		}

		public async Task<IEnumerable<Customer>> GetAllAsync()
		{
			var url = $"{customerPath}";

			var resp = await webapi.GetResultMessageAsync<IEnumerable<Customer>>(url, 30);
			// On failure, callers get an empty list and cannot tell it apart from having no
			// customers.
			if (resp.Success)
			{
				return resp.Result;
			}

			return new List<Customer>();
		}
	}
}
