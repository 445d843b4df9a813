/*
 * Resolves which division a block, row or cell belongs to by finding the cultivar assigned at the
 * most specific level and returning that cultivar's division code, falling back to GENERAL. Two
 * convenience overloads look the block, row and cell up by id before calling the main resolver,
 * and the constructor checks code and name lengths.
 */
using Yummy.Agronomy;

namespace Yummy.List
{
    public class Division
    {
        public const string GeneralCode = "GENERAL";

        public Division(string divisionCode, string name, bool isDefault, bool archived, string costCentreCode)
        {
            if (!IsValidCode(divisionCode))
            {
                throw new ArgumentException("Code must be between 1 and 10 characters");
            }

            if (!IsValidName(name))
            {
                throw new ArgumentException("Name must be between 1 and 50 characters");
            }
            DivisionCode = divisionCode;
            Name = name;
            IsDefault = isDefault;
            Archived = archived;
            CostCentreCode = costCentreCode;
        }

        public string DivisionCode { get; private set; }
        public string Name { get; private set; }
        public bool IsDefault { get; private set; }
        public bool Archived { get; private set; }
        public string? CostCentreCode { get; private set; }

        public static bool IsValidCode(string code) =>
            code.Length <= 10 && code.Length > 0;
        public static bool IsValidName(string arg) => arg.Length <= 50 && arg.Length > 0;

        /// <summary>
        /// Precedence is cell, then row, then block, but a level only defers to the next one when
        /// its CultivarGuid is null: a cell naming a GUID absent from cultivars returns GENERAL at
        /// once, even if the row or block cultivar would match. The matched cultivar's DivisionCode
        /// is returned as it stands, null included.
        /// </summary>
        public static string GetDivisionCode(IEnumerable<Cultivar> cultivars, Block block, BlockRow? row = null, BlockCell? cell = null)
        {
            string divcode = GeneralCode;
            if (block == null)
            {
                return divcode;
            }

            if (cell != null)
            {
                if (cell.CultivarGuid != null)
                {
                    var cell_cult = cultivars.FirstOrDefault(c => c.CultivarGuid == cell.CultivarGuid);
                    if (cell_cult != null)
                    {
                        divcode = cell_cult.DivisionCode;
                        return divcode;
                    }
                    else
                    {
                        return divcode;
                    }
                }
            }
            if (row != null)
            {
                if (row.CultivarGuid != null)
                {
                    var row_cult = cultivars.FirstOrDefault(c => c.CultivarGuid == row.CultivarGuid);
                    if (row_cult != null)
                    {
                        divcode = row_cult.DivisionCode;
                        return divcode;
                    }
                    else
                    {
                        return divcode;
                    }
                }
            }

            // Reached only when neither cell nor row names a cultivar; for example, a block whose
            // cultivar has code "CITRUS", with a row and cell that carry no GUID, yields "CITRUS".
            var block_cult = cultivars.FirstOrDefault(c => c.CultivarGuid == block.CultivarGuid);
            if (block_cult != null)
            {
                divcode = block_cult.DivisionCode;
            }

            return divcode;
        }

        public static string GetDivisionCode(int blockId, IEnumerable<Block> blocks, IEnumerable<Cultivar> cultivars)
        {
            Block? block = blocks.FirstOrDefault(b => b.BlockId == blockId);
            // An unknown blockId leaves block null, which the resolver turns into GENERAL.
            return GetDivisionCode(cultivars, block, null, null);
        }

        public static string GetDivisionCode(int blockId, int? rowId, int? cellId,
            IEnumerable<Block> blocks, IEnumerable<BlockRow> rows, IEnumerable<BlockCell> cells, IEnumerable<Cultivar> cultivars)
        {
            Block? block = blocks.FirstOrDefault(b => b.BlockId == blockId);
            // A null id, or an id with no match, leaves that level null so resolution falls
            // through to the next coarser level.
            BlockRow? row = rowId == null ? null : rows.FirstOrDefault(r => r.RowId == rowId);
            BlockCell? cell = cellId == null ? null: cells.FirstOrDefault(c => c.CellId == cellId);

            return GetDivisionCode(cultivars, block, row, cell);
        }
    }
}
