/*
 * Plain result holders for sales analysis: per-day and per-week tray and sales totals for one
 * punnet type, and a per-day matrix covering several punnet types at once. Each sets everything in
 * its constructor and exposes only privately settable properties, so its values stay fixed after
 * construction.
 */
using Yummy.List;
using Yummy.Types;

namespace Yummy.Sales
{
    #region Simple Structures


    public class PunnetSaleDay
    {
        /// <summary>
        /// Day is stored as a plain int with no range check.
        /// </summary>
        public PunnetSaleDay(int day, int punnetTypeId,  int traysSold, int unpricedTrays, decimal sales)
        {
            this.Day = day;
            this.PunnetTypeId = punnetTypeId;
            this.TraysSold = traysSold;
            this.UnpricedTrays = unpricedTrays;
            this.Sales = sales;
        }

        public int Day { get; private set; }
        public int PunnetTypeId { get; private set; }
        public int TraysSold { get; private set; }
        public int UnpricedTrays { get; private set; }
        public decimal Sales { get; private set; }
    }

    public class PunnetSaleWeek
    {
        /// <summary>
        /// Uses a YummyWeek in place of the int day; the tray and sales fields mirror
        /// PunnetSaleDay.
        /// </summary>
        public PunnetSaleWeek(YummyWeek  week, int punnetTypeId,  int traysSold, int unpricedTrays, decimal sales)
        {
            this.Week = week;
            this.PunnetTypeId = punnetTypeId;
            this.TraysSold = traysSold;
            this.UnpricedTrays = unpricedTrays;
            this.Sales = sales;
        }

        public YummyWeek Week { get;  private set; }
        public int PunnetTypeId { get; private set; }
        public int TraysSold { get; private set; }
        public int UnpricedTrays { get; private set; }
        public decimal Sales { get; private set; }
    }

    public class PunnetSaleDayMatrix
    {
        /// <summary>
        /// The four arrays are stored as passed; nothing here checks that their lengths agree.
        /// </summary>
        public PunnetSaleDayMatrix(int day, PunnetType[] punnetTypes,  int[] traysSold, int[] traysUnpriced, decimal[] sales)
        {
            this.Day = day;
            this.PunnetTypes = punnetTypes;
            this.TraysSold = traysSold;
            this.TraysUnpriced = traysUnpriced;
            this.Sales = sales;
        }

        public int Day { get;  private set; }
        public PunnetType[] PunnetTypes { get; private set; }
        public int[] TraysSold { get; private set; }
        public int[] TraysUnpriced { get; private set; }
        public decimal[] Sales { get; private set; }
    }


    #endregion
}
