namespace Yummy.Picking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Yummy.Agronomy;
    using Yummy.Employees;
    using Yummy.List;
    using Yummy.Picking;
    using Yummy.Types;

    /// <summary>
    /// A consistent data transfer object for showing a weigh-in pick.
    /// </summary>
    public record WeighInDisplayViewModel
    {
        /// <summary>
        /// Gets Employee ID Number
        /// </summary>
        public int Id { get; init; }

        /// <summary>
        /// Gets Employee Name or Crew Name for team pick
        /// This name is always team# for team pick
        /// </summary>
        public string Name { get; init; }

        /// <summary>
        /// Gets Weigh_In_Time
        /// </summary>
        public DateTime WeighedAt { get; init; }

        /// <summary>
        /// Gets Station Name
        /// </summary>
        public string StationName { get; init; }

        /// <summary>
        /// Gets a string representation of the block, row and cell on the block.
        /// </summary>
        public string Block { get; init; }

        /// <summary>
        /// This is -1 on a team record when no effective block matched the field number.
        /// </summary>
        public int BlockId { get; init; }

        /// <summary>
        /// Always null for team records.
        /// </summary>
        public int? RowId { get; init; }

        /// <summary>
        /// Always null for team records.
        /// </summary>
        public int? CellId { get; init; }

        /// <summary>
        /// Gets pick cage. Value not picked from built-in source
        /// </summary>
        public int? Cage { get; init; }

        /// <summary>
        /// Gets Gross Weight
        /// </summary>
        public double GrossWeight => this.NetWeight + this.EmptyWeight;

        /// <summary>
        /// Gets the empty weight.
        /// </summary>
        public double EmptyWeight { get; init; }

        /// <summary>
        /// Gets the net weight.
        /// </summary>
        public double NetWeight { get; init; }

        /// <summary>
        /// Gets a value indicating whether or not the container is rubbish
        /// </summary>
        public bool IsRubbish { get; init; }

        /// <summary>
        /// Null when no definition matched the unit or tray number and division.
        /// </summary>
        public TrayDefinition ContainerType { get; init; }

        /// <summary>
        /// Gets a string representation of the outer container type for this individual pick.
        /// </summary>
        public string OuterDisplayName { get; init; }

        /// <summary>
        /// Gets the inner display name.
        /// </summary>
        public string InnerDisplayName { get; init; }

        /// <summary>
        /// Gets the number of full outer containers filled with inner containers.
        /// </summary>
        public double FullOuterCount { get; init; }

        /// <summary>
        /// Gets the number of inner containers for the pick.
        /// </summary>
        public int FullInnerCount { get; init; }

        /// <summary>
        /// Gets the remainder shown mid-tray.
        /// </summary>
        public int InnerRemainder { get; init; }

        /// <summary>
        /// The fill-factor denominator, copied unchanged. It is the divisor for FullOuterCount and
        /// InnerRemainder.
        /// </summary>
        public int Denominator { get; init; }

        /// <summary>
        /// Gets a value indicating whether the container has an inner unit.
        /// </summary>
        public bool HasInnerUnit { get; init; }

        /// <summary>
        /// Gets a value indicating whether has remainder.
        /// </summary>
        public bool HasRemainder => this.InnerRemainder != 0;

        /// <summary>
        /// Gets a string representation of the division for the block (e.g. CH, Cu)
        /// </summary>
        public string DivisionName { get; init; }

        /// <summary>
        /// Gets a value indicating whether group is "Team 1234567"
        /// </summary>
        public bool IsTeam { get; init; }

        /// <summary>
        /// Constructor that ensures consistency in groups of team members and individuals
        /// </summary>
        /// <param name="pickRecord">
        /// The pick Record.
        /// </param>
        /// <param name="employeePicker">
        /// functionality to find the employee
        /// </param>
        /// <param name="blocks">
        /// the blocks.
        /// </param>
        /// <param name="rows">
        /// The rows.
        /// </param>
        /// <param name="cells">
        /// The cells.
        /// </param>
        /// <param name="cultivars">
        /// The cultivars.
        /// </param>
        /// <param name="definitions">
        /// The definitions.
        /// </param>
        /// <param name="punnetTypes">
        /// The punnet Types.
        /// </param>
        /// <param name="divisions">
        /// The divisions.
        /// </param>
        /// <returns>
        /// returns the pickRecord with attributes as a <see cref="Task"/> of type <see cref="WeighInDisplayViewModel"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// pickRecord is null
        /// </exception>
        public static async Task<WeighInDisplayViewModel> From(
            PickRecord pickRecord,
            Func<int, Task<EmployeeSummary>> employeePicker,
            IEnumerable<Block> blocks,
            IEnumerable<BlockRow> rows,
            IEnumerable<BlockCell> cells,
            IEnumerable<Cultivar> cultivars,
            IEnumerable<TrayDefinition> definitions,
            IEnumerable<PunnetType> punnetTypes,
            IEnumerable<Division> divisions)
        {
            if (pickRecord == null)
            {
                // Thrown before employeePicker is awaited, so a null record never reaches the
                // lookup.
                throw new ArgumentNullException("Pick record");
            }

            // The lookup may return null, and then pickerName, and so Name, stays null.
            var employeeSummary = await employeePicker(pickRecord.EmployeeId);
            string pickerName = employeeSummary?.DisplayName;

            var netWeightKg = pickRecord.NetWeight;

            // Individual picks are placed by block, row and cell ids. Team picks are placed only
            // by field number.
            var blockString = ComposeBlockDisplayName(pickRecord.BlockId, pickRecord.RowId, pickRecord.CellId, blocks, rows, cells);

            var divisionCode = Division.GetDivisionCode(pickRecord.BlockId, pickRecord.RowId, pickRecord.CellId, blocks, rows, cells, cultivars);
            // The container definition is found from the unit id together with the division of the
            // block, row and cell. It is null when nothing matches, and every later use allows for
            // that.
            var definition = TrayDefinition.GetDefinition(pickRecord.UnitId, divisionCode, definitions);

            // The division name comes from the definition's division code, not from divisionCode.
            // It is null when there is no definition or no division has that code.
            var divisionName = divisions.FirstOrDefault(a => a.DivisionCode == definition?.DivisionCode)?.Name;
            // The team overload repeats this count logic inline, so the two must be changed
            // together.
            var (fullOuterCount, trayRemainder, outerDisplayName, innerDisplayName, hasInnerUnit) = ComposeDisplayCounts(pickRecord.FillFactorNumerator, pickRecord.FillFactorDenominator, definition, definitions, divisions, punnetTypes);

            return new WeighInDisplayViewModel
            {
                Id = pickRecord.EmployeeId,
                Name = pickerName, // Employee Name may be null
                WeighedAt = pickRecord.PickedAt.DateTime,
                StationName = pickRecord.StationName,
                Block = blockString,
                BlockId = pickRecord.BlockId,
                RowId = pickRecord.RowId,
                CellId = pickRecord.CellId,
                DivisionName = divisionName,
                Cage = null,
                EmptyWeight = pickRecord.EmptyWeight,
                NetWeight = netWeightKg,
                IsRubbish = definition?.IsRubbish ?? false,
                ContainerType = definition,
                OuterDisplayName = outerDisplayName,
                InnerDisplayName = innerDisplayName,
                FullOuterCount = fullOuterCount,
                FullInnerCount = pickRecord.FillFactorNumerator,
                InnerRemainder = trayRemainder,
                Denominator = pickRecord.FillFactorDenominator,
                HasInnerUnit = hasInnerUnit,
                IsTeam = false,
            };
        }

        /// <summary>
        /// Composes the block/row/cell layout into a string.
        /// </summary>
        /// <param name="blockId">
        /// The block Id.
        /// </param>
        /// <param name="rowId">
        /// The row Id.
        /// </param>
        /// <param name="cellId">
        /// The cell Id.
        /// </param>
        /// <param name="blocks">
        /// The blocks.
        /// </param>
        /// <param name="rows">
        /// The rows.
        /// </param>
        /// <param name="cells">
        /// The cells.
        /// </param>
        /// <returns>
        /// a string.
        /// </returns>
        public static string ComposeBlockDisplayName(int blockId, int? rowId, int? cellId, IEnumerable<Block> blocks, IEnumerable<BlockRow> rows, IEnumerable<BlockCell> cells)
        {
            const string NullBlockString = "Unknown block";
            const string NullRowString = "Unknown row";
            const string NullCellString = "Unknown cell";

            // A null or empty list, or no id match, gives the placeholder. A row or cell is
            // appended only when its id has a value. An id with no match still adds "Unknown row"
            // or "Unknown cell" rather than being left out.
            var blockString = blocks != null && blocks.Any() ? blocks.FirstOrDefault(a => a.BlockId == blockId)?.DisplayName ?? NullBlockString : NullBlockString;
            if (rowId.HasValue)
            {
                var rowString = rows != null && rows.Any() ? rows.FirstOrDefault(a => a.RowId == rowId.Value)?.DisplayName ?? NullRowString : NullRowString;
                blockString += $", {rowString}";
            }

            if (cellId.HasValue)
            {
                var cellString = cells != null && cells.Any() ? cells.FirstOrDefault(a => a.CellId == cellId.Value)?.DisplayName ?? NullCellString : NullCellString;
                blockString += $", {cellString}";
            }

            return blockString;
        }

        /// <summary>
        /// Composes the block/row/cell layout into a string.
        /// </summary>
        /// <param name="block">
        /// The block.
        /// </param>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <param name="cell">
        /// The cell.
        /// </param>
        /// <returns>
        /// a string.
        /// </returns>
        public static string ComposeBlockDisplayName(Block block, BlockRow row = null, BlockCell cell = null)
        {
            const string NullBlockString = "Unknown block";

            var blockString = block?.DisplayName ?? NullBlockString;
            // Without a row the cell is ignored even when one is given, so a cell never appears on
            // its own.
            if (row == null)
            {
                return blockString;
            }

            blockString = $"{blockString}, {row.DisplayName}";
            blockString = cell != null ? $"{blockString}, {cell.DisplayName}" : blockString;
            return blockString;
        }

        /// <summary>
        /// Create an inner and outer display name, fully qualified counts and the inner remainder.
        /// </summary>
        /// <param name = "numerator">The numerator.</param>
        /// <param name="denominator">
        /// The total units of inner containers for a unit.
        /// </param>
        /// <param name="definition">
        /// The definition.
        /// </param>
        /// <param name="definitions">
        /// The definitions.
        /// </param>
        /// <param name="divisions">
        /// The divisions.
        /// </param>
        /// <param name="punnetTypes">
        /// The punnet Types.
        /// </param>
        /// <returns>
        /// a tuple
        /// </returns>
        public static (double FullOuterCount, int TrayRemainder, string OuterDisplayName, string InnerDisplayName, bool HasInnerUnit) ComposeDisplayCounts(int numerator, int denominator, TrayDefinition definition, IEnumerable<TrayDefinition> definitions, IEnumerable<Division> divisions, IEnumerable<PunnetType> punnetTypes)
        {
            var outerDisplayName = "Unknown container";
            var innerDisplayName = "Unknown container";
            var isOuterHalf = false;
            // Without a definition both names stay "Unknown container" and isOuterHalf stays
            // false, so the fractional branch below is used.
            if (definition != null)
            {
                (outerDisplayName, isOuterHalf, innerDisplayName) = TrayDefinition.GetFullContainerNames(definition.RangeStart, definition.DivisionCode, definitions, punnetTypes, divisions, full: true);
            }

            // Whole outer containers plus a remainder are reported only for a half outer type with
            // more than one inner per outer. A denominator of 100 is kept fractional. In every
            // other case the count is a plain fraction and the remainder is 0.
            var hasInnerUnit = isOuterHalf && denominator > 1 && denominator != 100;

            double fullOuterCount;
            int trayRemainder;

            if (hasInnerUnit)
            {
                // Integer division truncates before widening to double. With numerator 13 and
                // denominator 6 this gives 2 full and a remainder of 1. The denominator here is
                // always greater than 1, so it cannot be zero.
                fullOuterCount = numerator / denominator;
                trayRemainder = numerator % denominator;
            }
            else
            {
                // Floating division, so 3 over 4 gives 0.75. A denominator of 0 yields Infinity,
                // or NaN when the numerator is also 0, rather than throwing.
                fullOuterCount = numerator / (double)denominator;
                trayRemainder = 0;
            }

            return (fullOuterCount, trayRemainder, outerDisplayName, innerDisplayName, hasInnerUnit);
        }

        /// <summary>
        /// Constructor that ensures consistency in groups of team members and individual
        /// </summary>
        /// <param name="teamPicks">
        /// the team Picks.
        /// </param>
        /// <param name="blocks">
        /// the blocks.
        /// </param>
        /// <param name="cultivars">
        /// The cultivars.
        /// </param>
        /// <param name="definitions">
        /// The Tray Definitions.
        /// </param>
        /// <param name="punnetTypes">
        /// The Punnet types.
        /// </param>
        /// <param name="divisions">
        /// The Divisions.
        /// </param>
        /// <returns>
        /// returns the weigh in DTO with attributes as a <see cref="WeighInDisplayViewModel"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// teamPicks is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Your id grouping sucks
        ///  or
        /// Your time grouping sucks
        ///  or
        /// Your field grouping sucks
        ///  or
        /// Your tray grouping sucks
        ///  or
        /// Your denominators are different.
        /// </exception>
        public static WeighInDisplayViewModel From(IEnumerable<TeamPick> teamPicks, IEnumerable<Block> blocks, IEnumerable<Cultivar> cultivars, IEnumerable<TrayDefinition> definitions, IEnumerable<PunnetType> punnetTypes, IEnumerable<Division> divisions)
        {
            if (teamPicks == null)
            {
                throw new ArgumentNullException("teamPicks");
            }

            // Each Distinct set must hold exactly one value for the group to count as one
            // weigh-in. An empty input gives empty arrays, and the check below rejects it.
            var teamIds = teamPicks.Select(a => a.TeamId).Distinct().ToArray();
            var dateTimes = teamPicks.Select(a => a.PickedAt).Distinct().ToArray();
            var fields = teamPicks.Select(a => a.FieldNumber).Distinct().ToArray();
            var trayNumbers = teamPicks.Select(a => a.TrayNumber).Distinct().ToArray();
            var denominators = teamPicks.Select(a => a.FillFactorDenominator).Distinct().ToArray();

            // This must stay ahead of the [0] indexing further down, which relies on every array
            // holding exactly one element.
            if (!teamPicks.Any())
            {
                throw new ArgumentException("Empty list of weigh ins provided", "teamPicks");
            }

            if (teamIds.Length > 1)
            {
                throw new ArgumentException("Your id grouping sucks", "teamPicks");
            }

            if (dateTimes.Length > 1)
            {
                throw new ArgumentException("Your time grouping sucks", "teamPicks");
            }

            if (fields.Length > 1)
            {
                throw new ArgumentException("Your field grouping sucks", "teamPicks");
            }

            if (trayNumbers.Length > 1)
            {
                throw new ArgumentException("Your tray grouping sucks", "teamPicks");
            }

            if (denominators.Length > 1)
            {
                throw new ArgumentException("Your denominators are different", "teamPicks");
            }

            // The checks above guarantee exactly one team id, time, field, tray number and
            // denominator.
            var teamId = teamIds[0];

            var crewName = $"Team {teamId}";
            var time = dateTimes[0].DateTime;

            // The station is taken from the first pick only. It is not checked across the group.
            var stationName = teamPicks.First().StationName;

            // Only blocks in effect on the day of the weigh-in are considered, so a field number
            // can map to a different block on another date.
            var itemsEffectiveAt = YummyEffectiveDateUtil.FindItemsEffectiveOnDate(blocks, time.Date, a => a.EffectiveDate, a => a.FieldNumber, a => a.ExpiryDate);
            var fieldNumber = fields[0];
            var block = itemsEffectiveAt.FirstOrDefault(a => a.FieldNumber == fieldNumber);

            // With no effective block for the field, the field number itself is shown. No row or
            // cell text is ever added for a team.
            var blockString = blocks != null && blocks.Any() ? block?.DisplayName ?? fieldNumber.ToString() : fieldNumber.ToString();

            // Weights and the fill numerator are summed over all members, so the team record
            // carries the group totals.
            var emptyWeight = teamPicks.Sum(a => a.EmptyWeight);
            var netWeightKg = teamPicks.Sum(a => a.NetWeight);

            var denominator = denominators[0];

            // -1 stands for "no block found" both here and in BlockId.
            var divisionCode = Division.GetDivisionCode(block?.BlockId ?? -1, blocks, cultivars);
            var definition = TrayDefinition.GetDefinition(trayNumbers[0], divisionCode, definitions);

            string outerDisplayName = "Unknown container";
            string innerDisplayName = "Unknown container";
            bool isOuterHalf = false;
            var isRubbish = false;
            if (definition != null)
            {
                (outerDisplayName, isOuterHalf, innerDisplayName) = TrayDefinition.GetFullContainerNames(definition.RangeStart, divisionCode, definitions, punnetTypes, divisions, full: true);
                // IsRubbish stays false when no definition was found.
                isRubbish = definition.IsRubbish;
            }

            var divisionName = divisions.FirstOrDefault(a => a.DivisionCode == definition?.DivisionCode)?.Name;
            var numerator = teamPicks.Sum(a => a.FillFactorNumerator);

            double fullOuterCount;
            int trayRemainder;

            // This matches ComposeDisplayCounts. Here the numerator is the team's summed
            // numerator, so the remainder is counted across the whole group. With members at 4 and
            // 5 and denominator 6, the result is 1 full and a remainder of 3.
            var hasInnerUnit = isOuterHalf && denominator > 1 && denominator != 100;

            if (hasInnerUnit)
            {
                fullOuterCount = numerator / denominator;
                trayRemainder = numerator % denominator;
            }
            else
            {
                fullOuterCount = numerator / (double)denominator;
                trayRemainder = 0;
            }

            return new WeighInDisplayViewModel
            {
                Id = teamId,
                Name = crewName,
                WeighedAt = time,
                StationName = stationName,
                Block = blockString,
                BlockId = block?.BlockId ?? -1,
                RowId = null,
                CellId = null,
                DivisionName = divisionName,
                Cage = null,
                EmptyWeight = emptyWeight,
                NetWeight = netWeightKg,
                IsRubbish = isRubbish,
                ContainerType = definition,
                OuterDisplayName = outerDisplayName,
                InnerDisplayName = innerDisplayName,
                FullOuterCount = fullOuterCount,
                FullInnerCount = numerator,
                InnerRemainder = trayRemainder,
                Denominator = denominator,
                HasInnerUnit = hasInnerUnit,
                IsTeam = true,
            };
        }
    }
}
