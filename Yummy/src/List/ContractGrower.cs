/*
 * Holds a contract grower's id, name, abbreviation, organisation code and active flag, checking
 * the abbreviation length on construction, and maps an organisation code back to a grower id by
 * searching a supplied list.
 */
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.List
{
    public class ContractGrower
    {

        private ContractGrower()
        {
        }

        public ContractGrower(int id, string name, string abbreviation, string orgCode, bool isActive)
        {
            // The length check runs on the trimmed value, but the untrimmed one is stored, so " AB
            // " passes and keeps its spaces; a null abbreviation throws before any check.
            if (!IsValidAbbreviation(abbreviation.Trim()))
            {
                throw new ArgumentException("Abbreviation must be between 1 and 3 characters");
            }

            Id = id;
            Name = name;
            Abbreviation = abbreviation;
            OrgCode = orgCode;
            IsActive = isActive;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Abbreviation { get; private set; }
        public string OrgCode { get; private set; }
        public bool IsActive { get; private set; }

        public static bool IsValidAbbreviation(string abbreviation) => 
            abbreviation.Length <= 3 && abbreviation.Length > 0;

        public static int? GetGrowerId(string growerCode, List<ContractGrower> growers)
        {
            if (string.IsNullOrEmpty(growerCode))
            {
                return null;
            }

            // Matching is exact and case-sensitive; with duplicate codes the first grower in list
            // order wins, and no match gives null.
            var found = growers.FirstOrDefault(g => g.OrgCode == growerCode);
            if (found != null)
            {
                return found.Id;
            }

            return null;
        }
    }
}
