/*
 * Message sent over Service Bus once a QA tray photo has been uploaded. It carries the photo's
 * metadata plus the uploaded location, and is built from a QAMetadataDto and the uploader's
 * result.
 */
using System;

namespace GalviVan.QAPictures.DTO
{
    public class PickTrayPhotoUploaded : IDeepMessage
    {
        public PickTrayPhotoUploaded(Guid MessageId, string FarmCode, DateTimeOffset TakenAt, string PhotoUrl, int? EmployeeId, Guid CultivarGuid, int TrayDefinitionId, int? BlockId, string StationName)
        {
            this.MessageId = MessageId;
            this.FarmCode = FarmCode;
            this.TakenAt = TakenAt;
            this.PhotoUrl = PhotoUrl;
            this.EmployeeId = EmployeeId;
            this.CultivarGuid = CultivarGuid;
            this.TrayDefinitionId = TrayDefinitionId;
            this.BlockId = BlockId;
            this.StationName = StationName;
        }

        /// <summary>
        /// The syncer also uses this as the Service Bus MessageId.
        /// </summary>
        public Guid MessageId { get; set; }
        public string FarmCode { get; set; }
        public DateTimeOffset TakenAt { get; set; }
        /// <summary>
        /// The syncer fills this with the relative year/month/day/file path that the uploader
        /// returns, not a full URL.
        /// </summary>
        public string PhotoUrl { get; set; }

        /// <summary>
        /// EmployeeId and BlockId may be null, while CultivarGuid and TrayDefinitionId must always
        /// have a value.
        /// </summary>
        public int? EmployeeId { get; set; }
        public Guid CultivarGuid { get; set; }
        public int TrayDefinitionId { get; set; }
        public int? BlockId { get; set; }
        public string StationName { get; set; }
    }
}
