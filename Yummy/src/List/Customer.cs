/*
 * Holds one customer's sale defaults, discounts, postal and delivery addresses and contact details
 * as a protobuf contract. It is built once through the long constructor and afterwards changed
 * only by Apply, which copies a whole AddOrUpdateCustomerCommand body onto the record. The Has
 * properties and IsCentralCustomer are derived on each read from the stored fields. The three
 * GetEmail methods turn the free-text email fields into separate addresses.
 */
using ProtoBuf;
using Yummy.List.Messages;
using Yummy.Types;

namespace Yummy.List
{
    /// <summary>
    /// Customer record with postal and delivery addresses and contact details, updated in place
    /// through Apply.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class Customer
    {

        /// <summary>
        /// Only code inside the class can call this; with SkipConstructor set, protobuf-net builds
        /// instances without running any constructor.
        /// </summary>
        private Customer()
        {
        }

        /// <summary>
        /// Copies every argument straight into its property with no checks, so a null customerId or
        /// blank name is kept exactly as given.
        /// </summary>
        public Customer(int? customerId, string name, int? defaultSaleTypeId, bool isActive, 
            string? vendorNumber, string? contactPerson, 
            string? addrPostalLocation, string? addrPostalStreet, string? addrPostalSuburb, string? addrPostalState, decimal? addrPostalPostcode,
            string? addrDeliveryLocation, string? addrDeliveryStreet, string? addrDeliverySuburb, string? addrDeliveryState, decimal? addrDeliveryPostcode,
            string? phone, string? fax, string? mobile, string? email, string? emailCC, string? emailBCC, string? webAddress,
            decimal? defaultDiscountPercent, decimal? defaultDiscountPerTray, int? tradingNameTemplate,
            bool? isQUAVINEX, bool? soldThroughQUAVINEX)
        {
            CustomerId = customerId;
            Name = name;
            DefaultSaleTypeId = defaultSaleTypeId;
            IsActive = isActive;
            VendorNumber = vendorNumber;
            ContactPerson = contactPerson;
            AddrPostalLocation = addrPostalLocation;
            AddrPostalStreet = addrPostalStreet;
            AddrPostalSuburb = addrPostalSuburb;
            AddrPostalState = addrPostalState;
            AddrPostalPostcode = addrPostalPostcode;
            AddrDeliveryLocation = addrDeliveryLocation;
            AddrDeliveryStreet = addrDeliveryStreet;
            AddrDeliverySuburb = addrDeliverySuburb;
            AddrDeliveryState = addrDeliveryState;
            AddrDeliveryPostcode = addrDeliveryPostcode;
            Phone = phone;
            Fax = fax;
            Mobile = mobile;
            Email = email;
            EmailCC = emailCC;
            EmailBCC = emailBCC;
            WebAddress = webAddress;
            DefaultDiscountPercent = defaultDiscountPercent;
            DefaultDiscountPerTray = defaultDiscountPerTray;
            TradingNameTemplate = tradingNameTemplate;
            IsQUAVINEX = isQUAVINEX;
            SoldThroughQUAVINEX = soldThroughQUAVINEX;
        }

        /// <summary>
        /// Nullable, and Apply compares it with the command's id, so a record built without an id
        /// only accepts commands that also carry none.
        /// </summary>
        public int? CustomerId { get; private set; }
        public string Name { get; private set; }
        public int? DefaultSaleTypeId { get; private set; }
        public bool IsActive { get; private set; }
        public string? VendorNumber { get; private set; }
        public string? ContactPerson { get; private set; }
        public string? AddrPostalLocation { get; private set; }
        public string? AddrPostalStreet { get; private set; }
        public string? AddrPostalSuburb { get; private set; }
        public string? AddrPostalState { get; private set; }
        /// <summary>
        /// A decimal keeps no leading zeros, so a postcode such as 0800 is held as 800.
        /// </summary>
        public decimal? AddrPostalPostcode { get; private set; }
        /// <summary>
        /// A state or postcode alone does not count as an address; only location, street or suburb
        /// do.
        /// </summary>
        public bool HasPostalAddress
        {
            get
            {
                // The checks short-circuit, so a non-blank location alone makes this true;
                // whitespace-only values count as missing.
                return !string.IsNullOrWhiteSpace(AddrPostalLocation) ||
                    !string.IsNullOrWhiteSpace(AddrPostalStreet) ||
                    !string.IsNullOrWhiteSpace(AddrPostalSuburb);
            }
        }
        public string? AddrDeliveryLocation { get; private set; }
        public string? AddrDeliveryStreet { get; private set; }
        public string? AddrDeliverySuburb { get; private set; }
        public string? AddrDeliveryState { get; private set; }
        public decimal? AddrDeliveryPostcode { get; private set; }
        /// <summary>
        /// Uses the same rule as the postal check: location, street or suburb must hold text, and
        /// state or postcode are ignored.
        /// </summary>
        public bool HasDeliveryAddress
        {
            get
            {
                return !string.IsNullOrWhiteSpace(AddrDeliveryLocation) ||
                    !string.IsNullOrWhiteSpace(AddrDeliveryStreet) ||
                    !string.IsNullOrWhiteSpace(AddrDeliverySuburb);
            }
        }
        public string? Phone { get; private set; }
        public string? Fax { get; private set; }
        public string? Mobile { get; private set; }

        public string? Email { get; private set; }
        public string? EmailCC { get; private set; }
        public string? EmailBCC { get; private set; }

        /// <summary>
        /// True if any of To, CC or BCC holds a non-blank value.
        /// </summary>
        public bool HasEmail
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Email) ||
                    !string.IsNullOrWhiteSpace(EmailCC) ||
                    !string.IsNullOrWhiteSpace(EmailBCC);
            }
        }
        public string? WebAddress { get; private set; }
        public decimal? DefaultDiscountPercent { get; private set; }
        public decimal? DefaultDiscountPerTray { get; private set; }
        public int? TradingNameTemplate { get; private set; }
        public bool? IsQUAVINEX { get; private set; }
        public bool? SoldThroughQUAVINEX { get; private set; }
        /// <summary>
        /// A customer is central when flagged IsQUAVINEX or when its name alone matches, so the flag
        /// being null or false does not rule it out.
        /// </summary>
        public bool IsCentralCustomer
        {
            get
            {
                // When the flag is true the name is never examined, so a null Name throws here
                // only when the flag is null or false.
                return (IsQUAVINEX.HasValue && IsQUAVINEX.Value == true) || IsCentralCustomerName(Name);
            }
        }

        /// <summary>
        /// Case-insensitive prefix match using the current culture's lowercasing; a null name
        /// throws.
        /// </summary>
        public static bool IsCentralCustomerName(string name)
        {
            // For example, "QUAVINEX Pty Ltd" lowercases to "quavinex pty ltd" and matches the
            // second prefix, while "The Quavinex Co" does not because the prefix must start the
            // name.
            string value = name.ToLower();
            if (value.StartsWith("berry yummy"))
            {
                return true;
            }
            if (value.StartsWith("quavinex"))
            {
                return true;
            }
            return false;
        }

        public string[] GetEmailTos()
        {
            if (string.IsNullOrWhiteSpace(Email))
            {
                return [];
            }
            return Email.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Same splitting rules as GetEmailTos, applied to the CC field.
        /// </summary>
        public string[] GetEmailCcs()
        {
            if (string.IsNullOrWhiteSpace(EmailCC))
            {
                return [];
            }
            return EmailCC.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Same splitting rules as GetEmailTos, applied to the BCC field.
        /// </summary>
        public string[] GetEmailBccs()
        {
            if (string.IsNullOrWhiteSpace(EmailBCC))
            {
                return [];
            }
            return EmailBCC.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Overwrites every field from the command, including with nulls, after checking the ids
        /// match; CustomerId itself never changes.
        /// </summary>
        public void Apply(IEnvelope<AddOrUpdateCustomerCommand> message)
        {
            // The command carries a whole Customer, and every value below is read from that
            // instance rather than from a change list.
            var msg = message.TBody.CustomerInfo;
            // Two null ids compare equal as nullable ints, so a customer without an id accepts a
            // command without one.
            if (msg.CustomerId != CustomerId)
            {
                // Thrown before any assignment, so a mismatched command leaves every field of this
                // record unchanged.
                throw new Exception("CustomerId does not match");
            }

            // Name is replaced as well, so IsCentralCustomer can change after Apply even when the
            // flag stays the same.
            Name = msg.Name;
            DefaultSaleTypeId = msg.DefaultSaleTypeId;
            IsActive = msg.IsActive;
            VendorNumber = msg.VendorNumber;
            ContactPerson = msg.ContactPerson;
            AddrPostalLocation = msg.AddrPostalLocation;
            AddrPostalStreet = msg.AddrPostalStreet;
            AddrPostalSuburb = msg.AddrPostalSuburb;
            AddrPostalState = msg.AddrPostalState;
            AddrPostalPostcode = msg.AddrPostalPostcode;
            AddrDeliveryLocation = msg.AddrDeliveryLocation;
            AddrDeliveryStreet = msg.AddrDeliveryStreet;
            AddrDeliverySuburb = msg.AddrDeliverySuburb;
            AddrDeliveryState = msg.AddrDeliveryState;
            AddrDeliveryPostcode = msg.AddrDeliveryPostcode;
            Phone = msg.Phone;
            Fax = msg.Fax;
            Mobile = msg.Mobile;
            // Replacing these three fields also changes HasEmail and what the GetEmail methods
            // return on their next call.
            Email = msg.Email;
            EmailCC = msg.EmailCC;
            EmailBCC = msg.EmailBCC;
            WebAddress = msg.WebAddress;
            DefaultDiscountPercent = msg.DefaultDiscountPercent;
            DefaultDiscountPerTray = msg.DefaultDiscountPerTray;
            TradingNameTemplate = msg.TradingNameTemplate;
            // A null from the command clears the flag, after which IsCentralCustomer depends on
            // the name alone.
            IsQUAVINEX = msg.IsQUAVINEX;
            SoldThroughQUAVINEX = msg.SoldThroughQUAVINEX;
        }

    }

}
