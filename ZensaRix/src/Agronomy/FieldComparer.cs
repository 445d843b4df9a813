/*
 * Sorts field edit view models for non-generic sorting: nulls first, then by location name, then
 * by cultivar division code, then by display name.
 */
using System.Collections;
using ZensaRix.Season.ViewModel;

namespace ZensaRix.Agronomy
{
    public class FieldComparer : IComparer
    {
        /// <inheritdoc />
        public int Compare(object x, object y)
        {
            // A null sorts before any field, and two nulls are equal.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            var fieldX = x as FieldEditViewModel;
            var fieldY = y as FieldEditViewModel;
            // Location is matched by reference, so two distinct location objects fall back to a
            // location name comparison.
            return object.ReferenceEquals(fieldX.Location,fieldY.Location) 
                ? (fieldX.Cultivar?.DivisionCode == fieldY.Cultivar?.DivisionCode ? string.Compare(fieldX.DisplayName, fieldY.DisplayName) : string.Compare(fieldX.Cultivar?.DivisionCode, fieldY.Cultivar?.DivisionCode)) 
                : string.Compare(fieldX.Location?.LocationName, fieldY.Location?.LocationName);
        }
    }
}
