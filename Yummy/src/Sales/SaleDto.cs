/*
 * Gives a Sale a flat shape with public settable properties and converts between the two. FromSale
 * builds a new dto, Update refreshes an existing dto from the Sale with the same id, and ToSale
 * and MakeSomeRealSales rebuild Sale objects, adding the grower code that the dto does not carry.
 * Pallets go through PalletDto in both directions, and the outward way needs punnet types and a
 * grower id. Charges and payments are carried as the same objects in new lists.
 */
using Yummy.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Yummy.Packing;
using Yummy.List;

namespace Yummy.Sales
{
  public class SaleDto
  {
    public int SaleId { get; set; }
    public Guid? SaleGuid { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset ModifiedAt { get; set; }

    public string Creator { get; set; }
    public string Modifier { get; set; }

    public int SaleTypeId { get; set; }
    public int CustomerId { get; set; }

    public string PurchaseOrder { get; set; }

    public DateTime SaleDate { get; set; }
    public DateTimeOffset? DatePosted { get; set; }
    public string ConsignmentReference { get; set; }

    public List<PalletDto> Pallets { get; set; }
    public string Comment { get; set; }

    public DateTime? DeliveryDate { get; set; }

    public DateTimeOffset? DateShipped { get; set; }
    public DateTimeOffset? DateReceived { get; set; }

    public string ContentMismatch { get; set; }
    public bool? EmailSent { get; set; }
    public List<SaleCharge> Charges { get; set; }

    public DateTimeOffset? DateFinalised { get; set; }

    public DateTimeOffset? DatePaid { get; set; }
    public decimal? SaleAmount { get; set; }
    public List<SalePayment> Payments { get; set; }
    public int? DeliverToCustomer { get; set; }

    #region Update
    public void Update(Sale s, PunnetType[] ptypes, int? growerId)
    {
      // Refuses to refresh from a different sale: the incoming GrowerSaleId must equal this dto's
      // SaleId, so the assignment below only rewrites the same value.
      if( s.GrowerSaleId != SaleId) { throw new Exception("Sale Id problem"); }
      SaleId = s.GrowerSaleId;
      SaleGuid = s.SaleGuid;
      CreatedAt = s.CreatedAt;
      ModifiedAt = s.ModifiedAt;
      Creator = s.Creator;
      Modifier = s.Modifier;
      SaleTypeId = s.SaleTypeId;
      CustomerId = s.CustomerId;
      PurchaseOrder = s.PurchaseOrder;
      SaleDate = s.SaleDate;
      DatePosted = s.DatePosted;
      ConsignmentReference = s.ConsignmentReference;
      Pallets = s.Pallets.Select(a => PalletDto.FromPallet(a, ptypes, growerId)).ToList();
      Comment = s.Comment;
      DeliveryDate = s.DeliveryDate;
      DateShipped = s.DateShipped;
      DateReceived = s.DateReceived;
      ContentMismatch = s.ContentMismatch;
      EmailSent = s.EmailSent;
      DateFinalised = s.DateFinalised;
      DatePaid = s.DatePaid;

      SaleAmount = s.SaleAmount;
      // New lists are built so later edits to these lists do not reach the sale's collections,
      // though the charge and payment objects themselves are shared.
      Charges = new List<SaleCharge>(s.Charges);
      Payments = new List<SalePayment>(s.Payments);
      DeliverToCustomer = s.DeliverToCustomer;
    }
    #endregion Update


    #region ToSale
    public static Sale ToSale(SaleDto dto, string growerCode)
    {
      // Null collections become empty arrays, so the Sale receives arrays even when the dto has
      // missing lists.
      var pallets = dto.Pallets == null ? new Pallet[] { } : dto.Pallets.Select( a => PalletDto.ToPallet(a)).ToArray() ;
      var charges = dto.Charges == null ? new SaleCharge[] { } : dto.Charges.ToArray();
      var payments = dto.Payments == null ? new SalePayment[] { } : dto.Payments.ToArray();
      // Arguments are positional and must stay in the order of Sale's constructor; a dto with no
      // DeliveryDate takes its SaleDate as the delivery date.
      return new Sale(
        growerCode, 
        dto.SaleId, 
        dto.SaleGuid, 
        dto.CreatedAt, 
        dto.ModifiedAt, 
        dto.Creator, 
        dto.Modifier, 
        dto.SaleTypeId, 
        dto.CustomerId, 
        dto.PurchaseOrder,
        dto.SaleDate,
        dto.DatePosted, 
        dto.ConsignmentReference, 
        pallets,
        dto.Comment, 
        dto.DeliveryDate.HasValue ? dto.DeliveryDate.Value : dto.SaleDate,
        dto.DateShipped, 
        dto.DateReceived, 
        dto.ContentMismatch,
        dto.EmailSent ,
        charges,
        dto.DateFinalised, 
        dto.DatePaid, 
        dto.SaleAmount, 
        payments,
        dto.DeliverToCustomer
        );
    }

    #endregion ToSale


    /// <summary>
    /// Converts each dto in array order with the same grower code and builds the whole list before
    /// returning it.
    /// </summary>
    public static IEnumerable<Sale> MakeSomeRealSales(SaleDto[] dtos, string growerCode)
    {
      var rtn = new List<Sale>();
      foreach( var dto in dtos)
      {
        var s = ToSale(dto, growerCode );
        rtn.Add(s);
      }
      return rtn;
    }

    /// <summary>
    /// Unlike ToSale, this enumerates s.Pallets, s.Charges and s.Payments without null checks, so
    /// each must be non-null or the LINQ calls throw.
    /// </summary>
    public static SaleDto FromSale(Sale s, PunnetType[] ptypes, int? growerId)
    {
      var r = new SaleDto
      {
        SaleId = s.GrowerSaleId,
        SaleGuid =  s.SaleGuid,
        CreatedAt = s.CreatedAt,
        ModifiedAt = s.ModifiedAt,

        Creator = s.Creator,
        Modifier = s.Modifier,

        SaleTypeId = s.SaleTypeId,
        CustomerId = s.CustomerId,
        PurchaseOrder = s.PurchaseOrder,
        SaleDate = s.SaleDate,
        DatePosted = s.DatePosted,
        ConsignmentReference = s.ConsignmentReference,
        Pallets = s.Pallets.Select(a => PalletDto.FromPallet(a, ptypes, growerId)).ToList(),
        Comment = s.Comment,

        DeliveryDate = s.DeliveryDate ,
        DateShipped = s.DateShipped,
        DateReceived = s.DateReceived,
        ContentMismatch = s.ContentMismatch,
        EmailSent = s.EmailSent,
        Charges = s.Charges.ToList(),

        DateFinalised = s.DateFinalised,
        DatePaid = s.DatePaid,

        SaleAmount = s.SaleAmount,

        Payments = s.Payments.ToList(),

        DeliverToCustomer = s.DeliverToCustomer

      };
      return r;
    }

  }

}
