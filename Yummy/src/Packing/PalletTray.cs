/*
 * Defines one tray line of a pallet and its settable transfer form. After construction, PalletTray
 * changes only through Apply, which sets a price on listed trays; it computes its line price and
 * face-value weight on demand. PalletTrayDto copies the tray fields and converts to a PalletTray
 * only when it has both a cultivar and a punnet type. It is built from a PalletTray using the
 * punnet type list to fill in the punnet count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Sales;

namespace Yummy.Packing;

public class PalletTray
{
    public PalletTray(int? id, Guid guid, int punnetTypeId, Guid cultivarId, string size, string grade, int trayCount, decimal? trayPrice, decimal? innerCount)
    {
        this.Id = id;
        this.Guid = guid;
        this.PunnetTypeId = punnetTypeId;
        this.CultivarId = cultivarId;
        this.Size = size;
        this.Grade = grade;
        this.TrayCount = trayCount;
        this.TrayPrice = trayPrice;
        this.InnerCount = innerCount;
    }

    public int? Id { get; private set; }
    public Guid Guid { get; private set; }
    public int PunnetTypeId { get; private set; }
    public Guid CultivarId { get; private set; }
    public string Size { get; private set; }
    public string Grade { get; private set; }
    public int TrayCount { get; private set; }
    public decimal? TrayPrice { get; private set; }
    public decimal? InnerCount { get; private set; }
    /// <summary>
    /// Returns null when no price is set; otherwise returns the price times the tray count, so 2.50
    /// per tray over 4 trays gives 10.00.
    /// </summary>
    public decimal? GetLinePrice()
    {
        var p =  this.TrayPrice;
        decimal  ct = this.TrayCount;
        return p == null ? null : p * ct;
    }

    /// <summary>
    /// Finds the punnet type by id and returns 0 when none matches, so an unknown type adds nothing
    /// to a pallet total. Otherwise it returns trays × punnets per tray × weight / 1000; for
    /// example, 10 × 12 × 250 / 1000 = 30.
    /// </summary>
    public double CalculateWeightFaceValueKgs(IEnumerable<PunnetType> allPunnets)
    {
        
        var a = allPunnets.FirstOrDefault(a => a.PunnetTypeId == this.PunnetTypeId);
        if (a == null)
        {
            return 0.0d;
        }
        return this.TrayCount * a.DefaultTrayCount * a.Weight / 1000.0d;
    }

    /// <summary>
    /// Only trays whose Guid is in the event's list take the new price; all other trays keep
    /// theirs.
    /// </summary>
    public void Apply(SaleTraysPricedEvent message)
    {
        if (message.PalletTrayGuids.Contains(this.Guid))
        {
            this.TrayPrice = message.TrayPrice;
        }
    }
}



public class PalletTrayDto
{
    public int? Id { get; set; }
    public Guid Guid { get; set; }
    
    public Guid PalletGuid { get; set; }
    
    public int? PalletId { get; set; }    
    public int TrayCount { get; set; }
    public int PunnetCount { get; set; }
    public int? PunnetTypeId { get; set; }
    public Guid? CultivarId { get; set; }
    public string Size { get; set; }
    public string Grade { get; set; }
    public decimal? TrayPrice { get; set; }        
    public int? GrowerId { get; set; }
    public DateTimeOffset? ModifiedAt { get; set; }

    /// <summary>
    /// Copies content fields only; Id, Guid, PalletGuid, PalletId and ModifiedAt keep their current
    /// values.
    /// </summary>
    public void Update(PalletTrayDto tray)
    {
        this.TrayCount = tray.TrayCount;
        this.PunnetCount = tray.PunnetCount;
        this.PunnetTypeId = tray.PunnetTypeId;
        this.CultivarId = tray.CultivarId;
        this.Size = tray.Size;
        this.Grade = tray.Grade;
        this.TrayPrice = tray.TrayPrice;
        this.GrowerId = tray.GrowerId;
    }

    /// <summary>
    /// Returns null instead of throwing when the cultivar or punnet type is missing, so callers
    /// must filter the result. PunnetCount becomes the tray's inner count.
    /// </summary>
    public static PalletTray ToPalletTray(PalletTrayDto dto)
    {       
       if (dto.CultivarId == null || dto.PunnetTypeId == null)
       {
           return null;
       }
       return new PalletTray(dto.Id, dto.Guid, dto.PunnetTypeId.Value, dto.CultivarId.Value, 
           dto.Size, dto.Grade, dto.TrayCount, dto.TrayPrice, dto.PunnetCount);
    }


    /// <summary>
    /// Throws when the tray's punnet type is not in ptypes. PunnetCount is the tray's inner count
    /// truncated to an int, so 12.0 gives 12; when the inner count is null, it falls back to the
    /// punnet type's default tray count.
    /// </summary>
    public static PalletTrayDto FromPalletTray(PalletTray tray, Pallet pallet,PunnetType[] ptypes, int? growerId)
    {
        if (tray == null)
        {
            throw new ArgumentNullException("tray");
        }

        if (pallet == null)
        {
            throw new ArgumentNullException("pallet");
        }
      
      if (ptypes == null) {
          throw new ArgumentNullException("ptypes");
      }

      var p = ptypes.FirstOrDefault(a => a.PunnetTypeId == tray.PunnetTypeId);
      if (p == null)
      {
          throw new Exception($"punnet type id = {tray.PunnetTypeId} not found");
      }
      return new PalletTrayDto
      {
          Id = tray.Id,
          Guid = tray.Guid,
          PalletGuid = pallet.PalletGuid,
          PalletId = pallet.GrowerPalletId,
          TrayCount = tray.TrayCount,
          PunnetCount = (int?)tray.InnerCount ?? p.DefaultTrayCount,
          PunnetTypeId = tray.PunnetTypeId,
          CultivarId = tray.CultivarId,
          Size = tray.Size,
          Grade = tray.Grade,
          TrayPrice = tray.TrayPrice,
          GrowerId = growerId,
          ModifiedAt = null,
      };
    }
}
