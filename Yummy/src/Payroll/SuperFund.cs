/*
 * Holds one super fund's identity and builds its display name from the fund and product names.
 */
namespace Yummy.Payroll
{
    public class SuperFund
    {
        public SuperFund(int Id, string SuperFundName, string ProductName, string USI)
        {
            this.Id = Id;
            this.SuperFundName = SuperFundName ?? throw new ArgumentNullException(nameof(SuperFundName));
            this.ProductName = ProductName;
            this.USI = USI;
        }

        /// <summary>
        /// Uses Id -1 and no product name, so GetDisplayName returns just SuperFundName.
        /// </summary>
        public static SuperFund Create(string SuperFundName, string USI)
        {
            return new SuperFund(-1, SuperFundName, null, USI);
        }

        public int Id { get; private set; }
        public string SuperFundName { get; private set; }
        public string ProductName { get; private set; }
        public string USI { get; private set; }

        /// <summary>
        /// Uses a case-insensitive check to avoid repeating the fund name. Fund "Alpha" with
        /// product "Alpha Growth" gives "Alpha Growth", and with product "Balanced" gives "Alpha -
        /// Balanced".
        /// </summary>
        public string GetDisplayName()
        {
            if (string.IsNullOrEmpty(ProductName))
            {
                return SuperFundName;
            }
            if (ProductName.ToLower().Contains(SuperFundName.ToLower()))
            {
                return ProductName;
            }

            return SuperFundName + " - " + ProductName;
        }
    }
}
