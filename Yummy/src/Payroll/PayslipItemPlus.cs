/*
 * Turns payslip lines into cost summaries. ToBasicCosts labels each item from its matching
 * timesheet activity, or else from its payslip item type, then sums the amounts for each label,
 * type, location and division code. ToLocationCosts gives one unsummed location cost per item.
 * Both return a materialized list.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Financial;
using Yummy.Work;

namespace Yummy.Payroll {

public class PayslipItemPlus {

    /// <summary>
    /// The id arguments for the payslip item and employee are non-nullable, so items built here
    /// never have nulls in those nullable properties.
    /// </summary>
    public PayslipItemPlus( int payslipItemId, int payslipId, DateTime workDate, int payslipItemTypeId, int? activityId, string description, decimal? quantity, decimal? rate, decimal amount, int? locationId, int employeeId, int contractorId, int? recruiterId ) {
	PayslipItemId            = payslipItemId;
	PayslipId                = payslipId;
	WorkDate                 = workDate;
	PayslipItemTypeId 	 = payslipItemTypeId;
	ActivityId               = activityId;
	Description  	         = description;
	Quantity                 = quantity;
	Rate                     = rate;
	Amount 		         = amount;
	LocationId               = locationId;
	EmployeeId               = employeeId;
	ContractorId             = contractorId;
	RecruiterId              = recruiterId;
    }

    public int? PayslipItemId {
	get; private set;
    }

    public int? PayslipId {
	get; private set;
    }

    public DateTime WorkDate {
	get; private set;
    }

    public int PayslipItemTypeId {
	get; private set;
    }

    public int? ActivityId {
	get; private set;
    }

    public string Description {
	get; private set;
    }

    public decimal? Quantity {
	get; private set;
    }

    public decimal? Rate {
	get; private set;
    }

    public decimal Amount {
	get; private set;
    }

    public int? LocationId {
	get; private set;
    }

    public int? EmployeeId {
	get; private set;
    }

    public int ContractorId {
	get; private set;
    }

    public int? RecruiterId {
	get; private set;
    }

    // Produce sums of basic costs for each label, PayslipItemTypeID, Location and division code
    // Return: BasicCost => Label, CostTypeId, LocationId, DivisionCode, Cost
    public static IEnumerable<BasicCost> ToBasicCosts( IEnumerable<PayslipItemPlus> pitems, IEnumerable<TimesheetActivity> activities, IEnumerable<PayslipItemType> payslipItemTypes ) {
	var basicCosts = pitems.Select(
	    pi => {
		// Both lookups take the first match. If no activity matches, the label comes from the item
		// type's description, and it stays null when neither matches.
		var label = activities.FirstOrDefault( act => act.Id == pi.ActivityId )?.Description;
		if (label == null) {
		    label = payslipItemTypes.FirstOrDefault( pit => pit.Id == pi.PayslipItemTypeId )?.Description;
		}
		// A missing LocationId becomes 0, so items without a location are summed together under
		// location 0.
		return new BasicCost(	label,
					pi.PayslipItemTypeId,
					pi.LocationId.GetValueOrDefault(),
					activities.FirstOrDefault( act => act.Id == pi.ActivityId)?.DivisionCode,
					pi.Amount );
	    }
	).GroupBy( b => new { b.Label, b.CostTypeId, b.LocationId, b.DivisionCode } )
	    .Select( g => new BasicCost(	g.Key.Label,
					g.Key.CostTypeId,
					g.Key.LocationId,
					g.Key.DivisionCode, 
					g.Sum( a => a.Cost ) ) );
	// The grouped query runs once here, so the linear lookups are not repeated each time the
	// caller enumerates the result.
	return basicCosts.ToList();
			
    }

public static IEnumerable<LocationCost> ToLocationCosts(IEnumerable<PayslipItemPlus> pitems, IEnumerable<TimesheetActivity> activities) {
    var locationCosts = pitems.Select( 
	pi => {
	    // No grouping happens here, so two items with the same activity and location give two
	    // entries. A missing location becomes 0, and a description with no matching activity is
	    // null.
	    return new LocationCost(
		activities.Where( act => act.Id == pi.ActivityId ).Select( act2 => act2.Description ).FirstOrDefault(), 
		pi.LocationId.GetValueOrDefault(),
		pi.Amount
		);
	});
    return locationCosts.ToList();
    }
}
}
