/*
 * Positional record holding OrgCode, Name, PayslipCount and a sequence of LocationItemDisplayVM
 * entries.
 */
using System.Collections.Generic;
using Yummy.List;
using ZensaRix.Setup;

namespace ZensaRix.Payroll;

public record WorkHostVM(string OrgCode, string Name, int PayslipCount, IEnumerable<LocationItemDisplayVM> Locations)
{
}
