/*
 * Holds one employee's payment totals for a financial year, along with personal, home address,
 * employer and visa details, as a record whose values the constructor sets once and which can only
 * be read afterwards.
 */
using System;

namespace Yummy.Payroll
{
    public class PaygSummary
    {
        /// <summary>
        /// Copies each argument into the matching property unchanged and checks nothing, so null
        /// strings, a start date after the end date or negative amounts are all kept as given.
        /// </summary>
        public PaygSummary(int employeeId, string firstName, string lastName, string email, DateTime? dateOfBirth, string addrHomeStreet, string addrHomeSuburb, string addrHomeState, string addrHomePostcode, long? taxFileNumber, 
            int financialYear, DateTime paymentStartDate, DateTime paymentEndDate, decimal grossYTD, decimal taxYTD, decimal superYTD, int employerId, long? employerABN, string employerName, bool isWorkingHoliday,
            string passportNumber, DateTime? visaExpiry)
        {
            EmployeeId = employeeId;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            DateOfBirth = dateOfBirth;
            AddrHomeStreet = addrHomeStreet;
            AddrHomeSuburb = addrHomeSuburb;
            AddrHomeState = addrHomeState;
            AddrHomePostcode = addrHomePostcode;
            TaxFileNumber = taxFileNumber;
            FinancialYear = financialYear;
            PaymentStartDate = paymentStartDate;
            PaymentEndDate = paymentEndDate;
            GrossYTD = grossYTD;
            TaxYTD = taxYTD;
            SuperYTD = superYTD;
            EmployerId = employerId;
            EmployerABN = employerABN;
            EmployerName = employerName;
            IsWorkingHoliday = isWorkingHoliday;
            PassportNumber = passportNumber;
            VisaExpiry = visaExpiry;
        }
        /// <summary>
        /// Every setter is private and only the constructor assigns them, so an instance never
        /// changes after it is built.
        /// </summary>
        public int EmployeeId { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Email { get; private set; }
        /// <summary>
        /// Nullable, so the date of birth may be absent, while both payment dates must always be
        /// supplied.
        /// </summary>
        public DateTime? DateOfBirth { get; private set; }
        public string AddrHomeStreet { get; private set; }
        public string AddrHomeSuburb { get; private set; }
        public string AddrHomeState { get; private set; }
        public string AddrHomePostcode { get; private set; }
        /// <summary>
        /// Stored as a number, so any leading zeros in the value are not kept.
        /// </summary>
        public long? TaxFileNumber { get; private set; }
        public int FinancialYear { get; private set; }
        public DateTime PaymentStartDate { get; private set; }
        public DateTime PaymentEndDate { get; private set; }
        /// <summary>
        /// These decimal amounts keep cents exactly, and nothing ties gross, tax and super to each
        /// other.
        /// </summary>
        public decimal GrossYTD { get; private set; }
        public decimal TaxYTD { get; private set; }
        public decimal SuperYTD { get; private set; }
        public int EmployerId { get; private set; }
        public long? EmployerABN { get; private set; }
        public string EmployerName { get; private set; }
        /// <summary>
        /// The constructor does not require a passport number or visa expiry when this flag is
        /// true.
        /// </summary>
        public bool IsWorkingHoliday { get; private set; }
        public string PassportNumber { get; private set; }
        public DateTime? VisaExpiry { get; private set; }
    }
}
