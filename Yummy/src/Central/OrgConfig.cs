using System;

namespace Yummy.Central
{
    /// <summary>
    /// Organisation Config that is heavily dependent on time.
    /// </summary>
    public class OrgConfig
    {

        /// <summary>
        /// Parameterless constructor for code that builds the object without the public
        /// constructor; properties keep their defaults.
        /// </summary>
        private OrgConfig()
        {

        }

        /// <summary>
        /// One dated set of pay and tax settings. Several can exist, each taking effect from its
        /// own effective date.
        /// </summary>
        public OrgConfig(
            DateTime effectiveDate,
            float syncExpiryDays,
            float warningExpiryDays,
            decimal defaultBondBoxAmount,
            decimal defaultTaxRatePercent,
            int maxContEmpBreakDays,
            decimal governmentGST,
            decimal defaultPayRate,
            float defaultLunchTime,
            decimal payPerKgMin,
            float minHoursBeforeAutoLunch,
            decimal? superRate,
            short? startOfSeason,
            decimal? pickingBonus,
            decimal? packingPunnetBonus)
        {
            this.EffectiveDate = effectiveDate;
            this.SyncExpiryDays = syncExpiryDays;
            this.WarningExpiryDays = warningExpiryDays;
            this.DefaultBondBoxAmount = defaultBondBoxAmount;
            this.DefaultTaxRatePercent = defaultTaxRatePercent;
            this.MaxContEmpBreakDays = maxContEmpBreakDays;
            this.GovernmentGST = governmentGST;
            this.DefaultPayRate = defaultPayRate;
            this.DefaultLunchTime = defaultLunchTime;
            this.PayPerKgMin = payPerKgMin;
            this.MinHoursBeforeAutoLunch = minHoursBeforeAutoLunch;
            // Super rate, start of season and both bonuses are nullable, so callers must handle a
            // missing value.
            this.SuperRate = superRate;
            this.StartOfSeason = startOfSeason;
            this.PickingBonus = pickingBonus;
            this.PackingPunnetBonus = packingPunnetBonus;
        }

        /// <summary>
        /// Time for when this config is effective.
        /// </summary>
        public DateTime EffectiveDate {get; private set;}
        
        /// <summary>
        /// Maximum days before forcing a sync of data.
        /// </summary>
        public float SyncExpiryDays {get; private set;}
        
        /// <summary>
        /// Maximum days before warning a sync needs to take place.
        /// </summary>
        public float WarningExpiryDays {get; private set;}
        
        /// <summary>
        /// Default bondbox amount
        /// </summary>
        public decimal DefaultBondBoxAmount {get; private set;}
        
        /// <summary>
        /// Organisation tax rate 
        /// </summary>
        public decimal DefaultTaxRatePercent {get; private set;}
        
        /// <summary>
        /// Max Allowable Continuous Employee Break Days (in Active FMS)
        /// </summary>
        public int MaxContEmpBreakDays {get; private set;}
        
        /// <summary>
        /// Global GST rate
        /// </summary>
        public decimal GovernmentGST{get; private set;}
        
        /// <summary>
        /// Normal casual hourly pay rate — $ / Hour
        /// </summary>
        public decimal DefaultPayRate {get; private set;}
        
        /// <summary>
        /// Normal lunch time — hours
        /// </summary>
        public float DefaultLunchTime {get; private set;}
        
        /// <summary>
        /// Pay per kg bonus rate — $
        /// </summary>
        public decimal PayPerKgMin {get; private set;}
        
        /// <summary>
        /// automatically subtract lunch break if working longer than this time - hours
        /// </summary>
        public float MinHoursBeforeAutoLunch {get; private set;}
        
        /// <summary>
        /// Superannuation Guarantee Rate — 0.00 — 100.00%
        /// </summary>
        public decimal? SuperRate {get; private set;}
        
        /// <summary>
        /// Beginning of season as the Month number
        /// </summary>
        public short? StartOfSeason{get; private set;}

        /// <summary>
        /// Minimum Pay Rate for normal 38 hour week
        /// </summary>
        public decimal MinimumPayRate
        {
            get { return CasualPayRate / 1.25M; }
        }

        /// <summary>
        /// Casual Hourly Pay Rate
        /// </summary>
        public decimal CasualPayRate
        {
           get { return DefaultPayRate; }
        }

        /// <summary>
        /// Piece work Hourly Pay Rate
        /// </summary>
        public decimal PieceWorkPayRate
        {
            get { return MinimumPayRate * 0.15M + CasualPayRate; }
        }
        
        /// <summary>
        /// Bonus per Punnet picked. — $/  Unit
        /// </summary>
        public decimal? PickingBonus {get; private set;}

        /// <summary>
        /// Bonus per Punnet Packed. $ / Unit
        /// </summary>
        public decimal? PackingPunnetBonus {get; private set;}
    }
}
