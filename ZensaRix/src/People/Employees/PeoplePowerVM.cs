/*
 * Exports employee reports for the current employee list and opens each generated file with the
 * shell. LoadEmployees replaces the list. The employee export fetches full records for every
 * listed id and writes one of two layouts chosen by the command argument. The hours export fetches
 * accumulated hours as of AccumulatedAsOfDate and writes that report. Both build the reporter from
 * the app settings' output folder and logger.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Yummy.App;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Reporter.Employees;
using Yummy.Types;
namespace ZensaRix.People.Employees
{
    public class PeoplePowerVM : BindableBase
    {
        readonly IMessageStream mediator;
        readonly IEmployeeQuery employeeQuery;
        readonly IEmployeeReportQuery reportQuery;
        readonly ILoggerFacade logger;
        readonly FarmAppSettings farmApp;
        /// <summary>
        /// Filled only by LoadEmployees; the employee export covers exactly these ids.
        /// </summary>
        readonly ObservableCollection<EmployeeSummary> employeeList;

        private string message;

        public PeoplePowerVM(IMessageStream mediator, IEmployeeClient employeeQuery, IEmployeeReportQuery reportQuery, FarmAppSettings farmApp, ILoggerFacade logger)
        {
            this.mediator = mediator;
            this.employeeQuery = employeeQuery;
            this.reportQuery = reportQuery;
            this.farmApp = farmApp;
            this.logger = logger;
            employeeList = new ObservableCollection<EmployeeSummary>();
            ExportEmployeesCommand = new DelegateCommand<string>(ExecuteExportEmployees);
            ExportAccumulatedHoursCommand = new DelegateCommand(ExecuteExportAccumulatedHours);

            AccumulatedAsOfDate = DateTime.Today;
            
        }

        public string Message
        { 
            get => message;
            set
            {
                message = value;
                RaisePropertyChanged();
            }
        }

        public DateTime AccumulatedAsOfDate { get; set; }

        public DelegateCommand<string> ExportEmployeesCommand { get; private set; }

        public DelegateCommand ExportAccumulatedHoursCommand { get; private set; }

        /// <summary>
        /// Any argument other than "important", including null, selects the contact report. A
        /// failed fetch ends the command without setting Message.
        /// </summary>
        private async void ExecuteExportEmployees(string arg)
        {
            var employees = await employeeQuery.GetEmployeeDtos(employeeList.Select(a => a.EmployeeId).ToArray());
            if (!employees.SuccessWithValue)
                return;

            var report = await EmployeesReporter.Create(farmApp.OutputFolder, farmApp.Logger);

            string output;
            if (arg == "important")
                output = await report.EmployeesWithImportantNumbers(employees.Result);
            else
                output = await report.EmployeesWithContact(employees.Result);

            // UseShellExecute opens the report with its associated program; any failure to start
            // it is ignored.
            try
            {
                var pi = new ProcessStartInfo(output) { UseShellExecute = true };
                Process.Start(pi);
            }
            catch (Exception)
            {
            }
        }

        private async void ExecuteExportAccumulatedHours()
        {
            // Only the date part is sent, so a time component on AccumulatedAsOfDate does not
            // shift the cut-off.
            var result = await reportQuery.GetAccumulatedHoursAsync(AccumulatedAsOfDate.Date, 304, 365);
            if(!result.SuccessWithValue)
            {
                Message = result.Message;
                return;
            }

            var report = await EmployeesReporter.Create(farmApp.OutputFolder, farmApp.Logger);

            string output = await report.AccumulatedHours(result.Result);

            try
            {
                var pi = new ProcessStartInfo(output) { UseShellExecute = true };
                Process.Start(pi);
                // Set only after the shell start succeeds, since a throw from Process.Start skips
                // this line.
                Message = "Accumulated hours give you the number of HOURLY work hours worked in an 8 week period.\r\n                    Each person has their own independent 8 week period that begins from the first day of their first pay period.";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears before adding, so the list holds only the latest summaries; duplicates in the
        /// input are kept.
        /// </summary>
        public void LoadEmployees(IEnumerable<EmployeeSummary> summaries)
        {
            employeeList.Clear();
            foreach (var a in summaries)
                employeeList.Add(a);
        }
    }
}
