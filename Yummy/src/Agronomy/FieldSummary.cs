/*
 * Holds a small, serialisable copy of a field's year, number, cultivar, location and name for
 * showing fields in lists. From copies these values out of a Field. CultivarName stays empty until
 * NameCultivar is called with the cultivar list, because neither constructor sets it and protobuf
 * skips it. Two summaries are equal when their year and number match, whatever their other values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Types;
using ProtoBuf;

namespace Yummy.Agronomy
{
    
    /// <summary>
    /// A summary of a field - for representation in lists
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
    public class FieldSummary
    {
        /// <summary>
        /// Parameterless constructor for the protobuf serializer, which fills the auto-property
        /// backing fields through ImplicitFields.AllFields.
        /// </summary>
        private FieldSummary() {  }

        public FieldSummary(int fieldYear, int fieldNumber, Guid? cultivarId, 
            int? location, string name)
        {
            this.FieldYear = fieldYear;
            this.FieldNumber = fieldNumber;
            this.CultivarId = cultivarId;
            this.Location = location;
            this.Name = name;
        }

        public int FieldYear { get; private set; }
        public int FieldNumber { get; private set; }
        public Guid? CultivarId { get; private set; }
        public int? Location { get; private set; }
        public string? Name { get; private set; }

        [ProtoIgnore]
        public string? CultivarName { get; private set; }

        [ProtoIgnore]
        public string DisplayName
        {
            get { return GetDisplayName(this.Name, this.FieldNumber); }
        }

        /// <summary>
        /// Returns the name unless it is null or empty; otherwise builds one from the number, so a
        /// null name with number 7 gives "Field 7".
        /// </summary>
        public static string GetDisplayName(string? name, int fieldNumber)
        {
            if (!String.IsNullOrEmpty(name))
                return name;
            else
                return $"Field {fieldNumber}";
        }

        public void NameCultivar(IEnumerable<Cultivar> cults)
        {
            // Takes the first cultivar whose guid matches, so with duplicate guids the earlier one
            // wins; with no match the name becomes "unknown".
            var cv = cults.FirstOrDefault(a => a.CultivarGuid == this.CultivarId);
            this.CultivarName = cv == null ? "unknown" : cv.Description;
        }


        public static FieldSummary From(Field field)
        {
            return new FieldSummary(field.FieldYear, field.FieldNumber,
               field.CultivarId, field.Location, field.Name);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;

            var fs = (FieldSummary)obj;
            return (this.FieldNumber == fs.FieldNumber) && (this.FieldYear == fs.FieldYear);
        }

        public override int GetHashCode()
        {
            // Mixes only the two values Equals compares, so equal summaries hash alike; the
            // multiplications can overflow and wrap in the default unchecked context.
            var hashCode = -2078628104;
            hashCode = hashCode * -1521134295 + FieldYear.GetHashCode();
            hashCode = hashCode * -1521134295 + FieldNumber.GetHashCode();
            return hashCode;

        }
    }
}
