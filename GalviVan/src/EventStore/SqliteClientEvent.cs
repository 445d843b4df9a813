// Written before nullable reference types: its text columns take nulls, as the event store's migrations made them.
#nullable disable
using System;
using Yummy.Central;
using Yummy.Serialisation;




namespace GalviVan.EventStore
{
    /// <summary>
    /// Row shape of one event in the local SQLite store. Synced marks whether it has been uploaded,
    /// and Id gives the local order that the store's queries sort by.
    /// </summary>
    public class SqliteClientEvent
    {        
        public long                 Id                  { get; set; }
        public Guid                 EventId             { get; set; }
        public Guid?                AggregateId         { get; set; }
        public string               Data                { get; set; }
        public string               EventType           { get; set; }
        public long?                Version             { get; set; }
        public bool                 Synced              { get; set; }
        public string               OrgCode             { get; set; }
        public string               Username            { get; set; }
        public string               StationName         { get; set; }
        public DateTimeOffset       Time                { get; set; }
        public int?                 Stream              { get; set; }



        /// <summary>
        /// Id and Synced are not carried over; null is passed in the first and eleventh constructor
        /// positions, and the serialisation is always Json.
        /// </summary>
        public EventRecord ToClientEvent()
        {
            return new EventRecord(null,this.EventId,this.AggregateId,this.Data,this.EventType,this.Version,
                this.OrgCode,Username,StationName,this.Time,null,this.Stream,SerializationMethod.Json);
        }

        /// <summary>
        /// Builds a row from an event, leaving Id at its default and taking the Synced flag from
        /// the caller.
        /// </summary>
        public static SqliteClientEvent FromClientEvent(EventRecord e, bool isSynced)
        {
            return new SqliteClientEvent()
            {
                EventId = e.EventId,
                AggregateId = e.AggregateId == null ? null : e.AggregateId.Value,
                
                Data = e.Data,
                EventType = e.EventType,
                Version = e.Version,
                Synced=isSynced,
                OrgCode=e.OrgCode,
                Username = e.Username,
                StationName = e.StationName,
                Time = e.EventTime,
                Stream = e.Stream
            };
        }

    }
}
