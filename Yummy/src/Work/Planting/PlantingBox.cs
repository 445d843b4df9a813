/*
 * Packs a box's plant count, box sequence and optional cultivar and runner grower ids into a short
 * base-36 planting-box barcode, and unpacks such labels again. MakePlantingBoxLabel asks
 * getCodeLengths for a width per field, checks that each value fits its width with validateLength,
 * then joins the zero-padded base-36 fields. ParseLabel reverses this by choosing fixed field
 * offsets from the label's total length alone. The width rules in getCodeLengths must yield only
 * the layouts ParseLabel recognises, so the two methods have to change together.
 */
using Yummy.Hardware;
using System;

namespace Yummy.Work.Planting
{
    public class PlantingBox
    {
        /// <summary>
        /// Radix for every field: a field of n digits holds 0 up to 36^n - 1, so two digits reach
        /// 1295 and three reach 46655.
        /// </summary>
        private const int Base = 36;

        public PlantingBox(int plantCount, int boxSequence, int? cultivarId = null, int? runnerGrowerId = null)
        {
            PlantCount = plantCount;
            BoxSequence = boxSequence;

            CultivarId = cultivarId;
            RunnerGrowerId = runnerGrowerId;
        }

        public int PlantCount { get; private set; }
        public int BoxSequence { get; private set; }

        public int? CultivarId { get; private set; }
        public int? RunnerGrowerId { get; private set; }

        /// <summary>
        /// Encodes this instance's current values and throws the same exceptions as
        /// MakePlantingBoxLabel when a value does not fit.
        /// </summary>
        public Hardware.Scancode GetBarcode()
            => MakePlantingBoxLabel(PlantCount, BoxSequence, CultivarId, RunnerGrowerId);

        public static Hardware.Scancode MakePlantingBoxLabel(int plantCount, int boxSequence, int? cultivarId = null, int? runnerGrowerId = null)
        {
            // Widths depend on the values themselves. For example, plantCount 50, boxSequence 7,
            // cultivarId 40 and runnerGrowerId 3 give widths 2, 3, 2 and 1, which makes an
            // eight-character label.
            var (plantLen, boxSeqLen, cultivarLen, growerLen) = getCodeLengths(plantCount, boxSequence, cultivarId, runnerGrowerId);

            // Widths only grow up to fixed maximums, so a value that still fails here cannot be
            // encoded: a negative value, a plantCount or boxSequence above 46655, or an id above
            // 1295.
            if (!validateLength(plantCount, plantLen, Base))
            {
                throw new OverflowException($"MakePlantingBoxLabel: PlantCount ({plantCount}) too large to fit into barcode format!");
            }

            if (!validateLength(boxSequence, boxSeqLen, Base))
            {
                throw new OverflowException($"MakePlantingBoxLabel: BoxSequence ({boxSequence}) too large to fit into barcode format!");
            }

            // A null id is skipped here; if the other id is present, the null one is later written
            // as zeros.
            if (cultivarId != null && !validateLength((int)cultivarId, cultivarLen, Base))
            {
                throw new OverflowException($"MakePlantingBoxLabel: CultivarId ({cultivarId}) too large to fit into barcode format!");
            }

            if (runnerGrowerId != null && !validateLength((int)runnerGrowerId, growerLen, Base))
            {
                throw new OverflowException($"MakePlantingBoxLabel: RunnerGrowerId ({runnerGrowerId}) too large to fit into barcode format!");
            }

            // zero is not valid for cultivarId or growerId
            if (cultivarId != null && cultivarId == 0)
            {
                // Zero is rejected because an absent id that shares the label with the other id is
                // encoded as zeros, and ParseLabel turns a zero field back into null, so a real
                // zero would not survive the round trip.
                throw new ArgumentOutOfRangeException($"MakePlantingBoxLabel: CultivarId ({cultivarId}) invalid value! Start at 1.");
            }

            if (runnerGrowerId != null && runnerGrowerId == 0)
            {
                throw new ArgumentOutOfRangeException($"MakePlantingBoxLabel: RunnerGrowerId ({runnerGrowerId}) invalid value! Start at 1.");
            }

            // Each field is left-padded with '0' to its fixed width so ParseLabel can split the
            // label by position. A one-digit box sequence, for example, gets two leading zeros.
            string plantCountString = Base36.ToStringWithBase(plantCount, Base).PadLeft(plantLen, '0');
            string boxSequenceString = Base36.ToStringWithBase(boxSequence, Base);
            boxSequenceString = boxSequenceString.PadLeft(boxSeqLen, '0');
            string cultivarIdString = "";

            // Cultivar and grower widths are both zero unless at least one id is given, so labels
            // without ids are five or six characters long.
            if (cultivarLen > 0)
            {
                cultivarIdString = Base36.ToStringWithBase((int) (cultivarId ?? 0), Base);
                cultivarIdString = cultivarIdString.PadLeft(cultivarLen, '0');
            }

            string growerIdString = "";

            if (growerLen > 0)
            {
                growerIdString = Base36.ToStringWithBase((int)(runnerGrowerId ?? 0), Base);
                growerIdString = growerIdString.PadLeft(growerLen, '0');
            }


            // The field order (plant, box, cultivar, grower) matches the offsets ParseLabel uses.
            string label = plantCountString + boxSequenceString + cultivarIdString + growerIdString;

            return new Scancode(BarcodeType.PlantingBox, label);
        }

        /// <summary>
        /// Returns true when testValue lies in 0 to basevalue^maxlength - 1, that is, when it fits
        /// in maxlength digits. With base 36 and length 2, 1295 passes and 1296 fails.
        /// </summary>
        private static bool validateLength(int testValue, int maxlength, int basevalue)
        {
            if ((testValue >= System.Math.Pow(basevalue, maxlength)) || (testValue < 0))
                return false;

            return true;
        }

        /// <summary>
        /// Chooses widths so the result is one of the six layouts ParseLabel accepts: plant 2 or 3,
        /// box 3, then either no id fields or cultivar/grower widths of 1/1, 2/1 or 2/2. Values too
        /// large even for the widest width are not rejected here; the caller checks them against
        /// the returned widths.
        /// </summary>
        private static (int plantLen, int boxSeqLen, int cultivarLen, int growerLen) getCodeLengths(int plantCount, int boxSequence, int? cultivarId = null, int? runnerGrowerId = null)
        {
            // Plant count takes two digits below 1296 and three otherwise.
            int minPlantLength = 2;
            if (!validateLength(plantCount, minPlantLength, Base))
            {
                minPlantLength++;
            }
            int plantLength = minPlantLength;

            int boxSequenceLength = 3;

            int cultivarLength = 0;

            int runnerGrowerLength = 0;

            // Either id being present adds both id fields, because ParseLabel can tell layouts
            // apart only by total length.
            if ((cultivarId != null) || (runnerGrowerId != null))
            {
                int minGrowerLength = 1;
                if (!validateLength(runnerGrowerId ?? 0, minGrowerLength, Base))
                {
                    minGrowerLength++;
                }
                runnerGrowerLength = minGrowerLength;

                // A two-digit grower forces plant and cultivar to their widest widths, because the
                // only layout with a two-digit grower is the ten-character one. For example,
                // plantCount 5 with runnerGrowerId 40 gives widths 3, 3, 2, 2, and the plant field
                // is zero-padded.
                if (runnerGrowerLength > 1)
                {
                    plantLength = 3;
                    cultivarLength = 2;
                }
                else
                {
                    // A three-digit plant field appears only with a two-digit cultivar (the nine-
                    // and ten-character layouts), so the cultivar width is fixed at 2 here even
                    // for small ids.
                    if (plantLength == 3)
                    {
                        cultivarLength = 2;
                    }
                    else
                    {
                        // Only with a two-digit plant field and a one-digit grower may the
                        // cultivar shrink to one digit, which gives the seven-character layout
                        // when the cultivar id is below 36.
                        int minCultivarLength = 1;
                        if (!validateLength(cultivarId ?? 0, minCultivarLength, Base))
                        {
                            minCultivarLength++;
                        }

                        cultivarLength = minCultivarLength;
                    }
                }
            }

            return (plantLength, boxSequenceLength, cultivarLength, runnerGrowerLength);
        }

        /// <summary>
        /// Read base-36 label and return required fields
        /// </summary>
        public static (int plantCount, int boxSequence, int? cultivarId, int? runnerGrowerId) ParseLabel(string labelValue)
        {
            // Surrounding whitespace is removed and letters are upper-cased before the length
            // picks a layout; a null labelValue throws NullReferenceException at Trim.
            var label = labelValue.Trim().ToUpper();

            int plantCount;
            int boxSeq;
            int? cultivar = null;
            int? grower = null;

            bool plantCountOK = true,
                boxSeqOk = true,
                cultivarOk = true,
                growerOk = true;

            // possible label combinations and their lengths
            //
            //    plant  box cultivar grower   length
            // 1:  2      3     0        0        5
            // 2:  3      3     0        0        6
            // 3:  2      3     1        1        7
            // 4:  2      3     2        1        8
            // 5:  3      3     2        1        9
            // 6:  3      3     2        2        10

            if (label.Length == 5)
            {
                // 1
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 2), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(2, 3), Base, 0, out boxSeq);
            }
            else if (label.Length == 6)
            {
                // 2
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 3), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(3, 3), Base, 0, out boxSeq);
            }
            else if (label.Length == 7)
            {
                // 3
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 2), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(2, 3), Base, 0, out boxSeq);

                cultivarOk = Base36.Int32TryParseWithBase(label.Substring(5, 1), Base, 0, out var cult);
                growerOk = Base36.Int32TryParseWithBase(label.Substring(6, 1), Base, 0, out var grow);

                // A zero field means the id was absent when the label was made, so it comes back
                // as null; for example, an eight-character label whose grower digit is zero yields
                // a cultivar id and a null grower.
                cultivar = cult != 0 ? cult : null;
                grower = grow != 0 ? grow : null;
            }
            else if (label.Length == 8)
            {
                // 4
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 2), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(2, 3), Base, 0, out boxSeq);

                cultivarOk = Base36.Int32TryParseWithBase(label.Substring(5, 2), Base, 0, out var cult);
                growerOk = Base36.Int32TryParseWithBase(label.Substring(7, 1), Base, 0, out var grow);

                cultivar = cult != 0 ? cult : null;
                grower = grow != 0 ? grow : null;
            }
            else if (label.Length == 9)
            {
                // 5
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 3), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(3, 3), Base, 0, out boxSeq);

                cultivarOk = Base36.Int32TryParseWithBase(label.Substring(6, 2), Base, 0, out var cult);
                growerOk = Base36.Int32TryParseWithBase(label.Substring(8, 1), Base, 0, out var grow);

                cultivar = cult != 0 ? cult : null;
                grower = grow != 0 ? grow : null;
            }
            else if (label.Length == 10)
            {
                // 6
                plantCountOK = Base36.Int32TryParseWithBase(label.Substring(0, 3), Base, 0, out plantCount);
                boxSeqOk = Base36.Int32TryParseWithBase(label.Substring(3, 3), Base, 0, out boxSeq);

                cultivarOk = Base36.Int32TryParseWithBase(label.Substring(6, 2), Base, 0, out var cult);
                growerOk = Base36.Int32TryParseWithBase(label.Substring(8, 2), Base, 0, out var grow);

                cultivar = cult != 0 ? cult : null;
                grower = grow != 0 ? grow : null;
            }
            else
            {
                // Any length outside 5 to 10, including an empty label, is reported as a
                // plantCount error; the out values are set only to satisfy definite assignment.
                plantCountOK = false;
                plantCount = 0;
                boxSeq = 0;
            }

            // Flags are checked in field order, so the first field that failed to parse names the
            // exception. For five- and six-character labels the id flags stay true and both ids
            // come back null.
            if (!plantCountOK)
                throw new ArgumentOutOfRangeException("plantCount");

            if (!boxSeqOk)
                throw new ArgumentOutOfRangeException("boxSequence");

            if (!cultivarOk)
                throw new ArgumentOutOfRangeException("cultivarId");

            if (!growerOk)
                throw new ArgumentOutOfRangeException("runnerGrowerId");

            return (plantCount, boxSeq, cultivar, grower);
        }

        /// <summary>
        /// read in a PlantingBox label and make the object
        /// </summary>
        public static PlantingBox FromLabel(string label)
        {
            // Builds the box straight from the parsed fields; any exception from ParseLabel
            // reaches the caller unchanged.
            var (plantCount, boxSeq, cultivarId, runnerId) = ParseLabel(label);

            return new PlantingBox(plantCount, boxSeq, cultivarId, runnerId);
        }
    }
}
