using Yummy.Payroll.Stp;

namespace Yummy.Payroll
{
    #region C# PayslipItemTypes
    /// <summary>
    /// Must keep up to date with <see cref="STP.PayslipItemTypes"/>
    /// </summary>
    public enum PayslipItemTypes
    {
        #region Wage Payments
        /// <summary>
        /// PAYG payment for work performance based on weekly payroll hours
        ///   Includes OTE allowance:
        ///   Hours from <see cref="KnownFields.PayrollHours"/> (3)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        ///   Links to <see cref="Timesheet"/> :
        ///     Hours of <see cref="KnownFields.HoursClocked"/> (7)
        ///     Rate of <see cref="KnownFields.Rate"/> (14)
        ///     Lunch of <see cref="KnownFields.LunchBreak"/> (13)
        /// </summary>
        HourlyWage = 1,
        /// <summary>
        /// PAYG payment for work performance based on work quantity
        ///   There will be a duration periodFrom / To
        ///   There will be a Contractor
        ///   There will be Hours (worked)
        ///   Links to individual piecework:
        ///     There will be a pieceworkId
        ///     There will be a unit
        ///     There will be quantity
        ///     There will be a rate
        /// </summary>
        PieceRateWage = 2,
        /// <summary>
        /// PAYG payment to bring gross up to Minimum XP wage
        /// Calculation to ensure PieceRateMin reaches minimum wage etc.
        /// </summary>
        PieceRateMinFloor = 3,
        /// <summary>
        /// PAYG payment for salaried employee
        ///   Link to period work for hours
        /// </summary>
        Salary = 5,
        /// <summary>
        /// PAYG payment for time in lieu accrued
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        ///   NOTE: 13/17: if salaried person then likely 0 wages will have leave accrued
        /// </summary>
        ToilAccrued = 6,
        /// <summary>
        /// Gross payment calculated based on flex claim
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        FlexTime = 7,
        /// <summary>
        /// PAYG awarded bonus - don't consider as OTE
        /// </summary>
        Bonus = 8,
        /// <summary>
        /// Award payment for work on a public holiday
        /// </summary>
        PublicHoliday = 11,
        /// <summary>
        /// Award payment for shiftwork between 6pm and üÄÅ
        /// </summary>
        AfternoonShift = 12,
        /// <summary>
        /// Award payment for shiftwork starting at üÄÅ
        /// </summary>
        NightShift = 13,
        /// <summary>
        /// Payment that doesn't fit any of the other 
        /// categories. However I feel I need specific codes 
        /// for piece-rate and hourly based payments.
        /// </summary>
        OtherWage = 20,
        /// <summary>
        /// NOTE: up to 20 is a Gross payment
        /// Any type of gross payment greater than this is just described
        /// for completeness. They all fall within a ATO category
        /// 21 to 40
        /// </summary>
        MaxSTPGross = 20,
        /// <summary>
        /// Paid leave earned by employee based on worked hours
        ///   Available up to 28 days
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        AnnualLeave = 21,
        /// <summary>
        /// Paid leave earned by employee based on worked hours
        ///   Available up to 10 days
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        PersonalLeave = 22,
        /// <summary>
        /// Working overtime paid as TOIL
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        ToilOte = 23,
        /// <summary>
        /// Cash out leave paid at normal hourly rate 
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        AnnualLeaveCashout = 31,
        /// <summary>
        /// Cash out leave paid at normal hourly rate 
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        PersonalLeaveCashout = 32,
        /// <summary>
        /// Cash out leave paid at normal hourly rate 
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        UnpaidLeave = 38,
        /// <summary>
        /// Ordinary weekly amount due to personal duty supervision
        /// </summary>
        AllowanceLeadingHand = 41,
        /// <summary>
        /// Ordinary payment due to getting wet
        /// </summary>
        AllowanceWetWeather = 42, 
        /// <summary>
        /// Ordinary weekly amount due for taking on specific additional responsibility
        /// </summary>
        AllowanceFirstAid = 43,
        /// <summary>
        /// Additional (most likely XP/Rebuilder) payment to a non on going employee to reach min wage
        /// </summary>
        MinimumNonOTE = 81,
        /// <summary>
        /// ATO description: Non-superannuation payment
        /// </summary>
        NonSuperPayment = 91,
        /// <summary>
        /// Payment for working overtime
        ///   Quantity of <see cref="KnownCalcs.Hour"/> (1)
        ///   Rate of <see cref="KnownFields.Rate"/> (14)
        /// </summary>
        OvertimeWage = 92,
        /// <summary>
        /// Cash out for time off taken as overtime
        /// </summary>
        ToilOvertimeCashout = 93, 
        /// <summary>
        /// Regular payment based on Enterprise Agreement
        /// Paid in remote areas (rates are substantially below standard award)
        /// </summary>
        PaidLeaveUnused = 94,
        /// <summary>
        /// Paid leave taken due to Worker's Compensation leave
        /// (Injury caused by workplace accident)
        /// </summary>
        PaidLeaveWorkerComp = 95,
        /// <summary>
        /// Paid maternity, paternity and other parental leave in the workplace
        /// </summary>
        PaidLeaveParental = 96,
        /// <summary>
        /// Ancillary payment not Stp Taxable (SDSB)
        /// </summary>
        PaidLeaveAncillary = 97,
        /// <summary>
        /// Additional payment to annual leave 
        /// </summary>
        AnnualLeaveLoading = 98,
        /// <summary>
        /// Last Gross type payment
        /// </summary>
        MaxGross = 99,
        #endregion
        #region Tax Payments
        /// <summary>
        /// PAYG Tax paid to the ATO
        /// </summary>
        Tax = 100,
        #endregion
        #region Superannuation
        /// <summary>
        /// Pre 1/7/2013, Employer must pay Super guarantee percentage and potentially extra to a regulated fund
        ///   NOTE: These calculations should be run outside payrun, same as Tax
        /// </summary>
        SuperOld = 101,
        /// <summary>
        /// Mandatory wage garnishing for a child of the employee
        /// </summary>
        ChildSupportOld = 102,
        /// <summary>
        /// Repayment of <see cref="AmountOwing"/> by performing a <see cref="WeeklyRepayment"/>
        /// </summary>
        LoanOld = 103,
        /// <summary>
        /// Super guarantee (SG) amount (12% for FY 2022-23) 
        /// </summary>
        SuperGuarantee = 120,
        /// <summary>
        /// Super Sacrifice is an Employee's discretionary increase in Super from Post Tax Pay 
        /// </summary>
        SuperSalarySacrifice = 121,
        /// <summary>
        /// Promised
        /// </summary>
        SuperEmployerContribution = 122,
        #endregion
        #region Employee allowances
        /// <summary>
        /// AllowanceDeductableNonOTEMin is the same value as AllowanceCar (141), so both names
        /// share one enum value; ToString and parsing return a single name for 141, and switch
        /// statements cannot list both as separate cases.
        /// </summary>
        AllowanceDeductableNonOTEMin= 141, 
        AllowanceCar = 141,
        AllowanceLaundry = 142, 
        AllowanceMeals = 143,
        AllowanceTools = 144,
        AllowanceQualification = 145, 
        AllowanceAwardTransport = 146, 
        AllowanceTravel = 147, 
        AllowanceOtherGeneral = 151, 
        AllowanceOtherHomeOffice = 152, 
        AllowanceOtherNonDeductible = 153, 
        AllowanceOtherTransport = 154, 
        AllowanceOtherUniform = 155, 
        AllowanceOtherPrivateVehicle = 156, 
        /// <summary>
        /// AllowanceDeductableNonOTEMax equals AllowanceOtherPrivateVehicle (156), closing the
        /// 141..156 range; a new allowance above 156 falls outside this range unless the bound
        /// moves too.
        /// </summary>
        AllowanceDeductableNonOTEMax = 156, 
        /// <summary>
        /// Last allowance type
        /// </summary>
        AllowanceMax = 199,

        #endregion
        #region Others (Non Deductables)
        /// <summary>
        /// Bonus "takes" of Performance bonds
        /// </summary>
        Bond = 200,

        /// <summary>
        /// Values 200 to 219 hold the non-deductible items; Rent, KeyDeposit and GearDeposit leave
        /// gaps, so a code that checks ranges must not rely on consecutive numbers.
        /// </summary>
        Rent = 202,
        KeyDeposit = 210,
        GearDeposit = 212,
        #endregion
        #region Deductions
        /// <summary>
        /// Deduction (220) lies below DeductionUserMin (230), so a check for 230..279 does not
        /// count it, while DeductionOld (240) does fall inside that range.
        /// </summary>
        Deduction = 220, // Generic user deduction
        DeductionOld = 240, // Generic user deduction

        /// <summary>
        /// User deductions run from 230 to 279 inclusive; ChildSupportDeduction starts at 280, just
        /// past this range.
        /// </summary>
        DeductionUserMin = 230, // Generic user deduction
        DeductionUserMax = 279, // Generic user deduction

        ChildSupportDeduction = 280,
        ChildSupportGarnishee = 281,
        /// <summary>
        /// Misc (299) closes the deduction block, and ExpenseReimbursement (300) follows it.
        /// </summary>
        Misc = 299, // Generic user deduction
        #endregion

        ExpenseReimbursement = 300,

        /// <summary>
        /// MaxPayId (999) is the largest defined value; every other member is below it.
        /// </summary>
        MaxPayId = 999,

        #region Names the pay totals (IPayCosts) use
        AllowanceTaxLinked = MinimumNonOTE,
        AllowanceFirst = AllowanceCar,
        AllowanceLast = AllowanceMax,
        DeductionFirst = Deduction,
        DeductionLast = DeductionUserMax,
        FirstStructural = Bond,
        LastStructural = Misc,
        OvertimeHalf = OvertimeWage,
        OvertimeDouble = OvertimeWage,
        // STP paid leave types: O (leave taken), C (cash out), W, U, P, A
        AnnualLeaveAccrued = AnnualLeave,
        PersonalLeaveAccrued = PersonalLeave,
        AnnualLeaveTaken = AnnualLeaveCashout,
        PersonalLeaveTaken = PersonalLeaveCashout,
        LongServiceLeaveTaken = PaidLeaveWorkerComp,
        UnpaidLeaveTaken = PaidLeaveUnused,
        ParentalLeaveTaken = PaidLeaveParental,
        ParentalLeavePartialTaken = PaidLeaveAncillary,
        SuperPayable = SuperOld,
        PAYGWitholding = Tax,
        ChildSupport = ChildSupportOld,
        // Cost types of the business cost reports (chart of accounts codes)
        GST = 1010,
        Commission = 1051,
        Workcover = 1052,
        PayrollTax = 1053,
        #endregion
    }
    #endregion
}
