/*
 * Builds a selectable list of locations behind a ListCollectionView. LoadAll supplies the full
 * set, and SetActive, NoActive or NonArchived mark a subset active; each of these rebuilds the
 * list through assemble. The list starts with an All item, groups locations under host and region
 * headers depending on how many there are, and ends with a More... item when only part of the set
 * is active. Selection changes push the selected location ids through the CurrentChanged
 * observable, while picking More... widens the list back to every location. LoadAll must run
 * first, because allLocations is only set there.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Windows.Data;

using Prism.Mvvm;

using Yummy.List;
using Yummy.Central;
using System.Linq;

namespace Yummy.WpfShell.Common
{
    public class FancyLocationVM : BindableBase
    {
        public FancyLocationVM(Organisation homeOrg)
        {
            this.homeOrg = homeOrg;
            listItems = new ObservableCollection<LocationItemDisplayVM>();

            this.Locations = new ListCollectionView(listItems);
            // assemble detaches and reattaches this handler around each rebuild.
            this.Locations.CurrentChanged += Locations_CurrentChanged;

            activeLocations = new List<Location>();
            
        }
 
        /// <summary>
        /// This is true when the active subset is smaller than the full set. It reads allLocations,
        /// so it needs LoadAll first.
        /// </summary>
        public bool ActiveMode => (activeLocations.Count() < allLocations.Count());

        /// <summary>
        /// The ids are derived from the last current item. An Id of -1 gives no ids, an Id of -9
        /// gives a single 0, a region gives all its location ids, and a host gives every location
        /// id across its regions. Anything else, including no selection, gives an empty array.
        /// </summary>
        public int[] SelectedIds
        {
            get
            {
                switch (lastItem?.Thing)
                {
                    case Location l:
                        if (l.Id == -1)
                            return new int[] { };
                        if (l.Id == -9)
                            return new int[1];
                        return new[] { l.Id };

                    case Region r:
                        return r.Locations.Select(b=>b.Id).ToArray();

                    case HostFarm h:
                        return h.Regions.SelectMany(a=>a.Locations).Select(b=>b.Id).ToArray();

                    default:
                        return new int[] { };
                }
            }
        }


        // internals
        private Location[] allLocations;
        /// <summary>
        /// This is the subset shown in the list, drawn only from allLocations.
        /// </summary>
        private List<Location> activeLocations;

        public ListCollectionView Locations { get; private set; }

        private ObservableCollection<LocationItemDisplayVM> listItems; // bound to Locations, always

        private Organisation homeOrg;

        /// <summary>
        /// This is the current item as of the last selection event or rebuild. assemble matches
        /// against it to keep the selection across rebuilds.
        /// </summary>
        private LocationItemDisplayVM lastItem;

        public IObservable<int[]> CurrentChanged { get { return this.currentChanged.AsObservable(); } } 

         /// <summary>
         /// Emits the ids of each selection. Nothing is emitted during a rebuild, because the
         /// handler is detached then.
         /// </summary>
         Subject<int[]> currentChanged = new Subject<int[]>();

        private void Locations_CurrentChanged(object sender, EventArgs e)
        {
            this.lastItem = this.Locations.CurrentItem as LocationItemDisplayVM;

            // Selecting the filler publishes no ids. NoActive rebuilds with every location, the
            // filler is no longer listed, so the rebuild falls back to All without publishing.
            if (this.lastItem?.LocationId == Location.LOCATION_ID_FILLER_MORE) // id of the 'more...' disabled filler
            {
                this.NoActive();
                return;
            }
            currentChanged.OnNext(this.SelectedIds);
        }


        public void LoadAll( IEnumerable<Location> locations)
        {
            this.allLocations = locations.ToArray();
            NoActive();
        }

        public void SetActive( int[] locIds)
        {
            this.activeLocations.Clear();
            // locIds entries with no matching location are ignored. Duplicates in locIds add
            // nothing extra, because the filter runs over allLocations.
            this.activeLocations.AddRange(this.allLocations.Where(x => locIds.Contains(x.Id)));

            this.RaisePropertyChanged("ActiveMode");
            assemble();
        }

        public void NoActive()
        {
            this.activeLocations.Clear();
            this.activeLocations.AddRange(this.allLocations);

            this.RaisePropertyChanged("ActiveMode");
            assemble();
        }

        public void NonArchived()
        {
            this.activeLocations.Clear();
            this.activeLocations.AddRange(this.allLocations.Where(x => !x.IsArchived) );

            this.RaisePropertyChanged("ActiveMode");
            assemble();
        }

        private void  assemble()
        { 
            // Detached so that Clear, Add and the repositioning below do not fire selection events
            // for items that are only there during the rebuild.
            this.Locations.CurrentChanged -= Locations_CurrentChanged;

            this.listItems.Clear();
            this.listItems.Add(new LocationItemDisplayVM(-1, "All", Location.Empty("All")));

            var orgs = Location.GetHostOrgs( this.activeLocations, this.homeOrg.Code, "Main farm");

            // One host with one region lists its locations flat. One host with several regions
            // goes through assembleRegions. Several hosts each get a header item followed by their
            // regions.
            if (orgs.Count() == 1)
            {
                if (orgs.First().Regions.Count() == 1)
                {
                    this.assembleLocations(orgs.First().Regions.First());
                }
                else
                {
                    this.assembleRegions(orgs.First());
                }
            }
            else
            {
                foreach (var orgy in orgs)
                {
                    this.listItems.Add(new LocationItemDisplayVM(null, orgy.HostCode, orgy));
                    this.assembleRegions(orgy);
                }
            }
            
            // The More... item is added only while a subset is active.
            if( ActiveMode)
                this.listItems.Add(new LocationItemDisplayVM(-9, "More..." ,Location.Empty("More...")));

            // move to last
            LocationItemDisplayVM movetothis = this.listItems.FirstOrDefault<LocationItemDisplayVM>( a => a.IsRegion == this.lastItem?.IsRegion && a.IsHost == this.lastItem?.IsHost && this.lastItem?.Name == a.Name);
            // The match is by kind and name, not by reference, because every item was just
            // recreated. With no match, the selection falls back to the first item, All.
            if (movetothis != null)
                this.Locations.MoveCurrentTo(movetothis);
            else
                this.Locations.MoveCurrentToFirst();

            // This is set here because the handler was detached and did not record the move.
            this.lastItem = this.Locations.CurrentItem as LocationItemDisplayVM;

            this.Locations.CurrentChanged += Locations_CurrentChanged;
        }

        private void assembleLocations(Region region)
        {
            foreach (var location in region.Locations)
            {
                this.listItems.Add(new LocationItemDisplayVM(location.Id, location.LocationName, location));
            }
        }

        private void assembleRegions( HostFarm host)
        {
            // Region headers appear only when there is more than one region and at least one
            // region holds a number of locations other than one. For example, three regions with
            // one location each are listed flat.
            bool showRegions = !host.Regions.All(r => r.Locations.Count() == 1) && host.Regions.Count() > 1;

            foreach (var region in host.Regions)
            {
                if(showRegions)
                    this.listItems.Add(new LocationItemDisplayVM(null, region.RegionName, region));

                this.assembleLocations(region);
            }
        }

    }

}
