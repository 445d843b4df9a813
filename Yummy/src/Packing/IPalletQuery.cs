/*
 * Declares async pallet reads by season, number search or Guid, plus tray presets and central
 * pallet number bookkeeping per organisation. That bookkeeping covers claimed but unused numbers
 * for a user and station, the current reserved range, and whether that range is maxing out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Types;

namespace Yummy.Packing;

public interface IPalletQuery
{
    Task<IEnumerable<Pallet>> GetSeasonAsync(YummySeason season);
    Task<IEnumerable<Pallet>> SearchAsync(string numberString);
    Task<Pallet> GetAsync(Guid palletGuid);
    Task<int?> GetGrowerAutoIntegerAsync(Guid palletGuid);
    Task<IEnumerable<PalletTrayPreset>> GetTrayPresetsAsync();
    Task<IEnumerable<int>> GetClaimedUnusedAsync(string orgCode, string username, string stationName);
    Task<ReservedCentralNumberRange> GetCurrentReservedRangeAsync(string orgCode);
    Task<bool> IsCurrentRangeMaxingOutAsync(string orgCode);
}
