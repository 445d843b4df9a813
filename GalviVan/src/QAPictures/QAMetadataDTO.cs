/*
 * Holds the metadata for one QA tray photo as read from its JSON .meta sidecar file. The syncer
 * deserialises it and copies each field into a PickTrayPhotoUploaded message.
 */
using System;

namespace GalviVan.QAPictures
{
    public class QAMetadataDto
    {
        public QAMetadataDto(Guid MessageId, string FarmCode, DateTimeOffset TakenAt, int? EmployeeId, Guid CultivarGuid, int TrayDefinitionId, int? BlockId, string StationName)
        {
            this.MessageId = MessageId;
            this.FarmCode = FarmCode;
            this.TakenAt = TakenAt;
            this.EmployeeId = EmployeeId;
            this.CultivarGuid = CultivarGuid;
            this.TrayDefinitionId = TrayDefinitionId;
            this.BlockId = BlockId;
            this.StationName = StationName;
        }

        public Guid MessageId { get; set; }
        public string FarmCode { get; set; }
        /// <summary>
        /// Its clock time, with the offset ignored, chooses the year/month/day folder the photo is
        /// uploaded into.
        /// </summary>
        public DateTimeOffset TakenAt { get; set; }
        public int? EmployeeId { get; set; }
        public Guid CultivarGuid { get; set; }
        public int TrayDefinitionId { get; set; }
        public int? BlockId { get; set; }
        public string StationName { get; set; }
    }
}
