/*
 * Read-only grower projection of identity, active and delivery-charge flags, and contact details;
 * with private setters and no constructor, a new instance holds only defaults.
 */
namespace Yummy.DC.Grower
{
	public class GrowerSummary
	{
		public int ID { get; private set; }
		public string Name { get; private set; }
		public string Abbreviation { get; private set; }
		public string Notes { get; private set; }
		public bool IsActive { get; private set; }
		public bool NoDeliveryCharge { get; private set; }

		public string Email { get; private set; }

		public string Code { get; private set; }

		public string PhoneNumber { get; private set; }

		public string FaxNumber { get; private set; }

		public string MobileNumber { get; private set; }
	}
}
