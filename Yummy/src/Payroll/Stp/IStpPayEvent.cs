using System;
using System.Collections.Generic;

namespace Yummy.Payroll.Stp
{
    /// <summary>
    /// Shouldn't be in STP project
    /// </summary>
    public interface IStpPayEvent
    {
        #region Taken from STP Organisation/Employer
        /// <summary>
        /// These identifiers describe the organisation and employer on the single-touch payroll
        /// event.
        /// </summary>
        string ProductID { get; }
        string BMSID { get; }
        string OrgABN { get; }
        string OrgName { get; }
        string BranchID { get; }
        string PayrollTrxID { get; }

        /// <summary>
        /// File replacement.
        /// </summary>
        bool IsFullFileReplacement { get; }

        /// <summary>
        /// Update replacement.
        /// </summary>
        bool IsUpdate { get; }

        /// <summary>
        /// Defaults to zero.
        /// </summary>
        decimal EmployerPeriodW1 { get; }
        /// <summary>
        /// Defaults to zero.
        /// </summary>
        decimal EmployerPeriodW2 { get; }

        /// <summary>
        /// Defaults to "THE ORG".
        /// </summary>
        string DeclarationAcceptedBy { get; set; }

        /// <summary>
        /// Defaults to DateTime.Now
        /// </summary>
        DateTime RunDateTimeStamp { get;  }
        /// <summary>
        /// Defaults to EndDate
        /// </summary>
        DateTime PayUpdateDate { get;  }

        /// <summary>
        /// START EmployerType.getMessageDetail(...
        /// </summary>
        decimal GetGrossPay();
        /// <summary>
        /// GetTax sits next to GetGrossPay as the event-wide total; each payee in GetPayees carries
        /// its own gross and tax.
        /// </summary>
        decimal GetTax();
        #endregion

        /// <summary>
        /// Reports whether this event is the end-of-financial-year finalisation.
        /// </summary>
        bool IsEOFYFinal();

        /// <summary>
        /// GetPeriodStart and GetPeriodEnd bound the pay period that the event reports.
        /// </summary>
        DateTime GetPeriodStart();
        DateTime GetPeriodEnd();
        /// <summary>
        /// Fix events in the BMSID that are erroneous - I'm currently looking to
        /// remove an event if the employer may have considered
        /// </summary>
        /// <param name="employer"></param>
        /// <returns></returns>
        int CorrectEvents(Yummy.Contractors.Contractor employer);

        /// <summary>
        /// END EmployerType.getMessageDetail(...
        /// </summary>
        /// <returns></returns>
        IEnumerable<IStpPayeeEvent> GetPayees();
    }

    /// <summary>
    /// One payee line within a single-touch payroll pay event.
    /// </summary>
    public interface IStpPayeeEvent
    {
        string PayeePayrollID { get; }
        string PayeeFamilyName { get; }
        string PayeeFirstName { get; }

        string PayeeEmail { get; }
        /// <summary>
        /// Nullable: a payee may have no date of birth recorded.
        /// </summary>
        DateTime? PayeeDateOfBirth { get; }
        string PayeeTFN { get; }
        decimal GetGrossPay();
        decimal GetTax();
        /// <summary>
        /// Text form of the payee's tax treatment, sent along with the gross and tax amounts.
        /// </summary>
        string GetTaxTypeDescription();
    }
}
