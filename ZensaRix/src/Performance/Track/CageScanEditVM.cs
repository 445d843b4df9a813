/*
 * Backs an edit form for one cage scan or cage weigh record and turns it into a CageWeighedEvent.
 * LoadLists fills the lookup collections, and Load or New then fills the editable properties.
 * Setters cascade in a fixed chain: a cage number picks a cage type, the cage type picks a tray
 * definition, capacity and cage weight, and the tray definition picks a division and empty tray
 * weight. Any change to a weight or the fill count recomputes the net weight. The scan moment is
 * kept in step across ScannedAt, ScannedDate, ScannedTime and ScannedOffset. Read validates the
 * state and builds the event.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Yummy.List;
using Yummy.Picking;


namespace ZensaRix.Performance.Track
{
  public class CageScanEditVM : BindableBase
  {
    /// <summary>
    /// Record last passed to Load; it is used only to expose CageScanId, which stays null until a
    /// record is loaded.
    /// </summary>
    private CageScanDisplay scan;
    public ObservableCollection<CageType> CageTypes { get; private set; } = new ObservableCollection<CageType>();
    public ObservableCollection<Division> Divisions = new ObservableCollection<Division>();
    public ObservableCollection<Location> Locations { get; private set; } = new ObservableCollection<Location>();
    public ObservableCollection<TrayDefinition> TrayDefinitions = new ObservableCollection<TrayDefinition>();

    public CageScanEditVM(IEnumerable<CageType> cageTypes, IEnumerable<Location> locations, IEnumerable<Division> divisions, IEnumerable<TrayDefinition> trayDefinitions)
    {
      LoadLists(cageTypes, locations, divisions, trayDefinitions);
      // Starts with the same default status that New uses.
      Status = "weigh";
    }

    private string message;
    public string Message
    {
      get { return message; }
      set { message = value; RaisePropertyChanged(nameof(Message)); }
    }
    public int? CageScanId { get { return scan?.CageScanId; } }
    private int? cageNumber;
    public int? CageNumber
    {
      get { return cageNumber; }
      set
      {
        cageNumber = value;
        // Lifted comparisons are false when the number is null, so clearing the number clears the
        // cage type and everything that cascades from it. Where ranges overlap, the first type in
        // list order wins; for example, 1050 matches a type with range 1000–1999.
        var selected = CageTypes.FirstOrDefault(a => a.RangeStart <= cageNumber && cageNumber <= a.RangeEnd);
        SelectedCageType = selected;
        RaisePropertyChanged(nameof(CageNumber));
      }
    }
    private CageType cageType;
    public CageType SelectedCageType
    {
      get { return cageType; }
      set
      {
        cageType = value;
        RaisePropertyChanged(nameof(SelectedCageType));
        // Tray definition is set first because its setter also sets the division and empty tray
        // weight; capacity and cage weight become null when no type is selected.
        SelectedTrayDefinition = TrayDefinitions.FirstOrDefault(a => a.Id == cageType?.TrayDefinitionId);
        FillCapacity = cageType?.FillCapacity;
        CageWeight = cageType?.CageWeight;
      }
    }
    private TimeSpan scannedOffset;
    public TimeSpan ScannedOffset
    {
      get { return scannedOffset; }
      set { scannedOffset = value; RaisePropertyChanged(nameof(ScannedOffset)); }
    }
    private DateTime scannedDate;
    public DateTime ScannedDate
    {
      get { return scannedDate; }
      // Keeps the current time of day and offset, so editing only the date leaves the time
      // unchanged.
      set { setScannedAt(new DateTimeOffset(value.Year, value.Month, value.Day, scannedAt.Hour, scannedAt.Minute, scannedAt.Second, scannedAt.Millisecond, scannedOffset)); RaisePropertyChanged(nameof(ScannedDate)); }
    }
    private string scannedTime;
    public string ScannedTime
    {
      get { return scannedTime; }
      set { setScanTime(value); RaisePropertyChanged(nameof(ScannedTime)); }
    }
    private DateTimeOffset scannedAt;
    public DateTimeOffset ScannedAt
    {
      get { return scannedAt; }
      set { setScannedAt(value); RaisePropertyChanged(nameof(ScannedAt)); }
    }
    private Division division;
    public Division SelectedDivision
    {
      get { return division; }
      set { division = value; RaisePropertyChanged(nameof(SelectedDivision)); }
    }
    private Location location;
    public Location SelectedLocation
    {
      get { return location; }
      set { location = value; RaisePropertyChanged(nameof(SelectedLocation)); }
    }
    private string blockName;
    public string BlockName
    {
      get { return blockName; }
      set { blockName = value; RaisePropertyChanged(nameof(BlockName)); }
    }
    private string status;
    public string Status
    {
      get { return status; }
      set { status = value; RaisePropertyChanged(nameof(Status)); }
    }
    private TrayDefinition trayDefinition;
    public TrayDefinition SelectedTrayDefinition
    {
      get { return trayDefinition; }
      set
      {
        trayDefinition = value;
        RaisePropertyChanged(nameof(SelectedTrayDefinition));
        SelectedDivision = Divisions.FirstOrDefault(a => a.DivisionCode == trayDefinition?.DivisionCode);
        // Converts the definition's EmptyWeight to decimal? so it feeds the net weight
        // calculation.
        EmptyTrayWeight = (decimal?)trayDefinition?.EmptyWeight;
      }
    }
    private int? fillCount;
    public int? FillCount
    {
      get { return fillCount; }
      // Fill count scales the tray deduction, so net weight is recomputed.
      set { fillCount = value; RaisePropertyChanged(nameof(FillCount)); processWeight(); }
    }
    private int? fillCapacity;
    public int? FillCapacity
    {
      get { return fillCapacity; }
      set { fillCapacity = value; RaisePropertyChanged(nameof(FillCapacity)); }
    }
    private decimal? cageWeight;
    public decimal? CageWeight
    {
      get { return cageWeight; }
      set
      {
        cageWeight = value;
        // Weight setters raise no change of their own; processWeight raises it for all four
        // weights.
        processWeight();
      }
    }
    private decimal? emptyTrayWeight;
    public decimal? EmptyTrayWeight
    {
      get { return emptyTrayWeight; }
      set
      {
        emptyTrayWeight = value;
        processWeight();
      }
    }
    private decimal? grossWeight;
    public decimal? GrossWeight
    {
      get { return grossWeight; }
      set
      {
        grossWeight = value;
        processWeight();
      }
    }
    private decimal? netWeight;
    public decimal? NetWeight
    {
      get { return netWeight;}
      set
      {
        netWeight = value;
        // The assigned value is replaced at once by processWeight, so NetWeight always reflects
        // the derived figure.
        processWeight();
      }
    }

   
    public void LoadLists(IEnumerable<CageType> cageTypes, IEnumerable<Location> locations, IEnumerable<Division> divisions, IEnumerable<TrayDefinition> trayDefinitions)
    {
      // Collections are refilled in place so bound lists update; current selections are left as
      // they are.
      CageTypes.Clear();
      Locations.Clear();
      Divisions.Clear();
      TrayDefinitions.Clear();
      foreach (var ct in cageTypes)
        CageTypes.Add(ct);
      foreach (var dv in divisions)
        Divisions.Add(dv);
      foreach (var dv in locations)
        Locations.Add(dv);
      foreach(var dv in trayDefinitions)
        TrayDefinitions.Add(dv);
    }
    public void Load(CageScanDisplay scan)
    {
      // Clears weights so values from a previously loaded weigh do not carry over; load's cascade
      // then sets EmptyTrayWeight from the tray definition.
      EmptyTrayWeight = null;
      GrossWeight = null;
      load(scan);
    }
    public void Load(CageWeighDisplay weigh)
    {
      EmptyTrayWeight = weigh?.EmptyTrayWeight;
      GrossWeight = weigh?.GrossWeight;
      load(weigh);
      // load's cage type cascade overwrites EmptyTrayWeight with the tray definition's value, so
      // the weigh's own value is applied again, keeping the definition's value when the weigh has
      // none.
      EmptyTrayWeight = weigh?.EmptyTrayWeight ?? EmptyTrayWeight;

    }
    private void load(CageScanDisplay scan)
    {
      this.scan = scan;
      // The number first selects a type by range; the next lines then override it with the
      // record's own cage type id.
      CageNumber = scan?.CageNumber;
      ScannedAt = scan.ScannedAt;
      SelectedCageType = CageTypes.FirstOrDefault(a => a.CageTypeId == scan?.CageTypeId);
      // Keeps the division that the tray definition cascade chose; the record's DivisionCode is
      // used only when that gave none.
      SelectedDivision = SelectedDivision ?? Divisions.FirstOrDefault(a => a.DivisionCode == scan?.DivisionCode);
      SelectedLocation = Locations.FirstOrDefault(a => a.LocationName == scan?.LocationName);
      BlockName = scan?.BlockName;
      Status = scan?.Status;
      FillCount = scan?.FillCount;
      // Falls back to the selected type's capacity when the record has none.
      FillCapacity = scan?.FillCapacity ?? SelectedCageType?.FillCapacity;
      // The record's cage weight replaces the type's value, even when it is null.
      CageWeight = scan?.CageWeight;
    }
    public void New(DateTime date, string status="weigh")
    {
      setScannedAt(new DateTimeOffset(date, DateTimeOffset.Now.Offset));
      // Clearing the number cascades through cage type and tray definition, clearing the division,
      // capacity and weights.
      CageNumber = null;
      BlockName = null;
      FillCount = null;
      GrossWeight = null;
      Status = status;
    }
    
    private void processWeight()
    {
      // Lifted decimal arithmetic gives null when any operand is null. Example: gross 500, cage
      // 80, fill 10, tray 2.5 gives 500 − 80 − 25 = 395.
      netWeight = (grossWeight - cageWeight) - (FillCount * EmptyTrayWeight);
      RaisePropertyChanged(nameof(EmptyTrayWeight));
      RaisePropertyChanged(nameof(CageWeight));
      RaisePropertyChanged(nameof(GrossWeight));
      RaisePropertyChanged(nameof(NetWeight));
    }
    private void setScannedAt(DateTimeOffset dt)
    {
      scannedAt = dt;
      scannedDate = dt.Date;
      // The text shows only hours and minutes, so seconds do not appear in ScannedTime.
      scannedTime = $"{dt:HH:mm}";
      scannedOffset = dt.Offset;
      RaisePropertyChanged(nameof(ScannedAt));
      RaisePropertyChanged(nameof(ScannedDate));
      RaisePropertyChanged(nameof(ScannedTime));
    }
    private void setScanTime(string stime)
    {
      var date = scannedDate;
      DateTime time;
      // Parses the text against the current ScannedDate; for example "14:30" gives 14:30:00 on
      // that day in the stored offset, with seconds always zeroed.
      if (DateTime.TryParse($"{scannedDate:yyyy-MM-dd} {stime}", out time))
      {
        scannedAt = new DateTimeOffset(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0, scannedOffset);
        scannedTime = stime;
      }
      else
      {
        // On a parse failure, time holds its default value, so the scan moves to midnight of the
        // same day and the text is cleared.
        scannedTime = "";
        scannedAt = new DateTimeOffset(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0, scannedOffset);
      }
      RaisePropertyChanged(nameof(ScannedAt));
      RaisePropertyChanged(nameof(ScannedDate));
      RaisePropertyChanged(nameof(ScannedTime));
    }

    /// <summary>
    /// Checks run in a fixed order and report only the first problem found; msg stays null unless
    /// every check passes.
    /// </summary>
    public bool Read(out CageWeighedEvent msg, out string error)
    {
      error = null;
      msg = null;
      if (cageType == null)
        error = "no type selected";
      else if (!cageNumber.HasValue)
        error = "no number given";
      else if (!(cageType.RangeStart <= CageNumber && CageNumber <= cageType.RangeEnd))
        error = "Number is out of range for selected type";
      else if (!FillCount.HasValue)
        error = "fill count not set";
      else if (!FillCapacity.HasValue)
        error = "fill capacity not set";
      else if (division == null)
        error = "invalid division, bad setup.";
      else if (location == null)
        error = "no location given";
      else if (!CageWeight.HasValue)
        error = "invalid cage weight";
      else if (!EmptyTrayWeight.HasValue)
        error = "invalid tray weight";
      else if (!GrossWeight.HasValue)
        error = "invalid gross weight";
      else if (trayDefinition == null)
        error = "no tray definition";
      // trayDefinition is checked above and must be non-null here, since only its Id is
      // read.
      if(error==null) 
        msg = new CageWeighedEvent(Guid.NewGuid(),
          CageNumber.Value, cageType.CageTypeId, ScannedAt,
          division.DivisionCode, location.Id, BlockName,
          Status, trayDefinition.Id, FillCount.Value, FillCapacity.Value,
          (decimal)CageWeight.Value, (decimal)EmptyTrayWeight.Value, (decimal)GrossWeight.Value, EventStream: 40);
      return (error == null);
    }
  }
}
