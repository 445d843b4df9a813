/*
 * Holds a timesheet activity as the domain model, built from TimesheetActivityDto or through
 * Empty. Two activities count as equal when their Ids match. The constructor enforces the
 * description length rule. The Is* properties classify the activity by comparing SystemCode with
 * ActivitySystemCodes. FromDto fills any optional DTO values that are missing with defaults.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Work
{
    /// <summary>
    /// SkipConstructor makes protobuf-net create instances without running the constructor, so
    /// deserialized activities skip the description check. AllFields serializes the backing fields
    /// of the auto-properties.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class TimesheetActivity
    {
        public TimesheetActivity(int id, string systemCode, string description, int order, string divisionCode, string glCode, bool isPiecemeal, bool archived, string category, bool isTeam, string orgCode)
        {
            if (!IsValidDescription(description))
                throw new ArgumentException($"Description must be between 1 and 50 characters");

            Id = id;
            SystemCode = systemCode;
            Description = description;
            Order = order;
            DivisionCode = divisionCode;
            GLCode = glCode;
            IsPiecemeal = isPiecemeal;
            Archived = archived;
            Category = category;
            IsTeam = isTeam;
            OrgCode = orgCode;
        }

        public int Id { get; private set; }
        public string SystemCode  { get; private set; }
        public string Description { get; private set; }
        public int Order { get; private set; }
        public string DivisionCode { get; private set; }
        public string GLCode { get; private set; }
        public bool IsPiecemeal { get; private set; }
        /// <summary>
        /// Hide it from the client so that they can no longer interact with it.
        /// </summary>
        public bool Archived { get; private set; }
        public string Category { get; private set; }
        public bool IsTeam { get; private set; }
        public string OrgCode { get; private set; }

        public bool IsClockOff => SystemCode == ActivitySystemCodes.ClockOff;
        public bool IsPicking => SystemCode == ActivitySystemCodes.Picking;
        public bool IsPacking => SystemCode == ActivitySystemCodes.Packing;
        public bool IsWet => SystemCode == ActivitySystemCodes.WetWeatherDay;

        /// <summary>
        /// Accepts lengths 1 through 50 inclusive: an empty string fails, a 50-character string
        /// passes and a 51-character string fails.
        /// </summary>
        public static bool IsValidDescription(string desc)
        {
            return desc.Length <= 50 && desc.Length > 0;
        }

        /// <summary>
        /// A missing Order becomes 999 and a missing Archived becomes false. OrgCode is always null
        /// because the DTO carries none.
        /// </summary>
        public static TimesheetActivity FromDto(TimesheetActivityDto activityDto)
        {
            return new TimesheetActivity(
                activityDto.Id,
                activityDto.SystemCode,
                activityDto.Description,
                activityDto.Order.HasValue ? activityDto.Order.Value : 999,
                activityDto.DivisionCode,
                activityDto.GLCode,
                activityDto.IsPiecemeal,
                activityDto.Archived.HasValue ? activityDto.Archived.Value : false,
                activityDto.Category,
                activityDto.IsTeam,
                null);
        }

        /// <summary>
        /// ToList runs FromDto over every item at once, so a DTO with a bad description throws here
        /// rather than during later enumeration.
        /// </summary>
        public static IEnumerable<TimesheetActivity> FromDtos(IEnumerable<TimesheetActivityDto> activityDtos)
        {
            return activityDtos.Select(FromDto).ToList();
        }

        /// <summary>
        /// Equality rests only on Id, so two activities with different descriptions but the same Id
        /// are equal. GetHashCode returns Id to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TimesheetActivity c = obj as TimesheetActivity;
            if (c == null)
                return false;

            return Id == c.Id;
        }

        public bool Equals(TimesheetActivity act)
        {
            if (act == null)
                return false;

            return Id == act.Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }

        /// <summary>
        /// Builds a placeholder with Id -1 and the given name as its description. The name must
        /// still be 1 to 50 characters long, or the constructor throws.
        /// </summary>
        public static TimesheetActivity Empty(string name)
        {
            return new TimesheetActivity(-1, null, name, 0, null, null, true, false, null, false, null);
        }
    }
}
