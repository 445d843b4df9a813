using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Sales;
using Yummy.Types;
using ZensaRix.Setup;

namespace ZensaRix.Sales
{
    /// <summary>Setup page listing the customers sales are made to.</summary>
    public class CustomersViewModel : SetupListPage<Customer>
    {
        private readonly ICustomerQuery customerQuery;

        public CustomersViewModel(IMessageStream messageStream, ICustomerQuery customerQuery, ISaleQuery saleQuery) : base("Customers")
            => this.customerQuery = customerQuery;

        protected override Task<IEnumerable<Customer>> QueryAsync() => customerQuery.GetAllAsync();
    }
}
