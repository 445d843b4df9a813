/*
 * Editor that gives a typed tag number to a typed employee id in the region currently chosen on
 * the owning TagNumberSetupVM. ExecuteAdd checks the region and both inputs, and confirms the
 * employee exists. It then sends an AssignTagCommand naming the tag's current holder, reloads the
 * owning page, and clears the inputs only on success.
 */
using System;
using Prism.Commands;
using Yummy.Employees;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.People.TagNumbers
{
    /// <summary>
    /// Gives a tag number of the current region to an employee (taking it from whoever held it).
    /// </summary>
    public class TagNumberEditVM : BindableBase
    {
        private readonly TagNumberSetupVM page;
        private readonly IMessageStream messageStream;
        private readonly IEmployeeClient employeeQuery;

        public TagNumberEditVM(TagNumberSetupVM page, IMessageStream messageStream, IEmployeeClient employeeQuery)
        {
            this.page = page;
            this.messageStream = messageStream;
            this.employeeQuery = employeeQuery;
            AddCommand = new DelegateCommand(ExecuteAdd);
        }

        public DelegateCommand AddCommand { get; }

        private string number;
        public string Number { get => number; set { number = value; RaisePropertyChanged(); } }

        private string employeeId;
        public string EmployeeId { get => employeeId; set { employeeId = value; RaisePropertyChanged(); } }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        private async void ExecuteAdd()
        {
            // The region is read once, so a region change during the awaits below does not alter
            // which region the tag goes to.
            var region = page.CurrentRegion;
            if (region == null) { Message = "Choose a region"; return; }
            // Only positive whole numbers pass: "0", "-3" and "12a" are all refused.
            if (!int.TryParse(Number, out var tag) || tag <= 0) { Message = "Enter a tag number"; return; }
            if (!int.TryParse(EmployeeId, out var empId)) { Message = "Enter an employee id"; return; }
            var employee = await employeeQuery.GetAsync(empId);
            if (employee == null) { Message = $"No employee {empId}"; return; }

            // The current holder comes from the page's loaded data, which may be older than the
            // server's if the page has not been reloaded.
            var previous = region.GetEmployeeId(tag);
            var cmd = new AssignTagCommand(Guid.NewGuid(), tag, empId, region.Region, previous);
            var result = await messageStream.SendAsync(cmd);
            if (!result.Success) { Message = result.Message; return; }
            // The page reload shows the new holder. If that reload fails, its error appears in the
            // page's own Message, not in this one.
            await page.LoadAsync();
            Message = $"Tag {tag} ({region.RegionDisplayName}) given to {employee.DisplayName}";
            Number = null;
            EmployeeId = null;
        }
    }
}
