/*
 * Immutable read model of one grower consignment. The constructor copies each argument into a
 * private-set property, covering packing, dispatch, arrival, content-confirmation, finalisation
 * and payment dates, plus a tray total and a status.
 */
namespace Yummy.DC.Grower
{
	public class GrowerConsignmentSummary
	{
		public GrowerConsignmentSummary(int id, string growerName,
			DateTime datePacked, string consignmentReference, DateTime? dispatchDate,
			DateTime? arrivalDate, int? contentMismatchId, DateTime? contentsConfirmed,
			string contentsConfirmedBy, int totalTrays, DateTime? finalisedDate,
			DateTime? growerPaidDate, GrowerConsignmentStatus status,
			IEnumerable<Tuple<string, object>> extendedFields)
		{
			ID = id;
			GrowerName = growerName;
			DatePacked = datePacked;
			ConsignmentReference = consignmentReference;
			DispatchDate = dispatchDate;
			ArrivalDate = arrivalDate;
			ContentMismatchId = contentMismatchId;
			ContentsConfirmed = contentsConfirmed;
			ContentsConfirmedBy = contentsConfirmedBy;
			TotalTrays = totalTrays;
			FinalisedDate = finalisedDate;
			GrowerPaidDate = growerPaidDate;
			Status = status;
			ExtendedFields = extendedFields;
		}

		public int ID { get; private set; }
		public string GrowerName { get; private set; }
		public DateTime DatePacked { get; private set; }
		public string ConsignmentReference { get; private set; }
		public DateTime? DispatchDate { get; private set; }
		public DateTime? ArrivalDate { get; private set; }
		public int? ContentMismatchId { get; private set; }
		public DateTime? ContentsConfirmed { get; private set; }
		/// <summary>
		/// Declared nullable although the constructor parameter is not; neither annotation stops a
		/// null from being stored.
		/// </summary>
		public string? ContentsConfirmedBy { get; private set; }
		public int TotalTrays { get; private set; }
		public DateTime? FinalisedDate { get; private set; }
		public DateTime? GrowerPaidDate { get; private set; }
		public GrowerConsignmentStatus Status { get; private set; }
		/// <summary>
		/// Keeps the passed sequence reference, not a copy, so a lazy query runs again on each
		/// enumeration and later changes to a mutable collection show through.
		/// </summary>
		public IEnumerable<Tuple<string, object>> ExtendedFields { get; private set; }
	}

}
