/*
 * Records one line of a sale: how many trays of a cultivar, grade and punnet type, the punnets per
 * tray and the pallet numbers involved, all fixed at construction.
 */
using System;
namespace Yummy.Sales
{
  public class SaleItem
  {
    public SaleItem(Guid saleItemGuid, int saleId, int trayCount, Guid cultivarId, string grade, string punnetType, int punnetsPerTray, int[] centralPalletNumbers)
    {
      SaleItemGuid = saleItemGuid;
      SaleId = saleId;
      TrayCount = trayCount;
      CultivarId = cultivarId;
      Grade = grade;
      PunnetType = punnetType;
      PunnetsPerTray = punnetsPerTray;
      CentralPalletNumbers = centralPalletNumbers;
    }

    public Guid SaleItemGuid { get; private set; }
    public int SaleId { get; private set; }
    public int TrayCount { get; private set; }
    public Guid CultivarId { get; private set; }
    public string Grade { get; private set; }
    public string PunnetType { get; private set; }
    public int PunnetsPerTray { get; private set; }
    /// <summary>
    /// The array is stored as passed, so later changes the caller makes to it show through here.
    /// </summary>
    public int[] CentralPalletNumbers { get; private set; }
  }
}
