/*
 * Pairs an issued punnet type with an optional replacement and exposes the type that actually
 * counts, which is the replacement when one is set. GetEffectivePunnetTypeSet reduces a list of
 * such pairs to distinct effective types ordered by PayslipDesc, judging duplicates by
 * PunnetType's own equality.
 */
using Yummy.List;

namespace Yummy.Packing.PunnetIssue
{
    public class PunnetTypeIssue
    {
        public PunnetTypeIssue(PunnetType punnetType, PunnetType replacedBy)
        {
            PunnetType = punnetType;
            ReplacementPunnetType = replacedBy;
        }

        public PunnetType PunnetType { get; private set; }

        public PunnetType ReplacementPunnetType { get; private set; }

        public PunnetType EffectivePunnetType { get => ReplacementPunnetType ?? PunnetType; }

        public static PunnetType[] GetEffectivePunnetTypeSet(PunnetTypeIssue[] typesIssued)
        {
            var punTypes = typesIssued.Select(a => a.EffectivePunnetType).Distinct().OrderBy(a => a.PayslipDesc);
            return punTypes.ToArray();
        }
    }
}
