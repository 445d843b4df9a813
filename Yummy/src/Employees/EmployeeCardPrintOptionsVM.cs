/*
 * Holds the three on/off switches for what an employee ID card shows: the farm, the employer
 * (contractor) and the recruiter. It loads and saves them through IAppConfig under fixed keys and
 * turns raw contractor, recruiter and farm names into the text to print. The instance GetOptions
 * and the static overload both pass into one private method that applies the rules. GetOptions
 * reflects stored choices only after LoadConfig has run; until then it uses the constructor
 * values.
 */
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Types;

namespace Yummy.Employees
{
    public class EmployeeCardPrintOptionsVM : BindableBase, ISettingsVM
    {
        /// <summary>
        /// Config keys for the three switches, shared by LoadConfig, SaveConfig and the static
        /// GetCardPrintOptions; renaming one stops previously saved values from being read.
        /// </summary>
        public const string EmployeeIDCardOptions_DisplayFarmName = "EmployeeIDCardOptions_DisplayFarmName";
        public const string EmployeeIDCardOptions_DisplayEmployerName = "EmployeeIDCardOptions_DisplayEmployerName";
        public const string EmployeeIDCardOptions_DisplayRecruiterName = "EmployeeIDCardOptions_DisplayRecruiterName";

        private bool _displayFarmName;
        private bool _displayEmployerName;
        private bool _displayRecruiterName;

        /// <summary>
        /// These values are what LoadConfig keeps for any key the config has no value for.
        /// </summary>
        public EmployeeCardPrintOptionsVM(bool displayFarmName, bool displayEmployerName, bool displayRecruiterName)
        {
            this._displayFarmName = displayFarmName;
            this._displayEmployerName = displayEmployerName;
            this._displayRecruiterName = displayRecruiterName;
        }

        public bool DisplayFarmName
        {
            get => _displayFarmName;
            // The setter has no equality check and calls OnPropertyChanged on every assignment,
            // including those made by LoadConfig.
            set
            {
                _displayFarmName = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayEmployerName
        {
            get => _displayEmployerName;
            set
            {
                _displayEmployerName = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayRecruiterName
        {
            get => _displayRecruiterName;
            set
            {
                _displayRecruiterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing key (GetBoolean returning null) keeps the current value instead of resetting
        /// it; the work is synchronous, so an already completed task is returned.
        /// </summary>
        public Task LoadConfig(IAppConfig config)
        {
            DisplayFarmName = config.GetBoolean(EmployeeIDCardOptions_DisplayFarmName) ?? _displayFarmName;
            DisplayEmployerName = config.GetBoolean(EmployeeIDCardOptions_DisplayEmployerName) ?? _displayEmployerName;
            DisplayRecruiterName = config.GetBoolean(EmployeeIDCardOptions_DisplayRecruiterName) ?? _displayRecruiterName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// All three values are written before Save, whose task is returned so callers can await
        /// persistence.
        /// </summary>
        public Task SaveConfig(IAppConfig config)
        {
            config.Set(EmployeeIDCardOptions_DisplayFarmName, DisplayFarmName);
            config.Set(EmployeeIDCardOptions_DisplayEmployerName, DisplayEmployerName);
            config.Set(EmployeeIDCardOptions_DisplayRecruiterName, DisplayRecruiterName);
            return config.Save();
        }

        /// <summary>
        /// Uses the in-memory switches, not the config, so unsaved edits take effect.
        /// </summary>
        public (string contractorName, string recruiterName, string employerName, string farmName) GetOptions(string contractorName, string recruiterName, string farmName)
        {
            return GetCardPrintOptions(this.DisplayFarmName, this.DisplayEmployerName, this.DisplayRecruiterName,
                contractorName, recruiterName, farmName);
        }

        public static (string contractorName, string recruiterName, string employerName, string farmName) GetCardPrintOptions(IAppConfig config, string contractorName, string recruiterName, string farmName)
        {
            // Unlike LoadConfig, a missing key here defaults to showing the item.
            var displayFarmName = config.GetBoolean(EmployeeIDCardOptions_DisplayFarmName) ?? true;
            // The employer switch decides whether the contractor name is shown.
            var displayContractorName = config.GetBoolean(EmployeeIDCardOptions_DisplayEmployerName) ?? true;
            var displayRecruiterName = config.GetBoolean(EmployeeIDCardOptions_DisplayRecruiterName) ?? true;

            return GetCardPrintOptions(displayFarmName, displayContractorName, displayRecruiterName, contractorName, recruiterName, farmName);
        }

        /// <summary>
        /// Employer text: with both switches on it comes from EmployeeSummary.GetEmployerName; with
        /// one on it is that name with null turned into ""; with neither it is "".
        /// </summary>
        private static (string contractorName, string recruiterName, string employerName, string farmName) GetCardPrintOptions(bool displayFarmName, bool displayContractorName, bool displayRecruiterName, string contractorName, string recruiterName, string farmName)
        {
            string employerName;
            if (displayContractorName && displayRecruiterName)
            {
                employerName = EmployeeSummary.GetEmployerName(contractorName, recruiterName);
            }
            else if (displayContractorName)
            {
                employerName = contractorName ?? "";
            }
            else if (displayRecruiterName)
            {
                employerName = recruiterName ?? "";
            }
            else
            {
                employerName = "";
            }

            string farmDisplayName;
            // The farm switch matters only when both the employer text and the farm name are
            // non-blank; otherwise the farm name passes through unchanged, null included. Example:
            // employer "North Crew" and farm "Hill" give "for Hill" when shown and "" when hidden,
            // while employer "" gives "Hill" either way.
            if (string.IsNullOrWhiteSpace(employerName) || string.IsNullOrWhiteSpace(farmName))
            {
                farmDisplayName = farmName;
            }
            else
            {
                farmDisplayName = !displayFarmName ? "" : $"for {farmName}";
            }

            // Hidden names become ""; shown names are returned as given and may still be null.
            return (
                displayContractorName ? contractorName : "",
                displayRecruiterName ? recruiterName : "",
                employerName,
                farmDisplayName
            );
        }
    }
}
