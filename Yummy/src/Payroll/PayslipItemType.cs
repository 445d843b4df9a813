namespace Yummy.Payroll {
public class PayslipItemType {

    public PayslipItemType( int id, string description, bool archived, bool editable ) {
	Id          = id;
	Description = description;
	Archived    = archived;
	Editable    = editable;
    }

    public int Id {
	get; set;
    }

    public string Description {
	get; set;
    }

    public bool Archived {
	get; set;
    }

    public bool Editable {
	get; set;
    }

    /// <summary>
    /// Pay type ids below 81 count toward ordinary earnings, except Bonus (8); 81 and above do not.
    /// </summary>
    public static bool IsOTE(int itemTypeId) {
	if(itemTypeId < (int)PayslipItemTypes.MinimumNonOTE && itemTypeId != (int)PayslipItemTypes.Bonus) {return true;}
	return false;
    }
}
}
