/*
 * Builds and totals STP version 2 pay events. Stp2EventPayer holds employer-level header fields
 * and a list of payee records, and its totals walk each payee's income streams. The Contractor
 * overload of CreatePayEvent derives the ABN text, reporting id and transaction id, then passes
 * them to the field-by-field overload. StpUtil.AddPayslip turns one PaygSummary into calls on an
 * STPEventViewModel, sending employee details first, then either wage or working holiday amounts,
 * then super.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Yummy.Payroll;
using Yummy.Central;
using System.Net.Mail;
using Yummy.Employees;
using Yummy.Contractors;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace Yummy.Payroll.Stp
{
	///<summary>
	///IEventPayer is the top level document for a Pay Event Notification
	///</summary>
	public class Stp2EventPayer : IStpPayEvent
	{
		public Stp2EventPayer()
		{
			// A fresh event has an empty list, so the sums return 0 and GetPayees yields nothing,
			// but GetPeriodStart and GetPeriodEnd need at least one record.
			EventRecords = new List<Stp2EventPayee>();
		}

		/// <summary>
		/// The getter always returns the fixed literal whatever was assigned, so the ProductID
		/// assignments in CopyShallow and CreatePayEvent do not change it.
		/// </summary>
		public string ProductID { get { return "YOUR_PRODUCT_ID"; } set { this.ignoreProductId = value; } }
		public string BMSID { get; set; }
		public string PreviousBMSID { get; set; }
		public string OrgABN { get; set; }
		public string OrgWPN { get; set; }
		public string OrgName { get; set; }
		public string BranchID { get; set; }
		public string PayrollGroupID { get; set; } // In Yummy = PayFrequency

		public DateTime RunDateTimeStamp { get; set; }
		public DateTime PayUpdateDate { get; set; }
		public string PayrollTrxID { get; set; }
		public bool IsFullFileReplacement { get; set; }
		public bool IsUpdate { get; set; }
		public decimal EmployerPeriodW1 { get; set; }
		public decimal EmployerPeriodW2 { get; set; }

		// Registered Agent details

		public string RegisteredAgentABN { get; set; }
		public string RegisteredAgentNumber { get; set; }
		public string RegisteredAgentDecAcceptedBy { get; set; }
		public string RegisteredAgentEmail { get; set; }
		public string RegisteredAgentPhone { get; set; }
		public string DeclarationAcceptedBy { get; set; }

		private string ignoreProductId;

		public decimal ChildSupportTotalGarnisheeAmount { get; set; }
		public decimal ChildSupportTotalDeductionsAmount { get; set; }

		public List<Stp2EventPayee> EventRecords { get; set; }

		// IStpPayEvent interface implementation
		public string StpVersion { get { return "2"; } set { } }
		public decimal GetGrossPay()
		{
			// Adds Stp2IncomeStream.GetGrossPay over every stream of every payee; for example, two
			// payees with streams of 1150 and 500 give 1650.
			return EventRecords.Sum(a => a.IncomeStreams.Sum(b => b.GetGrossPay()));
		}
		public decimal GetTax()
		{
			// Tax is the PAYGWAmount of the streams plus the withholding on their termination
			// payments.
			return EventRecords.Sum(a => a.IncomeStreams.Sum(b => b.PAYGWAmount + b.TerminationPayments.Sum(x => x.PayeeTotalETPPAYGWAmount)));
		}

		public bool IsEOFYFinal()
		{
			// Only a record whose indicator equals true marks the event as final.
			return EventRecords.Any(a => a.FinalEventIndicator == true);
		}

		public DateTime GetPeriodStart()
		{
			// Every record must have a start date, because .Value on a missing one throws, and the
			// list must be non-empty for Min to return.
			return EventRecords.Min(a => a.PeriodStartDate.Value);
		}

		public DateTime GetPeriodEnd()
		{
			return EventRecords.Max(a => a.PeriodEndDate.Value);
		}
		public int CorrectEvents(Contractor employer)
		{
			int numCorrected = 0;

			// Each payee record is passed with the same employer to the static fix method.
			foreach (var e in EventRecords)
			{
				Stp2EventPayee.FixMissingATOInfo(e, employer);
			}

			return numCorrected;
		}
		public IEnumerable<IStpPayeeEvent> GetPayees()
		{
			return EventRecords;
		}

		public void AddEmployee(Stp2EventPayee ee)
		{
			// Payees are matched only by PayeePayrollID, so a second payslip for the same id
			// throws instead of being merged.
			var exist = EventRecords.Find(x => x.PayeePayrollID == ee.PayeePayrollID);

			if (exist == null)
			{
				this.EventRecords.Add(ee);
			}
			else
			{
				throw new Exception("this person exists in the list. If you have more than one payslip for a person in the payrun, that could be a problem.");
			}
		}
		public static Stp2EventPayer CopyShallow(Stp2EventPayer s)
		{
			// Copies header fields only: EventRecords starts empty from the constructor, and the
			// child support totals and registered agent fields keep their defaults.
			return new Stp2EventPayer
			{
				OrgABN = s.OrgABN,
				OrgName = s.OrgName,
				BranchID = s.BranchID,
				BMSID = s.BMSID,
				PreviousBMSID = s.PreviousBMSID,
				ProductID = s.ProductID,
				PayrollGroupID = s.PayrollGroupID,
				RunDateTimeStamp = s.RunDateTimeStamp,
				PayUpdateDate = s.PayUpdateDate,
				PayrollTrxID = s.PayrollTrxID,
				IsUpdate = s.IsUpdate,
				IsFullFileReplacement= s.IsFullFileReplacement,
				DeclarationAcceptedBy = s.DeclarationAcceptedBy,
				EmployerPeriodW1 = s.EmployerPeriodW1,
				EmployerPeriodW2 = s.EmployerPeriodW2,
			};
		}
		public static Yummy.Payroll.Stp.Stp2EventPayer CreatePayEvent(string employerABN, string employerName, string branchID, string bmsID, string productID, string payrollGroupID,
			decimal w1PeriodAmount, decimal w2PeriodAmount, decimal childSupportDeductions, decimal childSupportGarnishee, DateTime eventDate, DateTime paymentDate, string payrollTrxID, bool isUpdate,
			bool isFullFileReplacement, bool declarationIsAccepted, string declarationAcceptedBy)

		{		
			return new Stp2EventPayer
			{
				OrgABN = employerABN,
				OrgName = employerName,
				BranchID = branchID,
				BMSID = bmsID,
				ProductID = productID,
				PayrollGroupID = payrollGroupID,
				RunDateTimeStamp = eventDate,
				PayUpdateDate = paymentDate,
				PayrollTrxID = payrollTrxID,
				IsUpdate = isUpdate,
				IsFullFileReplacement = isFullFileReplacement,
				DeclarationAcceptedBy = declarationAcceptedBy,
				EmployerPeriodW1 = w1PeriodAmount,
				EmployerPeriodW2 = w2PeriodAmount,
				ChildSupportTotalDeductionsAmount = childSupportDeductions,
				ChildSupportTotalGarnisheeAmount = childSupportGarnishee,
			};
		}
		public static Yummy.Payroll.Stp.Stp2EventPayer CreatePayEvent(Contractor employer, Yummy.Central.Organisation org,
			decimal w1PeriodAmount, decimal w2PeriodAmount, 
			decimal childSupportDeductions, decimal childSupportGarnishee, 
			DateTime payPeriodEnd, DateTime paymentDate, DateTime runDate, 
			bool isUpdate, bool isReplacement, string acceptedBy)
		{

			// The "#" format writes the ABN as bare digits with no separators, and .Value requires
			// the employer to have an ABN.
			string abn = employer.ABN.Value.ToString("#");
			string busName = employer.BusinessName;
			string branchId = "1";
			string reportingId = employer.GetBmsId(org.Code, paymentDate);
			string productId = "YOUR_PRODUCT_ID";
			string payFrequency = "Weekly";

			string dtString = payPeriodEnd.ToString("yyyyMMdd");

			// For org code C, ABN 111, reporting id R and employer id 7, this gives "C-111-1-R-7-"
			// followed by the period end as yyyyMMdd.
			string payrollTrxId = $"{org.Code}-{abn}-{branchId}-{reportingId}-{employer.Id}-{dtString}";

			if (isUpdate)
			{
				// An update adds a local-time suffix to the minute, so updates of the same period
				// get distinct ids unless two are made within one minute.
				payrollTrxId += $".update{System.DateTime.Now:yyyyMMddHHmm}";
			}

			// runDate becomes RunDateTimeStamp, paymentDate becomes PayUpdateDate, and the
			// declaration is always passed as accepted.
			return Stp2EventPayer.CreatePayEvent(abn, busName, branchId, reportingId, productId, payFrequency, w1PeriodAmount, w2PeriodAmount, childSupportDeductions, childSupportGarnishee,
				runDate, paymentDate, payrollTrxId, isUpdate, isReplacement, true, acceptedBy);
		}

		public static string GetExceptionDetails(Exception ex,
			[CallerMemberName] string callingMethod = "",
			[CallerFilePath] string callingFilePath = "",
			[CallerLineNumber] int callingFileLineNumber = 0)
		{
			string msg = ex.Message;
			string type = ex.GetType().FullName;
			string source = ex.Source;
			string trace = ex.StackTrace;
			string callingTargetMethod = ex.TargetSite.Name;
			string callingTargetMethodClass = ex.TargetSite.ReflectedType.Name;
			string innerMessage = "";
			// Collects up to three levels of inner exception messages joined by "; "; deeper
			// levels are dropped.
			if (ex.InnerException != null)
			{
				innerMessage = ex.InnerException.Message;
				if (ex.InnerException.InnerException != null)
				{
					innerMessage = innerMessage + "; " + ex.InnerException.InnerException.Message;
					if (ex.InnerException.InnerException.InnerException != null)
					{
						innerMessage = innerMessage + "; " + ex.InnerException.InnerException.InnerException.Message;
					}
				}
			}

			// Caller method, line and file come from the compiler-filled attributes of the call
			// site, not from the exception.
			return string.Format("Exception (Method {0} Line {1} File {2}): ({3}) {4} {5} {6} {7} {8} {9}",
				callingMethod, callingFileLineNumber, callingFilePath, msg, type, source, trace, callingTargetMethod, callingTargetMethodClass, innerMessage);


		}
		public static string[] Validate(IStpPayEvent p)
		{
			List<string> issues = new List<string>();

			// BMSID is the only field checked; an empty array means no issues were found.
			if (string.IsNullOrEmpty(p.BMSID))
			{
				issues.Add("BMSId is not set!!");
			}

			return issues.ToArray();
		}
	}

	///<summary>
	/// short utility class with various useful STP methods
	///</summary>
	public class StpUtil
	{
		public static string ToStpCountry(string country)
		{
			// Returns "au" for any input, so AddPayslip always reports the country as "au".
			return "au";
		}

		public static string ToStpState(string state)
		{
			// Null or empty input gives an empty string, and text that Employee.ParseState rejects
			// falls back to "QLD".
			if (string.IsNullOrEmpty(state))
				return "";

			(var good, var stp2State) = Employee.ParseState(state);
			return good ? stp2State : "QLD";
		}
		public static DateTime GetBestDate(IEnumerable<DateTime> dates)
		{
			// Times are dropped and the calendar date seen most often wins; on a tie, the date
			// that first appeared in the input wins, and an empty sequence makes First throw.
			return dates.
				GroupBy(d => d.Date).
				Select(g => new { Date = g.Key, Count = g.Count() }).
				OrderByDescending(a => a.Count).First().Date;

		}
		public static bool AddPayslip(PaygSummary payslip, STPEventViewModel payEvent, ref string errors)
		{
			bool res = true;
			bool addPayslipsObtainingStarters = true;

			if (res)
			{
				var uniqueId = payslip.EmployeeId.ToString();
				var ABN = payEvent.OrgABN;

				decimal YTDgross = payslip.GrossYTD;
				// Tax is reported as a positive value even if the payslip stores it as negative.
				decimal YTDTax = Math.Abs(payslip.TaxYTD);
				decimal YTDSuper = payslip.SuperYTD;
				string firstName = payslip.FirstName;
				string lastName = payslip.LastName;
				string emailaddress = payslip.Email == null ? "" : payslip.Email.Trim();
				bool isWHM = payslip.IsWorkingHoliday;
				// A missing tax file number is sent as an empty string.
				string ATOtfn = payslip.TaxFileNumber.HasValue == true ? payslip.TaxFileNumber.Value.ToString("#") : "";

				var dob = payslip.DateOfBirth;
				var dateAddedToEmployer = (DateTime?)null;
				var employmentTerminationPaymentsSupplementarySuperamounts = (DateTime?)null;
				var unusedLeaveLoading = (string)null;
				var country = StpUtil.ToStpCountry("Australia");
				var state = StpUtil.ToStpState(payslip.AddrHomeState);
				var paymentStart = payslip.PaymentStartDate;
				var paymentEnd = payslip.PaymentEndDate;

				// The same ABN and uniqueId pair keys this call and every amount call after it,
				// and errors are accumulated through the shared ref string.
				payEvent.SingleTouchAddPayEventEmployeePayment(
					ABN,
					uniqueId,
					ATOtfn,
					"",
					lastName,
					firstName,
					"",
					dob,
					dateAddedToEmployer,
					employmentTerminationPaymentsSupplementarySuperamounts,
					payslip.AddrHomeStreet, "", payslip.AddrHomeSuburb, state, payslip.AddrHomePostcode, country,
					emailaddress,
					unusedLeaveLoading,
					paymentStart,
					paymentEnd,
					addPayslipsObtainingStarters,
					ref errors);

				// Exactly one of the two branches runs: ordinary payees send wage amounts, and
				// working holiday makers send them through the separate call.
				if (isWHM == false)
				{
					// Only gross and tax are reported; the remaining amount arguments are passed
					// as zero.
					payEvent.SingleTouchAddPayEventEmployeeWageAmounts(
						ABN,
						uniqueId,
						YTDgross,
						YTDTax,
						0,
						0,
						0,

						0,
						0,
						0, ref errors);
				}

				if (isWHM == true)
				{
					payEvent.SingleTouchAddPayEventEmployeeWorkingHolidayMakerAmounts(
						ABN,
						uniqueId,
						YTDgross,
						YTDTax,
						ref errors);
				}
				// Super is reported for both kinds of payee, with the other two amounts passed as
				// zero.
				payEvent.SingleTouchAddPayEventEmployeeSuperAmounts(
						ABN,
						uniqueId,
						YTDSuper,
						0,
						0,
						 ref errors);
			}
			return res;

		}
	}
}
