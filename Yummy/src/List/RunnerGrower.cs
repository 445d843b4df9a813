/*
 * Holds a grower's two identifiers, description, notes and optional edit and creation times.
 */
using System;

namespace Yummy.List
{
    public class RunnerGrower
    {
        public RunnerGrower(
            Guid growerId,
            int growerId2,
            string description,
            string notes,
            DateTime? lastEditDate,
            DateTime? creationDate)
        {
            GrowerId = growerId;
            GrowerId2 = growerId2;
            Description = description;
            Notes = notes;
            LastEditDate = lastEditDate;
            CreationDate = creationDate;
        }

        /// <summary>
        /// The two identifiers are fixed once constructed, while description, notes and the dates
        /// have public setters and can be changed by any caller.
        /// </summary>
        public Guid GrowerId { get; private set; }
        public int GrowerId2 { get; private set; }

        public string Description { get; set; }
        public string Notes { get; set; }
        public DateTime? LastEditDate { get; set; }
        public DateTime? CreationDate { get; set; }
    }
}
