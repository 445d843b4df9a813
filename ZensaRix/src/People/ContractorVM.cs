/*
 * Keeps ordinary contractors and recruiters in two filtered lists, each with its own edit model,
 * so selecting a row loads that record into the matching editor. LoadAsync clears both lists,
 * fetches every contractor, sorts the results into the lists by IsRecruiter in Id order, reads the
 * FMS settings and clears both editors. The edit models publish add, update, STP and option-change
 * messages. The handlers forward commands to the mediator, reload on success and show a timed
 * Message. Selecting in one list drops the other list's current item, so at most one editor is
 * current at a time.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Types;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Yummy.Contractors;
using GalviVan.UI;
using GalviVan.Employees;
using Yummy.App;

namespace ZensaRix.People
{
    public class ContractorVM : NavigationViewModelBase, IPeoplePage, INavigationAware
    {
        #region fields
        /// <summary>
        /// Sends the add, update and STP commands and returns a result whose Success and Message
        /// drive the status text.
        /// </summary>
        readonly IMessageStream mediator;
        readonly IContractorQuery contractorQuery;
        readonly BSBValidationQuery bsbQuery;
        readonly FarmAppSettings farmApp;
        /// <summary>
        /// Stays null until LoadAsync finishes. setEmployer reads it for every non-recruiter, and
        /// the workcover and payroll-tax handlers write into it.
        /// </summary>
        FMSAppSettings settings;

        /// <summary>
        /// Backs the Contractors view and holds only entries whose IsRecruiter is false.
        /// current_Added also checks duplicate names against it.
        /// </summary>
        private ObservableCollection<Contractor> contractorList;
        private IDisposable updateSubscription;
        private IDisposable addSubscription;
        private IDisposable enableStpSubscription;
        private IDisposable wcSubscription;
        private IDisposable ptSubscription;
        string searchSeed;
        string message;

        /// <summary>
        /// Backs the Recruiters view and holds only entries whose IsRecruiter is true.
        /// </summary>
        private ObservableCollection<Contractor> recruiterList;
        #endregion

        #region ctors       
        /// <summary>
        /// Parameterless constructor. The view wraps an empty contractorList, and no query,
        /// mediator or settings are set, so LoadAsync and saving cannot run
        /// from this instance.
        /// </summary>
        public ContractorVM() 
        {
            this.Message = "Loading...";
            this.Title = "Contractor";
            contractorVM = new ContractorEditVM();
            this.CurrentContractor = contractorVM;
            this.contractorList = new ObservableCollection<Contractor>();
            this.Contractors = new ListCollectionView(this.contractorList);
            
        }
        /// <summary>
        /// Both editors share bsbQuery, and both views use FindMatches, so one SearchSeed filters
        /// both lists.
        /// </summary>
        public ContractorVM(IMessageStream mediator, IContractorQuery contractorQuery, BSBValidationQuery bsbQuery, FarmAppSettings farmApp)
        {
            this.mediator = mediator;
            this.contractorQuery = contractorQuery;
            this.bsbQuery = bsbQuery;
            this.farmApp = farmApp;
            this.contractorVM = new ContractorEditVM(bsbQuery);
            this.recruiterVM = new RecruiterEditVM(bsbQuery);
            this.Title = "Contractor";
            this.contractorList = new ObservableCollection<Contractor>();
            this.recruiterList = new ObservableCollection<Contractor>();
            this.Contractors = new ListCollectionView(contractorList);
            this.Recruiters = new ListCollectionView(recruiterList);
            this.NewCommand = new Prism.Commands.DelegateCommand(this.ExecuteNew);
            this.NewRecruiterCommand = new Prism.Commands.DelegateCommand(this.ExecuteNewRecruiter);

            // These handlers keep the selection exclusive: picking a row in one view moves the
            // other view's current item to null.
            this.Contractors.CurrentChanged += Contractors_CurrentChanged;
            this.Recruiters.CurrentChanged += Recruiters_CurrentChanged;
            this.Contractors.Filter = FindMatches;
            this.Recruiters.Filter = FindMatches;

            // The Updated and Added streams of both editors feed the same handlers, so those
            // handlers serve contractors and recruiters alike.
            this.updateSubscription = this.contractorVM.Updated.Subscribe(current_Updated);
            this.updateSubscription = this.recruiterVM.Updated.Subscribe(current_Updated);
            this.addSubscription = this.contractorVM.Added.Subscribe(current_Added);
            this.addSubscription = this.recruiterVM.Added.Subscribe(current_Added);
            // STP, workcover and payroll-tax messages come only from the contractor editor, never
            // from the recruiter editor.
            this.enableStpSubscription = this.contractorVM.StpWasEnabled.Subscribe(current_StpEnabled);
            this.wcSubscription = this.contractorVM.WorkcoverCalculationChanged.Subscribe(current_WorkcoverCalculationChanged);
            this.ptSubscription = this.contractorVM.PayrollTaxCalculationChanged.Subscribe(current_PayrollTaxCalculationChanged);
        }
        #endregion

        #region properties
        public ListCollectionView Contractors { get; private set; }
        public ListCollectionView Recruiters { get; private set; }
        /// <summary>
        /// Each assignment refreshes both views, which runs FindMatches again on every item.
        /// </summary>
        public string SearchSeed
        {
            get { return this.searchSeed; }
            set
            {
                this.searchSeed = value;
                this.OnPropertyChanged("SearchSeed");
                this.Contractors.Refresh();
                this.Recruiters.Refresh();
            }
        }
        /// <summary>
        /// GotMessage is derived from message, so the setter raises its change notice as well.
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                this.OnPropertyChanged("Message");
                this.OnPropertyChanged("GotMessage");
            }
        }
        public bool GotMessage { get { return this.message != null; } }
        public ContractorEditVM contractorVM;
        public RecruiterEditVM recruiterVM;
        public ContractorEditVM CurrentContractor { get; private set; }
        public RecruiterEditVM CurrentRecruiter { get; private set; }
        public bool GotContractor { get { return this.CurrentContractor != null; } }
        public bool GotRecruiter { get { return this.CurrentRecruiter != null; } }
        #endregion

        #region commands
        public Prism.Commands.DelegateCommand NewCommand { get; private set; }
        public Prism.Commands.DelegateCommand NewRecruiterCommand { get; private set; }
        #endregion

        #region methods

        /// <summary>
        /// Setting both current items to null before clearing the lists raises CurrentChanged with
        /// no item, which empties the editors before their records are removed.
        /// </summary>
        public async Task LoadAsync()
        {
            this.Contractors.MoveCurrentTo(null);
            this.Recruiters.MoveCurrentTo(null);
            this.contractorList.Clear();
            this.recruiterList.Clear();
            // The full result is materialised once and then sorted ascending by Id, so ids 7, 3
            // and 5 appear as 3, 5, 7.
            List<Contractor> contractors = (await contractorQuery.GetAllAsync()).ToList();
            foreach (var contractor in contractors.OrderBy(a => a.Id))
            {
                if (contractor.IsRecruiter)
                {
                    this.recruiterList.Add(contractor);
                }
                else
                {
                    this.contractorList.Add(contractor);
                }
            }
            // Settings load after the lists, and clearEmployer then leaves nothing selected, so a
            // reload always ends with both editors empty.
            ResultMessage<FMSAppSettings> result = await farmApp.AppSettingsQuery.GetFMSSettings();
            this.settings = result.Result;
            clearEmployer();
        }


        #endregion

        #region delegatecommand methods
        /// <summary>
        /// Loads an empty contractor with Id -1 into the editor. setEmployer then looks up the
        /// workcover and payroll-tax flags stored for id -1.
        /// </summary>
        void ExecuteNew()
        {
            this.setEmployer(Contractor.CreateEmpty(-1, ""));
        }
        void ExecuteNewRecruiter()
        {
            this.setEmployer(Contractor.CreateEmptyRecruiter(-1, ""));
        }
        #endregion

        #region message handlers
        /// <summary>
        /// A name that exactly matches an entry in contractorList with a different Id stops the
        /// add: the warning shows for 4 seconds and nothing is sent. Otherwise the command goes to
        /// the mediator, a success reloads and clears the editors, and the result text shows for 3
        /// seconds.
        /// </summary>
        async void current_Added(AddContractorCommand msg)
        {
            if (this.contractorList.Any(a => a.ContractorName == msg.Contractor.ContractorName && a.Id != msg.Contractor.Id))
            {
                this.Message = "Contractor with this name already exists";
                await Task.Delay(4000);
                this.Message = null;
                return;
            }
            ResultMessage result = await mediator.SendAsync(msg);
            if (result.Success)
            {
                await this.LoadAsync();
                clearEmployer();
                this.Message = "Contractor saved";
            }
            else
            {
                this.Message = $"Error: {result.Message}";
            }
            this.OnPropertyChanged("Message");
            await Task.Delay(3000);
            this.Message = null;
            this.OnPropertyChanged("Message");
        }
        /// <summary>
        /// Same flow as an add, but the text stays for 5 seconds. It is also copied into the
        /// contractor editor when msg.Contractor.IsLicensed is true, and into the recruiter editor
        /// otherwise.
        /// </summary>
        async void current_Updated(UpdateContractorCommand msg)
        {
            ResultMessage result = await mediator.SendAsync(msg);
            if (result.Success)
            {
                await this.LoadAsync();
                clearEmployer();
                this.Message = "Contractor details updated";
            }
            else
            {
                this.Message = $"Error: {result.Message}";
            }
            this.OnPropertyChanged("Message");
            if (msg.Contractor.IsLicensed)
                this.contractorVM.Message = this.Message;
            else
                this.recruiterVM.Message = this.Message;
            await Task.Delay(5000);
            this.Message = null;
            this.OnPropertyChanged("Message");
        }
        /// <summary>
        /// The progress text shows while the command is in flight. On success the text names
        /// msg.TradingName, and then the lists reload.
        /// </summary>
        async void current_StpEnabled(EnableEmployerSTPCommand msg)
        {
            this.Message = $"Enabling STP...";
            var result = await mediator.SendAsync(msg);
            if (result.Success)
            {
                this.Message = $"STP Enabled for {msg.TradingName}";
                await this.LoadAsync();
                clearEmployer();
            }
            else
            {
                this.Message = "Request failed";
            }
            this.OnPropertyChanged("Message");
            await Task.Delay(3000);
            this.Message = null;
            this.OnPropertyChanged("Message");
        }
        /// <summary>
        /// Stores the workcover flag in the global settings under the current contractor's id. It
        /// then updates the matching list entry, keeping its existing payroll-tax option (Item2).
        /// </summary>
        void current_WorkcoverCalculationChanged(bool val)
        {
            if (this.CurrentContractor.ContractorId.HasValue)
            {
                int cid = this.CurrentContractor.ContractorId.Value;
                this.settings.GlobalAppSettings.SetWorkcoverGrossOnly(cid, val);
                Contractor? chosenContractor = this.contractorList.FirstOrDefault(a => a.Id == cid);
                if (chosenContractor != null)
                {
                    chosenContractor.SetOptions(val, chosenContractor.GetOptions().Item2);
                }
            }
        }
        /// <summary>
        /// The settings write needs an id. The list lookup runs anyway, but with no id the
        /// comparison against null is false for every entry, so nothing changes. Item1, the
        /// workcover option, is kept.
        /// </summary>
        void current_PayrollTaxCalculationChanged(bool val)
        {
            if (this.CurrentContractor.ContractorId.HasValue)
            {
                int cid = this.CurrentContractor.ContractorId.Value;
                this.settings.GlobalAppSettings.SetPayrollTaxGrossOnly(cid, val);
            }
            Contractor? chosenContractor = this.contractorList.FirstOrDefault(a => a.Id == this.CurrentContractor?.ContractorId);
            if (chosenContractor != null)
            {
                chosenContractor.SetOptions(chosenContractor.GetOptions().Item1, val);
            }
        }
        #endregion

        #region UI event handlers
        /// <summary>
        /// Moving the recruiter view to null raises Recruiters_CurrentChanged with no item, which
        /// clears the recruiter editor before this contractor is loaded.
        /// </summary>
        private void Contractors_CurrentChanged(object? sender, EventArgs e)
        {
            Contractor? current = this.Contractors.CurrentItem as Contractor;
            if (current != null)
            {
                this.Recruiters.MoveCurrentTo(null);
                this.setEmployer(current);
            }
            else
            {
                // A null current item, such as during LoadAsync or after the other view takes the
                // selection, empties this editor.
                this.contractorVM.Clear();
                this.CurrentContractor = null;
            }
            this.OnPropertyChanged("CurrentContractor");
        }
        private void Recruiters_CurrentChanged(object? sender, EventArgs e)
        {
            Contractor? current = this.Recruiters.CurrentItem as Contractor;
            if (current != null)
            {
                this.Contractors.MoveCurrentTo(null);
                this.setEmployer(current);
            }
            else
            {
                this.recruiterVM.Clear();
                this.CurrentRecruiter = null;
            }
            this.OnPropertyChanged("CurrentRecruiter");
        }
        #endregion
        #region private methods

        /// <summary>
        /// An empty seed passes every item. A seed with any letter is split on spaces and empty
        /// parts are dropped. The name and business name each count one hit per part they contain,
        /// ignoring case, and the item passes when the hits reach the number of parts. For example,
        /// "smith plumb" against the name "Smith Plumbing" gives 2 hits for 2 parts.
        /// </summary>
        private bool FindMatches(object contractor)
        {
            if (string.IsNullOrEmpty(this.SearchSeed))
            {
                return true;
            }
            Contractor? a = contractor as Contractor;
            if (this.SearchSeed.Any(a => char.IsLetter(a)))
            {
                string[] seeds = this.SearchSeed.Split(' ');
                seeds = seeds.Where(a => !string.IsNullOrEmpty(a)).ToArray();
                int count = 0;
                foreach (var seed in seeds)
                {
                    if (a.ContractorName != null && a.ContractorName.ToLower().Contains(seed.ToLower()))
                    {
                        count++;
                    }
                    if (a.BusinessName != null && a.BusinessName.ToLower().Contains(seed.ToLower()))
                    {
                        count++;
                    }
                }
                if (count >= seeds.Count())
                {
                    return true;
                }
            }
            else
            {
                int id = a.Id;
                if (id.ToString().Contains(this.SearchSeed))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// A recruiter goes straight into the recruiter editor. A contractor first gets its
        /// workcover and payroll-tax flags from settings by Id, so the editor shows the stored
        /// options. Either branch nulls the other current editor.
        /// </summary>
        void setEmployer(Contractor c)
        {
            if (c.IsRecruiter)
            {
                this.recruiterVM.Load(c);
                this.CurrentRecruiter = this.recruiterVM;
                this.CurrentContractor = null;
            }
            else
            {
                c.SetOptions(settings!.GlobalAppSettings.GetWorkcoverGrossOnly(c.Id), settings.GlobalAppSettings.GetPayrollTaxGrossOnly(c.Id));
                this.contractorVM.Load(c);
                this.CurrentContractor = this.contractorVM;
                this.CurrentRecruiter = null;
            }
            // All four properties change together, because the Got flags are derived from the two
            // current editors.
            this.OnPropertyChanged("CurrentContractor");
            this.OnPropertyChanged("CurrentRecruiter");
            this.OnPropertyChanged("GotContractor");
            this.OnPropertyChanged("GotRecruiter");
        }
        /// <summary>
        /// Empties both editors and current properties, which hides both edit panels.
        /// </summary>
        void clearEmployer()
        {
            this.recruiterVM.Clear();
            this.contractorVM.Clear();
            this.CurrentContractor = null;
            this.CurrentRecruiter = null;
            this.OnPropertyChanged("CurrentContractor");
            this.OnPropertyChanged("CurrentRecruiter");
            this.OnPropertyChanged("GotContractor");
            this.OnPropertyChanged("GotRecruiter");
        }

        /// <summary>
        /// Builds a contractor editor filled with fixed sample values, without a query.
        /// </summary>
        ContractorEditVM makeTestContractor()
        {
            return new ContractorEditVM
            {
                ContactName = "Test dodgy fella",
                ContactPhone = "0400000000",
                ContractorName = "Dodgy contractor",
                ContractorId = 2,
                ABN = 68847865874,
            };
        }
        #endregion
    }
}
