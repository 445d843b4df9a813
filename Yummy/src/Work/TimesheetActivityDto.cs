/*
 * Two protobuf contracts carry timesheet activities over the wire and convert to and from
 * TimesheetActivity. TimesheetActivityDto includes IsTeam. TimesheetActivityDtoBackCompat omits
 * it, so its ToReal makes every activity a non-team one. Both make Order and Archived nullable so
 * that payloads without those values can still be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProtoBuf;
using Yummy.Work;

namespace Yummy.Work
{
    /// <summary>
    /// With implicit fields, the serialized members come from the public properties rather than
    /// from declared numbers. Adding, removing or renaming a property can therefore change how
    /// existing payloads map onto the class.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class TimesheetActivityDto
    {
        public int Id { get; set; }
        public string SystemCode { get; set; }
        public string Description { get; set; }
        public int? Order { get; set; }
        public string DivisionCode { get; set; }
        public string GLCode { get; set; }
        public bool IsPiecemeal { get; set; }
        /// <summary>
        /// Nullable for back compat with previous versions of the class.
        /// </summary>
        public bool? Archived { get; set; }
        public string Category { get; set; }
        public bool IsTeam { get; set; }

        /// <summary>
        /// A missing Order becomes 99 here, not the 999 used by TimesheetActivity.FromDto. The
        /// constructor still checks the description, so an empty or over-long one throws.
        /// </summary>
        public TimesheetActivity ToReal()
        {
            return new TimesheetActivity(Id, SystemCode, Description, Order.HasValue ? Order.Value : 99, DivisionCode, GLCode, IsPiecemeal, Archived.GetValueOrDefault(false), Category, IsTeam, null);
        }

        /// <summary>
        /// OrgCode is not copied, so it comes back null after a round trip through the DTO. Order
        /// and Archived are always set here and are never null.
        /// </summary>
        public static TimesheetActivityDto FromReal(TimesheetActivity a)
        {
            return new TimesheetActivityDto()
            {
                Id = a.Id,
                SystemCode = a.SystemCode,
                Description = a.Description,
                Order = a.Order,
                DivisionCode = a.DivisionCode,
                GLCode = a.GLCode,
                IsPiecemeal = a.IsPiecemeal,
                Archived = a.Archived,
                Category = a.Category,
                IsTeam = a.IsTeam
            };
        }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class TimesheetActivityDtoBackCompat
    {
        public int Id { get; set; }
        public string SystemCode { get; set; }
        public string Description { get; set; }
        public int? Order { get; set; }
        public string DivisionCode { get; set; }
        public string GLCode { get; set; }
        public bool IsPiecemeal { get; set; }
        /// <summary>
        /// Nullable for back compat with previous versions of the class.
        /// </summary>
        public bool? Archived { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// IsTeam is always false because this contract has no field for it.
        /// </summary>
        public TimesheetActivity ToReal()
        {
            return new TimesheetActivity(Id, SystemCode, Description, Order.HasValue ? Order.Value : 99, DivisionCode, GLCode, IsPiecemeal, Archived.GetValueOrDefault(false), Category, false, null);
        }

        public static TimesheetActivityDtoBackCompat FromReal(TimesheetActivity a)
        {
            return new TimesheetActivityDtoBackCompat()
            {
                Id = a.Id,
                SystemCode = a.SystemCode,
                Description = a.Description,
                Order = a.Order,
                DivisionCode = a.DivisionCode,
                GLCode = a.GLCode,
                IsPiecemeal = a.IsPiecemeal,
                Archived = a.Archived,
                Category = a.Category
            };
        }
    }
}
