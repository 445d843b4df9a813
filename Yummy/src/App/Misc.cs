/*
 * Defines two event types that carry saved settings as string key/value pairs on the LocalOrg
 * stream. SettingsSavedEvent also carries an effective date. LocalSettingsSavedEvent additionally
 * implements IStayLocal. Each event wraps itself for sending through Envelope<T>.Create with a
 * null last argument.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using Yummy.Serialisation;
using Yummy.Types;
namespace Yummy.App



{
	public class SettingsSavedEvent : IYummyEvent, IMessage
	{
		public int EventStream => (int)Streams.LocalOrg;
		public Guid Id { get; private set; }

		/// <summary>
		/// Holds the sequence passed to the constructor rather than a copy, so a lazily built
		/// sequence is enumerated again each time Settings is read.
		/// </summary>
		public IEnumerable<(string Key, string Value)> Settings { get; private set; }
		public DateTime EffectiveDate { get; private set; }
		public SettingsSavedEvent(Guid id, IEnumerable<(string Key, string Value)> settings, DateTime effectiveDate, int eventStream = (int)Streams.LocalOrg)
		{
			Id = id;
			Settings = settings;
			EffectiveDate = effectiveDate;
		}

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<SettingsSavedEvent>.Create(this, orgCode, username, stationName, null);
        }
    }

    public class LocalSettingsSavedEvent : IYummyEvent, IMessage,IStayLocal
    {
        public int EventStream => (int)Streams.LocalOrg;
        public Guid Id { get; private set; }

        /// <summary>
        /// Same reference-holding behaviour as SettingsSavedEvent.Settings, without an effective
        /// date.
        /// </summary>
        public IEnumerable<(string Key, string Value)> Settings { get; private set; }
      
        public LocalSettingsSavedEvent(Guid id, IEnumerable<(string Key, string Value)> settings, int eventStream = (int)Streams.LocalOrg)
        {
            Id = id;
            Settings = settings;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<LocalSettingsSavedEvent>.Create(this, orgCode, username, stationName, null);
        }
    }
}
