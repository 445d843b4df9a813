/*
 * Lists all customers as CustomerEditVM rows and answers each row's save and delete requests by
 * sending commands through the message stream. Every row, whether loaded or newly added, passes
 * through Watch so that its requests are routed back here. A new customer is inserted at the top,
 * selected and put into edit mode. Once it is saved, the whole list is queried again.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.List.Messages;
using Yummy.Sales;
using Yummy.Types;
using ZensaRix.Setup;

namespace ZensaRix.Sales
{
    /// <summary>
    /// Setup page for the customers sales are made to: each customer is an editable row, a saved row
    /// is sent as an add-or-update command and a deleted one as a delete command. A customer that
    /// has sales is not deleted.
    /// </summary>
    public class CustomersViewModel : SetupListPage<CustomerEditVM>
    {
        private readonly ICustomerQuery customerQuery;
        private readonly ISaleQuery saleQuery;
        private readonly IMessageStream mediator;

        public CustomersViewModel(IMessageStream messageStream, ICustomerQuery customerQuery, ISaleQuery saleQuery) : base("Customers")
        {
            this.customerQuery = customerQuery;
            this.saleQuery = saleQuery;
            mediator = messageStream;
            StartAddingCommand = new DelegateCommand(() =>
            {
                // The "Fill me" name blocks saving until it is changed (see
                // CustomerEditVM.CanSaveChanges). The record starts active, with a null id and
                // every other value null.
                var row = Watch(new CustomerEditVM(new Customer(null, "Fill me", null, true, null, null, null, null, null, null, null,
                    null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null), true));
                Items.Insert(0, row);
                SelectedItem = row;
                row.EditCommand.Execute();
            });
        }

        public DelegateCommand StartAddingCommand { get; }

        protected override async Task<IEnumerable<CustomerEditVM>> QueryAsync()
        {
            return (await customerQuery.GetAllAsync()).Select(c => Watch(new CustomerEditVM(c, false))).ToList();
        }

        private CustomerEditVM Watch(CustomerEditVM row)
        {
            subscriptions.Add(row.SaveChangesRequested.Subscribe(SaveChanges));
            subscriptions.Add(row.DeleteRequested.Subscribe(Delete));
            return row;
        }

        private async void SaveChanges(SetupEditVMBase<Customer> row)
        {
            IsLoading = true;
            // One command covers both new and existing customers, and each send gets a new Guid.
            var result = await mediator.SendAsync(new AddOrUpdateCustomerCommand(Guid.NewGuid(), row.ToInstance()));
            IsLoading = false;
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            // A new row is replaced by a full reload because its local copy still holds a null id.
            // An existing row only leaves edit mode.
            if (row.IsBlank) await LoadAsync();
            else { row.IsBeingEdited = false; Message = "Changes saved successfully"; }
        }

        private async void Delete(SetupEditVMBase<Customer> row)
        {
            var customer = (CustomerEditVM)row;
            IsLoading = true;
            // Precondition: the row must be a saved customer with an id, because .Value is read
            // here without a check.
            var sales = await saleQuery.GetCustomerSaleCountAsync(customer.CustomerId!.Value);
            // Any sales at all block deletion. IsLoading is cleared here as well because this path
            // returns early. For example, 3 sales gives "… has 3 sales and cannot be deleted;
            // untick Active instead".
            if (sales > 0)
            {
                IsLoading = false;
                Message = $"{customer.Name} has {sales} sales and cannot be deleted; untick Active instead";
                return;
            }
            var result = await mediator.SendAsync(new DeleteCustomerCommand(Guid.NewGuid(), customer.CustomerId.Value));
            IsLoading = false;
            if (!result.Success) { Message = "Deleting failed: " + result.Message; return; }
            // The row is removed locally; the list is not reloaded.
            Items.Remove(customer);
            Message = "Customer deleted";
        }
    }
}
