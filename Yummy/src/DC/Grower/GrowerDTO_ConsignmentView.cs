/*
 * Carries a grower consignment and its line items as a transfer object. The constructor stores the
 * header fields and keeps the passed list privately, exposing it only as an array copy and as a
 * tray total. The line item class has only private setters and a parameterless constructor that
 * leaves every property at its default.
 */
namespace Yummy.DC.Grower
{
	public class GrowerConsignmentDTO
	{
		private readonly IList<GrowerConsignmentLineItemDTO> lineItems;

		public GrowerConsignmentDTO(int? id, int growerName, DateTime datePacked,
			string consignmentReference, int? idFromGrower, DateTime? dispatchDate,
			DateTime? arrivalDate, int? contentMismatchId, DateTime? contentsConfirmed,
			int contentsConfirmedBy, DateTime? finalisedDate, DateTime? growerPaidDate,
			IEnumerable<Tuple<string, object>>? extendedFields,
			List<GrowerConsignmentLineItemDTO> lineItems)
		{
			ID = id;
			// The second constructor argument, named growerName but typed int, is stored as
			// GrowerID.
			GrowerID = growerName;
			DatePacked = datePacked;
			ConsignmentReference = consignmentReference;
			IdFromGrower = idFromGrower;
			DispatchDate = dispatchDate;
			ArrivalDate = arrivalDate;
			ContentMismatchId = contentMismatchId;
			ContentsConfirmed = contentsConfirmed;
			ContentsConfirmedBy = contentsConfirmedBy;
			FinalisedDate = finalisedDate;
			GrowerPaidDate = growerPaidDate;
			ExtendedFields = extendedFields;
			// The list reference is kept, so the caller's later changes show up in GetLineItems
			// and GetTotalTrays; a null list makes both throw.
			this.lineItems = lineItems;
		}

		public int? ID { get; private set; }
		public int GrowerID { get; private set; }
		public DateTime DatePacked { get; private set; }
		public string ConsignmentReference { get; private set; }
		public int? IdFromGrower { get; private set; }
		/// <summary>
		/// Notes has no constructor argument and stays null.
		/// </summary>
		public string? Notes { get; private set; }
		public DateTime? DispatchDate { get; private set; }
		public DateTime? ArrivalDate { get; private set; }
		public int? ContentMismatchId { get; private set; }
		public DateTime? ContentsConfirmed { get; private set; }
		public int? ContentsConfirmedBy { get; private set; }
		public DateTime? FinalisedDate { get; private set; }
		public DateTime? GrowerPaidDate { get; private set; }
		public IEnumerable<Tuple<string, object>>? ExtendedFields { get; private set; }

		public GrowerConsignmentLineItemDTO[] GetLineItems()
		{
			// Returns a new array on each call, so callers cannot change the held list through it.
			return this.lineItems.ToArray();
		}

		public decimal GetTotalTrays()
		{
			// Sums the int TrayCount values and widens the result to decimal: line items of 10 and
			// 15 trays give 25, and an empty list gives 0.
			return this.lineItems.Sum(li => li.TrayCount);
		}
	}

	public class GrowerConsignmentLineItemDTO
	{
		public Guid Guid { get; private set; }
		public int? ID { get; private set; }
		public int GrowerConsignmentID { get; private set; }
		public int TrayCount { get; private set; }
		public int VarietyID { get; private set; }
		public int GradeID { get; private set; }
		public int TrayTypeID { get; private set; }
		public int PunnetsPerTray { get; private set; }
		public int? PalletCount { get; private set; }
		public bool DeliveryConfirmed { get; private set; }

		public GrowerConsignmentLineItemDTO() { }
	}

}
