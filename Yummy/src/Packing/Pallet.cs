/*
 * Holds the pallet model and two ways to convert it. Pallet is a mostly read-only state object.
 * Its sale, shipping, tray and packed-time fields change only through its Apply overloads, and
 * each overload folds one enveloped event into the current state. PalletDto is a settable transfer
 * shape: it builds shed-floor pallets by grouping packing trays, and it converts to and from
 * Pallet, handing tray conversion to PalletTrayDto. PalletProto is a second settable mirror of
 * Pallet that copies every field both ways, including the grower code that the DTO route drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Sales;
using Yummy.Types;

namespace Yummy.Packing;

public class Pallet
{
    /// <summary>
    /// Stores each argument without checks; the trays array is kept by reference, not copied.
    /// </summary>
    public Pallet(int? centralNumber, int? growerPalletId, Guid palletGuid,
        DateTimeOffset packedAt, string stationName, string creator, 
        int? saleId, Guid? saleGuid, string growerCode, DateTime estimatedDeliveryDate, 
        DateTimeOffset? dateShipped, DateTimeOffset? dateReceived, 
        DateTimeOffset? dateContentsConfirmed, 
        string notes, PalletTray[] trays)
    {
        this.centralNumber = centralNumber;
        this.growerPalletId = growerPalletId;
        this.palletGuid = palletGuid;
        this.packedAt = packedAt;
        this.stationName = stationName;
        this.creator = creator;
        this.saleId = saleId;
        this.saleGuid = saleGuid;
        this.growerCode = growerCode;
        this.estimatedDeliveryDate = estimatedDeliveryDate;
        this.dateShipped = dateShipped;
        this.dateReceived = dateReceived;
        this.dateContentsConfirmed = dateContentsConfirmed;
        this.notes = notes;
        this.trays = trays;
    }
    
    private int? centralNumber; //this number is the central office central number
    public int? CentralNumber => this.centralNumber;
    
    private int? growerPalletId; //this Id is the id in each farm's sqlite MS3 file for this pallet
    public int? GrowerPalletId => this.growerPalletId;
    
    private Guid palletGuid;
    public Guid PalletGuid => this.palletGuid;
    
    private DateTimeOffset packedAt;
    public DateTimeOffset PackedAt => this.packedAt;
    
    private readonly string stationName;
    public string StationName => this.stationName;
    
    private string creator;
    public string Creator => this.creator;
    
    private int? saleId;
    public int? SaleId => this.saleId;
    
    private Guid? saleGuid;
    public Guid? SaleGuid => this.saleGuid;
    
    private readonly string growerCode;
    public string GrowerCode => this.growerCode;
    
    private DateTime estimatedDeliveryDate;
    public DateTime EstimatedDeliveryDate => this.estimatedDeliveryDate;
    
    private DateTimeOffset? dateShipped;
    public DateTimeOffset? DateShipped => this.dateShipped;
    
    private DateTimeOffset? dateReceived;
    public DateTimeOffset? DateReceived => this.dateReceived;
    
    private DateTimeOffset? dateContentsConfirmed;
    public DateTimeOffset? DateContentsConfirmed => this.dateContentsConfirmed;
    
    private string notes;
    public string Notes => this.notes;
    
    private PalletTray[] trays;
    public PalletTray[] Trays => this.trays;

    /// <summary>
    /// Picks the first identifier the pallet has: the central number, then the grower pallet id,
    /// then a short form of the Guid.
    /// </summary>
    public string DisplayNumber
    {
        get
        {
            
            // For example, central number 1234 gives "1234", whatever the other ids are.
            if (this.centralNumber.HasValue) {return this.centralNumber.ToString();}
            
            // For example, grower pallet id 57 with no central number gives "57-access".
            if (this.growerPalletId.HasValue) {return this.growerPalletId.ToString() + "-access";}

            // Format "N" writes the Guid as 32 hex digits without hyphens, and the range keeps the
            // first six of them.
            return this.palletGuid.ToString("N")[..6];
        }
    }
        
    /// <summary>
    /// Sums each tray's weight. A tray whose punnet type is missing from allPunnets adds 0, and a
    /// pallet with no trays gives 0.
    /// </summary>
    public double CalculateWeightFaceValueKgs(IEnumerable<PunnetType> allPunnets)
    {
        return this.trays.Sum(a => a.CalculateWeightFaceValueKgs(allPunnets));
    }

    /// <summary>
    /// The shipping event sets only the ship date; the received and confirmed dates are left as
    /// they were.
    /// </summary>
    public void Apply(IEnvelope<SaleShippedEvent> e)
    {
        this.dateShipped = e.TBody.DateShipped;
    }
    public void Apply(IEnvelope<PalletFixedEvent> e)
    {
        // The fix's tray array replaces the current trays wholesale rather than merging with them.
        this.trays = e.TBody.Trays;
        // A fix carries a packed time only when the date was corrected.
        if (e.TBody.PackedAt.HasValue) this.packedAt = e.TBody.PackedAt.Value;
    }
    
    /// <summary>
    /// Links the pallet to the event's sale, overwriting any earlier sale link without checking it.
    /// </summary>
    public void Apply(IEnvelope<PalletAddedToSaleEvent> e)
    {
        this.saleGuid = e.TBody.SaleGuid;
        this.saleId = e.TBody.GrowerSaleId == null ? null : e.TBody.GrowerSaleId;
    }
    
    public void Apply(IEnvelope<PalletRemovedFromSaleEvent> e)
    {
        // A removal that names a different sale Guid leaves the current link in place, so removal
        // from a sale the pallet has since left does not clear its newer link.
        if (e.TBody.SaleGuid == this.saleGuid) //don't trust sale Id here
        {
            this.saleGuid = null;
            this.saleId = null;
        }
    }
    
    public void Apply(IEnvelope<SaleDeletedEvent> e)
    {
        // && binds tighter than ||, so this matches when the event's sale Guid is non-null and
        // equal to the pallet's, or when the sale ids are equal whatever the Guid.
        if (e.TBody.SaleGuid != null
            && e.TBody.SaleGuid == this.saleGuid
            || e.TBody.SaleId == this.saleId)
        {
            this.saleGuid = null;
            this.saleId = null;
        }
    }
}

/// <summary>
/// Settable transfer form of a pallet. Unlike Pallet, it carries a grower id, modification time,
/// fake flag, line number and customer id, and its trays are PalletTrayDto rows.
/// </summary>
public class PalletDto
{
    public int? CentralNumber { get; set; }//our pallet id
    public int? PalletId { get; set; } //grower sqite id.
    public Guid PalletGuid { get; set; }
    public DateTimeOffset PackedAt { get; set; }
    public DateTimeOffset? ModifiedAt { get; set; }
    public string StationName { get; set; }
    public string Creator { get; set; }
    public int? SaleId { get; set; }
    public Guid? SaleGuid { get; set; }
    public int? GrowerId { get; set; } 
    public DateTime? EstimatedDeliveryDate { get; set; }
    public DateTimeOffset? DateShipped { get; set; }
    public DateTimeOffset? DateReceived { get; set; }
    public DateTimeOffset? DateContentsConfirmed { get; set; }
    public string Notes { get; set; }
    public List<PalletTrayDto> Trays { get; set; }
    public bool IsFake { get; set; }
    public int? LineNumber { get; set; }
    public int? CustomerId  { get; set; }

    /// <summary>
    /// Overwrites this DTO from a Pallet. It throws when the pallet has a grower pallet id that
    /// differs from this DTO's PalletId. IsFake, LineNumber, CustomerId and ModifiedAt keep their
    /// current values.
    /// </summary>
    public void Update(Pallet p, PunnetType[] ptypes, int? growerId)
    {
        if (p.GrowerPalletId.HasValue) //make sure pallet ids match
        {
            if (p.GrowerPalletId.Value != this.PalletId.Value)
            {
                throw new Exception("Pallet Id problem");
            }
        }
        this.CentralNumber = p.CentralNumber;
        this.PalletId = p.GrowerPalletId;
        this.PalletGuid = p.PalletGuid;        
        this.PackedAt = p.PackedAt;
        this.StationName = p.StationName;
        this.Creator = p.Creator;
        this.SaleId = p.SaleId;
        this.SaleGuid = p.SaleGuid;
        this.GrowerId = growerId;
        this.EstimatedDeliveryDate = p.EstimatedDeliveryDate;
        this.DateShipped = p.DateShipped;
        this.DateReceived = p.DateReceived;
        this.DateContentsConfirmed = p.DateContentsConfirmed;
        this.Notes = p.Notes;
        // Trays are rebuilt from the pallet instead of being matched to existing rows, and each
        // tray conversion throws if its punnet type is not in ptypes.
        this.Trays = p.Trays.Select(a => PalletTrayDto.FromPalletTray(a, p, ptypes, growerId)).ToList();
    }

    /// <summary>
    /// Collapses individual packing trays into one tray row per punnet type, grade and cultivar.
    /// For example, three trays of cultivar X and two of cultivar Y, with the same punnet and
    /// grade, give two rows with TrayCount 3 and 2.
    /// </summary>
    public static List<PalletTrayDto> GroupTrays(PackingTrayDto[] packingTrays, Guid palletGuid,
        List<FruitGrade> grades, List<PunnetType> punnets)
    {
        // Each row gets a new Guid, so calling this twice yields different row ids. First throws
        // InvalidOperationException if a grading or punnet id has no entry in its list.
        // PunnetCount is the punnet type's default, not a count taken from the trays.
        return packingTrays.GroupBy(t => (t.PunnetTypeId,t.GradingId,t.CultivarId))
            .Select(g => new PalletTrayDto
            {
                Guid = Guid.NewGuid(),
                PalletGuid = palletGuid,
                CultivarId = g.Key.CultivarId,
                Grade = grades.First(a => a.Id == g.Key.GradingId).Description,
                PunnetTypeId = g.Key.PunnetTypeId,
                TrayCount = g.Count(),
                PunnetCount = punnets.First(a => a.PunnetTypeId == g.Key.PunnetTypeId).DefaultTrayCount,
            }).ToList();
    }
    
    /// <summary>
    /// Creates a pallet just built at a packing station. It is stamped with the current local time
    /// and has no central number, grower pallet id or sale yet.
    /// </summary>
    public static PalletDto CreateOnShedFloor(Guid guid, string stationName,PackingTrayDto[] packingTrays, List<FruitGrade> fruitGrades, List<PunnetType> punnetTypes)
    {
        return new PalletDto
        {
            PalletGuid = guid,
            Trays = PalletDto.GroupTrays(packingTrays,guid,fruitGrades,punnetTypes),
            PackedAt = DateTimeOffset.Now,
            StationName = stationName,
            IsFake = false
        };
    }
    
    public static Pallet ToPallet(PalletDto dto) //to be used in Dispatched and central
    {
        // ToPalletTray returns null for a tray with no cultivar or no punnet type, and such trays
        // are filtered out when the array is passed below.
        var trays = dto.Trays.Select(a => PalletTrayDto.ToPalletTray(a)).ToArray(); //we can allow null trays
        // The grower code is passed as null on this route. A missing estimated delivery date falls
        // back to the date part of PackedAt, with the time set to midnight.
        return new Pallet(
            dto.CentralNumber,
            dto.PalletId,
            dto.PalletGuid,
            dto.PackedAt,
            dto.StationName,
            dto.Creator,
            dto.SaleId,
            dto.SaleGuid,
            null,
            dto.EstimatedDeliveryDate ?? dto.PackedAt.Date,
            dto.DateShipped,
            dto.DateReceived,
            dto.DateContentsConfirmed,
            dto.Notes,
            trays.Where(a => a != null).ToArray());
    }

    /// <summary>
    /// Builds a new DTO from a Pallet after checking the arguments; IsFake stays false, and
    /// LineNumber, CustomerId and ModifiedAt stay null.
    /// </summary>
    public static PalletDto FromPallet(Pallet p, PunnetType[] ptypes, int? growerId)
    {
        if (p == null)
        {
            throw new ArgumentNullException("p");
        }

        if (ptypes == null)
        {
            throw new ArgumentNullException("ptypes");
        }

        // An empty list is rejected up front even for a pallet with no trays, since every tray
        // conversion must find its punnet type in it.
        if (ptypes.Length == 0)
        {
            throw new ArgumentException("punnet types is empty");
        }
        return new PalletDto
        {
            CentralNumber = p.CentralNumber,
            PalletId = p.GrowerPalletId,
            PalletGuid = p.PalletGuid,        
            PackedAt = p.PackedAt,
            StationName = p.StationName,
            Creator = p.Creator,
            SaleId = p.SaleId,
            SaleGuid = p.SaleGuid,
            GrowerId = growerId,
            EstimatedDeliveryDate = p.EstimatedDeliveryDate,
            DateShipped = p.DateShipped,
            DateReceived = p.DateReceived,
            DateContentsConfirmed = p.DateContentsConfirmed,
            Notes = p.Notes,
            Trays = p.Trays.Select(a => PalletTrayDto.FromPalletTray(a, p, ptypes, growerId)).ToList()
        };
    }
    
}

/// <summary>
/// this class does not support the ProjectionsBase Stream poco approach
/// </summary>
public class PalletProto
{
    /// <summary>
    /// Copies the arguments as given, except that null trays become an empty array, so Trays is
    /// never null after construction.
    /// </summary>
    public PalletProto(int? centralNumber, int? growerPalletId, Guid palletGuid, DateTimeOffset packedAt, string stationName, string creator, int? saleId, Guid? saleGuid, string growerCode, DateTime estimatedDeliveryDate, DateTimeOffset? dateShipped, DateTimeOffset? dateReceived, DateTimeOffset? dateContentsConfirmed, string notes, PalletTray[] trays)
    {
        this.CentralNumber = centralNumber;
        this.GrowerPalletId = growerPalletId;
        this.PalletGuid = palletGuid;
        this.PackedAt = packedAt;
        this.StationName = stationName;
        this.Creator = creator;
        this.SaleId = saleId;
        this.SaleGuid = saleGuid;
        this.GrowerCode = growerCode;
        this.EstimatedDeliveryDate = estimatedDeliveryDate;
        this.DateShipped = dateShipped;
        this.DateReceived = dateReceived;
        this.DateContentsConfirmed = dateContentsConfirmed;
        this.Notes = notes;
        this.Trays = trays ?? [];
    }

    public int? CentralNumber { get; private set; }
    public int? GrowerPalletId { get; private set; }
    public Guid PalletGuid { get; private set; }
    public DateTimeOffset PackedAt { get; private set; }
    public string StationName { get; private set; }
    public string Creator { get; private set; }
    public int? SaleId { get; private set; }
    public Guid? SaleGuid { get; private set; }
    public string GrowerCode { get; private set; }
    public DateTime EstimatedDeliveryDate { get; private set; }
    public DateTimeOffset? DateShipped { get; private set; }
    public DateTimeOffset? DateReceived { get; private set; }
    public DateTimeOffset? DateContentsConfirmed { get; private set; }
    public string Notes { get; private set; }
    public PalletTray[] Trays { get; private set; }

    /// <summary>
    /// Copies every field into a new Pallet, including GrowerCode, which the PalletDto route leaves
    /// null; the Trays array is passed on as the same reference.
    /// </summary>
    public static Pallet ToPallet(PalletProto pro)
    {
        return new Pallet(
            pro.CentralNumber,
            pro.GrowerPalletId,
            pro.PalletGuid,
            pro.PackedAt,
            pro.StationName,
            pro.Creator,
            pro.SaleId,
            pro.SaleGuid,
            pro.GrowerCode,
            pro.EstimatedDeliveryDate,
            pro.DateShipped,
            pro.DateReceived,
            pro.DateContentsConfirmed,
            pro.Notes,
            pro.Trays);
    }

    /// <summary>
    /// The reverse copy. A pallet with null trays comes back with an empty array, so a round trip
    /// through this class does not always reproduce the pallet exactly.
    /// </summary>
    public static PalletProto FromPallet(Pallet p)
    {
        return new PalletProto(
            p.CentralNumber,
            p.GrowerPalletId,
            p.PalletGuid,
            p.PackedAt,
            p.StationName,
            p.Creator,
            p.SaleId,
            p.SaleGuid,
            p.GrowerCode,
            p.EstimatedDeliveryDate,
            p.DateShipped,
            p.DateReceived,
            p.DateContentsConfirmed,
            p.Notes,
            p.Trays);
    }
}
