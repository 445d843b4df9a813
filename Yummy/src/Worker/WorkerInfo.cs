/*
 * Holds worker identity records and the rules for matching supplied details to a worker. The first
 * ThatsMe overload requires an exact email match and then accepts on name, date of birth or any
 * one identity document; the second accepts on any one of email, tax file number or passport.
 * WorkerFarmId is a mutable holder whose values all start null.
 */
namespace Yummy.Worker
{
    public class WorkerFarmId
    {
        public string? FarmCode { get; set; } = null;
        public string? FarmShortCode { get; set; } = null;
        public string? EmployeeId { get; set; } = null;
    }
    public record WorkerIdentityInfo(long WorkerId,
            string FirstName,
            string? LastName,
            string? KnownAs,
            DateTime? DateOfBirth,
            string? PhoneMobile,
            string Email,
            string? TaxFileNumber,
            string? PassportNumber,
            string? DriversLicence)
    {
        public bool ThatsMe(string email, string firstName, string lastName,
            DateTime? dob, string? tfn, string? passportNumber, string? driversLicence)
        {
            // The email check is exact and case-sensitive, unlike the name check below, and a
            // mismatch rejects whatever else matches.
            if (Email != email)
                return false;

            // Names are trimmed and lower-cased, and a null LastName counts as empty, so " Ann "
            // matches "ann"; a null lastName argument would throw here.
            if (FirstName.Trim().ToLower() == firstName.Trim().ToLower() 
                && (LastName ?? string.Empty).Trim().ToLower() == lastName.Trim().ToLower())
                return true;

            if (dob.HasValue)
            {
                // Only calendar dates are compared; if DateOfBirth is null, dobDate is null and
                // the check falls through.
                DateTime? dobDate = DateOfBirth?.Date, dobOtherDate = dob?.Date;
                if (dobDate == dobOtherDate)
                    return true;
            }
            if (!string.IsNullOrWhiteSpace(tfn) && TaxFileNumber == tfn)
                return true;
            if (!string.IsNullOrWhiteSpace(passportNumber) && PassportNumber == passportNumber)
                return true;
            if (!string.IsNullOrWhiteSpace(driversLicence) && DriversLicence == driversLicence)
                return true;

            return false;
        }

        public bool ThatsMe(string email, string? tfn, string? passportNumber)
        {
            if (!string.IsNullOrWhiteSpace(email) && Email == email)
                return true;
            if (!string.IsNullOrWhiteSpace(tfn) && TaxFileNumber == tfn)
                return true;
            if (!string.IsNullOrWhiteSpace(passportNumber) && PassportNumber == passportNumber)
                return true;
            return false;
        }
    }

    public record WorkerInfo(long WorkerId,
        string FirstName,
        string LastName,
        DateTime DateOfBirth,
        string WorkerEmail,
        string LoginUsername,
        string LoginEmail)
    {
        /// <summary>
        /// Redeclaring these with setters lets the login fields change after construction, while
        /// the other positional fields stay init-only.
        /// </summary>
        public string LoginUsername { get; set; } = LoginUsername;
        public string LoginEmail { get; set; } = LoginEmail;
    }

}
