/*
 * Turns a tray history record into display values by resolving its employee, block, location and
 * cultivar from the lookup lists passed in. The location and the fruit type depend on the block
 * being found, and the fruit type also depends on its cultivar. A missing link at any step falls
 * back to an "Unknown" text. InfoString then joins the resolved values into one line.
 */
using System;
using System.Linq;
using Yummy.Picking;
using Yummy.Types;
using System.Collections.Generic;
using Yummy.Agronomy;
using Yummy.Employees;
using Yummy.List;

namespace GalviVan.Picking
{
	public class TrayHistoryVM : BindableBase
	{
		public TrayHistoryVM(TrayHistory tray, IEnumerable<Block> blocks, IEnumerable<Location> locations, IEnumerable<Yummy.Picking.TrayDefinition> definitions, IEnumerable<Cultivar> cultivars, IEnumerable<EmployeeSummary> employees)
		{
			this.EmployeeId = tray.EmployeeId;
			// EmployeeId is kept even when no name matches, so InfoString still shows the id next
			// to "Unknown".
			this.EmployeeName = employees.FirstOrDefault((EmployeeSummary a) => a.EmployeeId == tray.EmployeeId)?.DisplayName ?? "Unknown";
			this.Block = blocks.FirstOrDefault((Block a) => a.BlockId == tray.BlockId);
			if(this.Block != null)
			{
				// The location is looked up through the block's LocationId, so it can only be
				// resolved once the block has been found.
				this.LocationName = locations.FirstOrDefault((Location a) => a.Id == this.Block.LocationId)?.LocationName ?? "Unknown location";
				Cultivar cultivar = cultivars.FirstOrDefault((Cultivar a) => a.CultivarGuid == Block.CultivarGuid);
				if(cultivar != null)
				{
					// The definition is chosen from the tray number together with the cultivar's
					// division code.
					Yummy.Picking.TrayDefinition definition = Yummy.Picking.TrayDefinition.GetDefinition(tray.TrayNumber, cultivar.DivisionCode, definitions);
					this.FruitType = definition.PayslipDesc;
				}
				else
				{
					this.FruitType = "Unknown";
				}
			}
			else
			{
				this.LocationName = "Unknown location";
				this.FruitType = "Unknown";
			}
			this.WeighedAt = tray.WeighedAt;
		}

		public int EmployeeId { get; private set; }
		public string EmployeeName { get; private set; }
		public Block Block { get; private set; }
		public string LocationName {get; private set;}
		public DateTime WeighedAt {get; private set;}
		public string FruitType { get; private set; }
		/// <summary>
		/// A tray whose employee and block are both unmatched reads "&lt;time&gt; by 17 : Unknown
		/// at Unknown location : Unknown".
		/// </summary>
		public string InfoString => $"{this.WeighedAt.ToString("dd MMM HH:mm")} by {this.EmployeeId} : {this.EmployeeName} at {this.LocationName} : {this.FruitType}";
	}
}
