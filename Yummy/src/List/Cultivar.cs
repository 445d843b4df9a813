/*
 * Describes a cultivar whose description is checked to be 1 to 30 characters on construction and
 * whose equality and hash code depend only on its GUID, so two instances with the same GUID but
 * different fields count as equal in sets and dictionaries.
 */
namespace Yummy.List
{
    public class Cultivar
    {
        /// <summary>
        /// archived defaults to false but may be passed as null, which leaves Archived null.
        /// </summary>
        public Cultivar(Guid cultivarGuid, int cultivarId, string description, string? notes,
            string? divisionCode, string? freshProduceCode, bool? archived = false)
        {
            if (!IsValidDescription(description))
            {
                throw new ArgumentException("Description must be between 1 and 30 characters");
            }

            CultivarGuid = cultivarGuid;
            CultivarId = cultivarId;
            Description = description;
            Notes = notes;
            DivisionCode = divisionCode;
            FreshProduceCode = freshProduceCode;
            Archived = archived;
        }

        public Guid CultivarGuid { get; private set; }
        public int CultivarId { get; private set; }
        public string Description { get; private set; }
        public string? Notes { get; private set; }
        public string? DivisionCode { get; private set; }
        public string? FreshProduceCode { get; private set; }
        public bool? Archived { get; private set; }

        public static bool IsValidDescription(string desc) => desc.Length <= 30 && desc.Length > 0;

        public override bool Equals(object? obj)
        {
            // The exact-type comparison means an instance of a derived type never equals a plain
            // Cultivar, even with the same GUID.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Cultivar other = (Cultivar)obj;
            return this.CultivarGuid == other.CultivarGuid;
        }

        public override int GetHashCode()
        {
            return 300152436 + EqualityComparer<Guid>.Default.GetHashCode(CultivarGuid);
        }
    }
}
