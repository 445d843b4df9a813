/*
 * Holds an editable copy of one customer's fields as bindable properties. Load copies a Customer
 * in at construction and again on RecoverFromBackup, and ToInstance builds a new Customer from the
 * current values. The id, default sale type, trading name template and the two trailing flags are
 * never editable here; ToInstance reads them from the wrapped customer each time, so edits cannot
 * change them. Changing Name also refreshes EntityTitle and the save command's enabled state,
 * because saving depends on the name.
 */
using Yummy.List;
using ZensaRix.Setup;

namespace ZensaRix.Sales
{
    /// <summary>
    /// One customer row of the customers setup page: its name, contact details and addresses are
    /// edited; the sale type, trading name template and central-customer flags are kept as they were.
    /// </summary>
    public class CustomerEditVM : SetupEditVMBase<Customer>
    {
        /// <summary>
        /// The record this row was built from. It is never replaced, so CustomerId and the fields
        /// that are not edited always come from it, even after RecoverFromBackup.
        /// </summary>
        private readonly Customer customer;
        private string name, vendorNumber, contactPerson, phone, fax, mobile, email, emailCC, emailBCC, webAddress;
        private string addrPostalLocation, addrPostalStreet, addrPostalSuburb, addrPostalState;
        private string addrDeliveryLocation, addrDeliveryStreet, addrDeliverySuburb, addrDeliveryState;
        private decimal? addrPostalPostcode, addrDeliveryPostcode, defaultDiscountPercent, defaultDiscountPerTray;
        private bool isActive;

        /// <summary>
        /// For customers canDelete is always true; CustomersViewModel passes isBlank as true only
        /// for a row it has just added.
        /// </summary>
        public CustomerEditVM(Customer customer, bool isBlank) : base(canDelete: true, isBlank)
        {
            this.customer = customer;
            // Load goes through the property setters rather than the fields, so Name's extra
            // notifications and the save command refresh run as well.
            Load(customer);
        }

        public override string EntityTitle => Name;
        /// <summary>
        /// A customer with no id yet, such as a new row, shows as 0.
        /// </summary>
        public override int EntityIdDisplay => customer.CustomerId ?? 0;

        public int? CustomerId => customer.CustomerId;
        public string Name
        {
            get => name;
            // EntityTitle is Name, so it is re-announced here. The save command is re-queried
            // because CanSaveChanges tests Name.
            set { SetProperty(ref name, value); OnPropertyChanged(nameof(EntityTitle)); SaveCommand.RaiseCanExecuteChanged(); }
        }
        public bool IsActive { get => isActive; set => SetProperty(ref isActive, value); }
        public string VendorNumber { get => vendorNumber; set => SetProperty(ref vendorNumber, value); }
        public string ContactPerson { get => contactPerson; set => SetProperty(ref contactPerson, value); }
        public string AddrPostalLocation { get => addrPostalLocation; set => SetProperty(ref addrPostalLocation, value); }
        public string AddrPostalStreet { get => addrPostalStreet; set => SetProperty(ref addrPostalStreet, value); }
        public string AddrPostalSuburb { get => addrPostalSuburb; set => SetProperty(ref addrPostalSuburb, value); }
        public string AddrPostalState { get => addrPostalState; set => SetProperty(ref addrPostalState, value); }
        public decimal? AddrPostalPostcode { get => addrPostalPostcode; set => SetProperty(ref addrPostalPostcode, value); }
        public string AddrDeliveryLocation { get => addrDeliveryLocation; set => SetProperty(ref addrDeliveryLocation, value); }
        public string AddrDeliveryStreet { get => addrDeliveryStreet; set => SetProperty(ref addrDeliveryStreet, value); }
        public string AddrDeliverySuburb { get => addrDeliverySuburb; set => SetProperty(ref addrDeliverySuburb, value); }
        public string AddrDeliveryState { get => addrDeliveryState; set => SetProperty(ref addrDeliveryState, value); }
        public decimal? AddrDeliveryPostcode { get => addrDeliveryPostcode; set => SetProperty(ref addrDeliveryPostcode, value); }
        public string Phone { get => phone; set => SetProperty(ref phone, value); }
        public string Fax { get => fax; set => SetProperty(ref fax, value); }
        public string Mobile { get => mobile; set => SetProperty(ref mobile, value); }
        public string Email { get => email; set => SetProperty(ref email, value); }
        public string EmailCC { get => emailCC; set => SetProperty(ref emailCC, value); }
        public string EmailBCC { get => emailBCC; set => SetProperty(ref emailBCC, value); }
        public string WebAddress { get => webAddress; set => SetProperty(ref webAddress, value); }
        public decimal? DefaultDiscountPercent { get => defaultDiscountPercent; set => SetProperty(ref defaultDiscountPercent, value); }
        public decimal? DefaultDiscountPerTray { get => defaultDiscountPerTray; set => SetProperty(ref defaultDiscountPerTray, value); }

        /// <summary>
        /// On top of the base checks, a name that is empty, only white space, or still the "Fill
        /// me" placeholder given to new rows blocks saving. For example, "  " fails, while "Fill me
        /// " passes because the comparison is exact.
        /// </summary>
        protected override bool CanSaveChanges() =>
            base.CanSaveChanges() && !string.IsNullOrWhiteSpace(Name) && Name != "Fill me";

        /// <summary>
        /// Arguments follow the Customer constructor's positional order. The id, default sale type,
        /// trading name template and last two flags come from the wrapped customer, so a new row
        /// sends a null id.
        /// </summary>
        public override Customer ToInstance() => new(customer.CustomerId, Name, customer.DefaultSaleTypeId, IsActive,
            VendorNumber, ContactPerson,
            AddrPostalLocation, AddrPostalStreet, AddrPostalSuburb, AddrPostalState, AddrPostalPostcode,
            AddrDeliveryLocation, AddrDeliveryStreet, AddrDeliverySuburb, AddrDeliveryState, AddrDeliveryPostcode,
            Phone, Fax, Mobile, Email, EmailCC, EmailBCC, WebAddress,
            DefaultDiscountPercent, DefaultDiscountPerTray, customer.TradingNameTemplate,
            customer.IsQUAVINEX, customer.SoldThroughQUAVINEX);

        /// <summary>
        /// Only the editable properties are reloaded; the wrapped customer stays as it was.
        /// </summary>
        public override void RecoverFromBackup() => Load(_backupToRecoverFrom);

        /// <summary>
        /// Copies every editable value from c. Values not set here are read by ToInstance from the
        /// wrapped customer instead.
        /// </summary>
        private void Load(Customer c)
        {
            Name = c.Name;
            IsActive = c.IsActive;
            VendorNumber = c.VendorNumber;
            ContactPerson = c.ContactPerson;
            AddrPostalLocation = c.AddrPostalLocation;
            AddrPostalStreet = c.AddrPostalStreet;
            AddrPostalSuburb = c.AddrPostalSuburb;
            AddrPostalState = c.AddrPostalState;
            AddrPostalPostcode = c.AddrPostalPostcode;
            AddrDeliveryLocation = c.AddrDeliveryLocation;
            AddrDeliveryStreet = c.AddrDeliveryStreet;
            AddrDeliverySuburb = c.AddrDeliverySuburb;
            AddrDeliveryState = c.AddrDeliveryState;
            AddrDeliveryPostcode = c.AddrDeliveryPostcode;
            Phone = c.Phone;
            Fax = c.Fax;
            Mobile = c.Mobile;
            Email = c.Email;
            EmailCC = c.EmailCC;
            EmailBCC = c.EmailBCC;
            WebAddress = c.WebAddress;
            DefaultDiscountPercent = c.DefaultDiscountPercent;
            DefaultDiscountPerTray = c.DefaultDiscountPerTray;
        }
    }
}
