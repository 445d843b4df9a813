/*
 * Follows the scan events of one cage through the stages field, transport, weigh, cold room and
 * pack, and turns them into one CageOrbit record. AddEvent sends each scan, by its type or its
 * Status text, to a per-stage method. That method checks the current State, keeps the scan in that
 * stage's slot and moves State on. A scan that comes out of order sets State to "end", returns
 * false and is not stored. After that, AddEvent throws, so callers stop at the first false and
 * call BlastOff, which reads the stored scans and the stage slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Yummy.Picking
{
    public class CageEventStateMachine
    {

        /// <summary>
        /// Holds one of "begin", "field", "transport", "weigh", "cold room", "pack" or "end".
        /// </summary>
        public String State { get; private set; }

        public int CageNumber { get; private set; }

        /// <summary>
        /// Only the RangeStart values are read, in AddWeighEvent.
        /// </summary>
        private IEnumerable<CageType> cageTypes;
        List<ICageScan> scans = new List<ICageScan>();

        /// <summary>
        /// Stay null until their stage is seen, and BlastOff then gives null times and places for
        /// that stage.
        /// </summary>
        CageScanDisplay firstScan;
        CageScanDisplay lastScan;
        CageScanDisplay truckScan;
        CageScanDisplay coldScan;
        CageScanDisplay packScan;
        CageWeighDisplay weighScan;


        public CageEventStateMachine(int cageNumber, IEnumerable<CageType> cageTypes)
        {
            this.cageTypes = cageTypes;
            this.CageNumber = cageNumber;
            this.State = "begin";
        }

        /// <summary>
        /// Scans with any other Status, or of any other scan type, return true and are stored
        /// without a change of State.
        /// </summary>
        public bool AddEvent(ICageScan scan)
        {
            if (this.State == "end")
            {
                throw new InvalidOperationException("state machine has ended");
            }

            var cont = true;

            // Weigh scans are chosen by type; all other scans by an exact, case-sensitive match on
            // Status.
            if (scan is CageWeighDisplay)
            {
                cont = this.AddWeighEvent(scan as CageWeighDisplay);
            }
            else if (scan is CageScanDisplay)
            {
                var csd = scan as CageScanDisplay;

                if (csd.Status == "field")
                {
                    cont = this.AddFieldEvent(scan as CageScanDisplay);
                }
                else if (csd.Status == "transport")
                {
                    cont = this.AddTransportEvent(scan as CageScanDisplay);
                }
                else if (csd.Status == "cold room")
                {
                    cont = this.AddColdroomEvent(scan as CageScanDisplay);
                }
                else if (csd.Status == "pack")
                {
                    cont = this.AddPackEvent(scan as CageScanDisplay);
                }

            }
            // A rejected scan is left out, so Scans in the record holds only accepted events.
            if (cont) {  this.scans.Add(scan);  }
            
            return cont;
        }

        /// <summary>
        /// Repeated field scans only move lastScan, so firstScan and lastScan bound the fill time.
        /// A field scan after any later stage ends the machine.
        /// </summary>
        public bool AddFieldEvent(CageScanDisplay scan)
        {
            bool cont = true;
            switch (this.State)
            {
                // first field scan
                case "begin":
                    this.firstScan = scan;
                    this.lastScan = scan;
                    this.State = "field";
                    break;
                case "field":
                    this.lastScan = scan;
                    this.State = "field";
                    break;
                default:
                    this.State = "end";
                    cont = false;
                    break;
            }

            return cont;
        }

        /// <summary>
        /// A cage is loaded once; a second transport scan, or one after weighing, ends the machine.
        /// </summary>
        public bool AddTransportEvent(CageScanDisplay scan)
        {
            bool cont = true;
            switch (this.State)
            {
                case "begin":
                case "field":
                    this.truckScan = scan;
                    this.State = "transport";
                    break;
                default:
                    this.State = "end";
                    cont = false;
                    break;
            }

            return cont;
        }

        /// <summary>
        /// A cold room scan may come straight from begin, but a second one, or one after pack, ends
        /// the machine.
        /// </summary>
        public bool AddColdroomEvent(CageScanDisplay scan)
        {
            bool cont = true;

            switch (this.State)
            {
                case "begin":
                case "field":
                case "transport":
                case "weigh":
                    this.coldScan = scan;
                    this.State = "cold room";
                    break;
                default:
                    this.State = "end";
                    cont = false;
                    break;
            }

            return cont;
        }




        public bool AddPackEvent(CageScanDisplay scan)
        {
            bool cont = true;

            switch (this.State)
            {
                case "begin":
                case "field":
                case "transport":
                case "weigh":
                case "cold room":
                    this.packScan = scan;
                    this.State = "pack";
                    break;
              
                case "pack":
                    // packScan is never moved on a repeat, so the 24-hour limit counts from the
                    // first pack scan. For example, scans at 0h, 20h and 25h accept the second and
                    // end on the third.
                    var duration = scan.ScannedAt - this.packScan.ScannedAt;
                    if (duration.TotalMinutes > 1440)
                    {
                        cont = false;
                    }
                    this.State = cont ? "pack" : "end";
                    break;
                default:
                    
                    this.State = "end";
                    cont = false;
                    break;
            }

            return cont;
        }






        public bool AddWeighEvent(CageWeighDisplay scan)
        {
            bool cont = true;

            switch (this.State)
            {
                case "begin":
                case "field":
                case "transport":
                {
                    
                    this.weighScan = scan;
                    this.State = "weigh";
                    break;
                }
                case "weigh":
                {
                    // Unlike pack, weighScan moves forward on each accepted repeat, so the
                    // 60-minute limit applies between neighbouring weighs. For example, 10:00,
                    // 10:50 and 11:40 are all accepted.
                    var duration = scan.ScannedAt - this.weighScan.ScannedAt;
                    // Any repeat weigh also ends the machine when the cage number equals some cage
                    // type's RangeStart.
                    if ((duration).TotalMinutes > 60 ||
                        this.cageTypes.Select(a => a.RangeStart).Contains(this.CageNumber) )
                    {
                        cont = false;
                    }
                    this.State = cont ? "weigh" : "end";
                    if (!cont) { break; }
                    this.weighScan = scan;
                    break;
                }                
              
                // Weighing after the cold room sets State back to "weigh", which lets another cold
                // room scan follow.
                case "cold room":
                {
                    this.weighScan = scan;
                    this.State = "weigh";
                    break;
                }

                default:
                {
                    
                    this.State = "end";
                    cont = false;
                    break;
                }

            }

         

            return cont;
        }



        /// <summary>
        /// Throws when no scan was accepted. The cage and division fields come from the first
        /// stored scan. FillCount prefers the last weigh. EmptyTrayWeight falls back to 0, while
        /// the weights stay null without a weigh.
        /// </summary>
        public CageOrbit BlastOff()
        {
            if (this.scans.Count == 0)
            {
                throw new InvalidOperationException("must add some cage events to the machine");
            }
            CageScanDisplay first = (CageScanDisplay)this.scans.First();
           

            var rec = new CageOrbit(
               CageNumber: CageNumber,
               CageTypeName: first.CageTypeName,
               ContainerName: first.ContainerName,
               TrayContainerName: first.TrayContainerName,
               FillCount: weighScan?.FillCount ?? first.FillCount,
               FillCapacity: first.FillCapacity,
               DivisionCode: first.DivisionCode,
               DivisionName: first.DivisionName,
               CageWeight: first.CageWeight,
               FruitWeight: first.FruitWeight,
               EmptyTrayWeight: weighScan?.EmptyTrayWeight ?? 0,
               GrossWeight: weighScan?.GrossWeight,
               NetWeight: weighScan?.GetNetWeight(),
               FillTimeStart: firstScan?.ScannedAt,
               FillTimeEnd: lastScan?.ScannedAt,
               FillLocation: firstScan?.LocationName,
               FillStation: firstScan?.StationName,
             
               LoadedTime: truckScan?.ScannedAt,
               WeighedTime: weighScan?.ScannedAt,
               WeighLocation: weighScan?.LocationName,
               WeighStation: weighScan?.StationName,
               StoredTime: coldScan?.ScannedAt,
               PackTime: packScan?.ScannedAt,
               Scans: scans);

            return rec;
        }
    }
}
