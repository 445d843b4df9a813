/*
 * Holds one punnet type's packing and pay settings as a record that ProtoBuf can serialize, with
 * description lengths checked on construction. Properties can only be set inside the class, so
 * values are fixed once built. Two instances are equal when their PunnetTypeId matches, whatever
 * their other fields, and the hash code is that id, so sets and dictionaries key on it. Static
 * helpers check description lengths and turn a container name into its plural.
 */
using System;
using System.Linq;
using ProtoBuf;

namespace Yummy.List
{
    [ProtoContract]
    public class PunnetType
    {
        /// <summary>
        /// Parameterless constructor that lets ProtoBuf create instances when deserializing; it
        /// sets nothing and runs none of the length checks, so deserialized instances are not
        /// validated.
        /// </summary>
        private PunnetType() { }

        public PunnetType(
            int punnetTypeId,
            string description,
            string payslipDesc,
            int weight,
            int defaultTrayCount,
            bool isSeconds,
            int displayOrder,
            decimal? payPerTray,
            string freshOuterUnitCode,
            string freshInnerUnitCode,
            bool? archived,
            string innerContainerName,
            string outerContainerName,
            string divisionCode)
        {
            // Both checks run before any property is set, so a bad description leaves no partly
            // built object; allowed lengths are 1 to 50 and 1 to 15 characters inclusive.
            if (!IsValidDescription(description))
            {
                throw new ArgumentException("Description must be between 1 and 50 characters");
            }
            if (!IsValidPayslipDescription(payslipDesc))
            {
                throw new ArgumentException("Payslip description must be between 1 and 15 characters");
            }

            PunnetTypeId = punnetTypeId;
            Description = description;
            PayslipDesc = payslipDesc;
            Weight = weight;
            DefaultTrayCount = defaultTrayCount;
            IsSeconds = isSeconds;
            DisplayOrder = displayOrder;
            PayPerTray = payPerTray;
            FreshOuterUnitCode = freshOuterUnitCode;
            FreshInnerUnitCode = freshInnerUnitCode;
            Archived = archived;
            InnerContainerName = innerContainerName;
            OuterContainerName = outerContainerName;
            DivisionCode = divisionCode;
        }

        /// <summary>
        /// The ProtoMember numbers are the field tags in the serialized data; changing or reusing
        /// one breaks reading data written with the old numbering.
        /// </summary>
        [ProtoMember(1)]
        public int PunnetTypeId
        {
            get;
            private set;
        }

        [ProtoMember(2)]
        public string Description
        {
            get;
            private set;
        }

        [ProtoMember(3)]
        public string PayslipDesc
        {
            get;
            private set;
        }


        [ProtoMember(4)]
        public int Weight
        {
            get;
            private set;
        }

        [ProtoMember(5)]
        public int DefaultTrayCount
        {
            get;
            private set;
        }

        [ProtoMember(6)]
        public bool IsSeconds
        {
            get;
            private set;
        }

        [ProtoMember(7)]
        public int DisplayOrder
        {
            get;
            private set;
        }

        [ProtoMember(8)]
        public decimal? PayPerTray
        {
            get;
            private set;
        }

        [ProtoMember(9)]
        public string FreshOuterUnitCode
        {
            get;
            private set;
        }

        [ProtoMember(10)]
        public string FreshInnerUnitCode
        {
            get;
            private set;
        }

        [ProtoMember(11)]
        public bool? Archived
        {
            get;
            private set;
        }

        [ProtoMember(12)]
        public string InnerContainerName
        {
            get;
            private set;
        }

        [ProtoMember(13)]
        public string OuterContainerName
        {
            get;
            private set;
        }

        [ProtoMember(14)]
        public string DivisionCode
        {
            get;
            private set;
        }

        #region equality and hashcode
        /// <summary>
        /// Equality rests on PunnetTypeId alone, so two instances with different descriptions or
        /// pay rates but the same id count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            PunnetType punnetTypeObj = obj as PunnetType;
            if (punnetTypeObj == null)
                return false;
            return PunnetTypeId == punnetTypeObj.PunnetTypeId;
        }

        public bool Equals(PunnetType p)
        {
            if (p == null)
                return false;
            return (PunnetTypeId == p.PunnetTypeId);
        }

        /// <summary>
        /// Returns the id itself, matching Equals so equal objects always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (PunnetTypeId);
        }
        #endregion

        #region static

        public static bool IsValidDescription(string desc)
        {
            return (desc.Length <= 50 && desc.Length > 0);
        }

        public static bool IsValidPayslipDescription(string desc)
        {
            return (desc.Length <= 15 && desc.Length > 0);
        }

        /// <summary>
        /// Keeps the caller's casing and tests endings on a lowercased copy in this order: "Glass"
        /// becomes "Glasses", "Bus" is returned unchanged, "Box" becomes "Boxes", "Berry" becomes
        /// "Berries" because r is not a vowel, "Tray" becomes "Trays" because a is, and anything
        /// else such as "Punnet" gets "s". The "ss" test must come before "s" or "Glass" would come
        /// back unchanged. Null gives null.
        /// </summary>
        public static string Pluralise(string? containerName)
        {
            if (containerName == null) return null;
            var lower = containerName.ToLower(); // Handle other endings if required by other customers ie. Hinge, judge etc
            return
                lower.EndsWith("ss") ? containerName + "es" :
                lower.EndsWith("s") ? containerName ?? "" :
                lower.EndsWith("x") ? containerName + "es" :
                lower.EndsWith("y") && (!isVowel(lower[lower.Length - 2])) ? containerName.Substring(0, containerName.Length - 1) + "ies" :
                containerName + "s";
        }

        /// <summary>
        /// Lowercase only, which is enough because Pluralise passes characters taken from the
        /// lowercased name.
        /// </summary>
        static char[] vowels = ['a', 'e', 'i', 'o', 'u'];
        public static bool isVowel(char x)
        {
            return vowels.Contains(x);
        }
        #endregion
    }
}
