/*
 * Event raised for a punnet scan, carrying the scan's id, raw text, time and station; Envelop
 * wraps it for sending with the organisation code, user and station name the caller supplies.
 */
using Yummy.Types;

namespace Yummy.Packing.PunnetScanning;

public class PunnetScannedEvent :
	IYummyEvent, IMessage,
	IDontClogTheLog
{
	public int EventStream { get; private set; }

	private readonly Guid id;
	public Guid Id => id;

	private readonly string scanData;
	public string ScanData => scanData;

	private readonly DateTimeOffset scanTime;
	public DateTimeOffset ScanTime => scanTime;

	private readonly string stationName;
	public string StationName => stationName;

	public PunnetScannedEvent(Guid id, string scanData,
		DateTimeOffset scanTime, string stationName,
		int eventStream = 50)
	{
		this.id = id;
		this.scanData = scanData;
		this.scanTime = scanTime;
		this.stationName = stationName;
		EventStream = 50;
	}

	/// <summary>
	/// The stationName passed here goes into the envelope and is separate from the event's own
	/// StationName.
	/// </summary>
	public IEnvelope Envelop(string orgCode, string username, string stationName) =>
		Envelope<PunnetScannedEvent>.Create(this, orgCode, username, stationName);
}
