/*
 * Mutable grower record with public setters for costs, loan repayment, contact, address and bank
 * details. Nothing is validated, and the bank numbers, business number and postcode are kept as
 * strings.
 */
namespace Yummy.DC.Grower
{
    public class Grower
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public decimal TrayCostToDepot { get; set; }
        public decimal PalletCostToDepot { get; set; }
        public string Notes { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// LoanOutstanding and PerTrayRepayments are plain stored values; nothing here reduces the
        /// loan.
        /// </summary>
        public decimal LoanOutstanding { get; set; }
        public decimal PerTrayRepayments { get; set; }
        public bool NoDeliveryCharge { get; set; }

        public string Email { get; set; }

        public string StreetAddress { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string GrowerCode { get; set; }

        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        public string MobileNumber { get; set; }

        public string BankName { get; set; }
        public string BankAccountName { get; set; }
        public string BankStateBranchNumber { get; set; }
        public string BankAccountNumber { get; set; }

        public string AustralianBusinessNumber { get; set; }

        public string PostCode { get; set; }
    }
}
