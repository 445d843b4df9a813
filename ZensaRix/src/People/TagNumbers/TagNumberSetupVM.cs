/*
 * Loads every tag number and all locations, builds a TagNumberDomainModel from them, and shows its
 * regions through a ListCollectionView. The current item of that view is the region being worked
 * on. The Editor assigns tags through CurrentRegion and LoadAsync, while taking a tag back and
 * clearing a region send their own commands and reload after a success. Each reload replaces Model
 * and Regions with new objects, and the two property notifications make bound views pick them up.
 * Card printing writes a PDF through TagNumberReporter and opens it with the shell.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;
using GalviVan.Work;
using Prism.Commands;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Reporter;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.People.TagNumbers;

namespace ZensaRix.People
{
    /// <summary>
    /// Tag numbers tab of the people screen: the tag numbers of each region and who holds them.
    /// New assignments are made through Editor; a tag can be taken back, a region cleared, and
    /// tag cards printed to PDF.
    /// </summary>
    public class TagNumberSetupVM : NavigationViewModelBase, IPeoplePage
    {
        private readonly FarmAppSettings farmApp;
        private readonly IMessageStream messageStream;
        private readonly TagNumberWebQuery tagNumberQuery;
        private readonly ILocationQuery locationQuery;

        public TagNumberSetupVM(FarmAppSettings farmApp, IMessageStream messageStream, TagNumberWebQuery tagNumberQuery,
                                ILocationQuery locationQuery, IEmployeeClient employeeQuery)
        {
            Title = "Tag Numbers";
            this.farmApp = farmApp;
            this.messageStream = messageStream;
            this.tagNumberQuery = tagNumberQuery;
            this.locationQuery = locationQuery;
            Editor = new TagNumberEditVM(this, messageStream, employeeQuery);
            UnassignTagCommand = new DelegateCommand(ExecuteUnassignTag);
            ClearRegionTagsCommand = new DelegateCommand(ExecuteClearRegionTags);
            PrintCardsCommand = new DelegateCommand(ExecutePrintCards);
        }

        public DelegateCommand UnassignTagCommand { get; }
        public DelegateCommand ClearRegionTagsCommand { get; }
        public DelegateCommand PrintCardsCommand { get; }

        private TagNumber selectedTag;
        public TagNumber SelectedTag { get => selectedTag; set { selectedTag = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Defaults to colour cards until unticked.
        /// </summary>
        private bool cardsInColour = true;
        public bool CardsInColour { get => cardsInColour; set { cardsInColour = value; RaisePropertyChanged(); } }

        public TagNumberDomainModel Model { get; private set; }
        public ListCollectionView Regions { get; private set; }
        public TagNumberEditVM Editor { get; }
        /// <summary>
        /// Null before the first successful load, and whenever no region is current.
        /// </summary>
        public TagNumberRegion CurrentRegion => Regions?.CurrentItem as TagNumberRegion;

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public async Task LoadAsync()
        {
            var tags = await tagNumberQuery.PullAllAsync();
            // On failure the previous Model and Regions stay, so the screen keeps showing the last
            // good data.
            if (!tags.Success)
            {
                Message = tags.Message;
                return;
            }
            // The region value is saved before Regions is replaced, so the same region can be
            // selected again after the rebuild.
            var current = CurrentRegion?.Region;
            Model = TagNumberDomainModel.Create(await locationQuery.GetAllAsync(), tags.Result);
            Regions = new ListCollectionView(Model.TagNumberRegions);
            // Example: region B is current and still exists after the reload, so B stays current.
            // If B is gone, the first region becomes current.
            Regions.MoveCurrentTo(Model.TagNumberRegions.FirstOrDefault(r => r.Region == current) ?? Model.TagNumberRegions.FirstOrDefault());
            RaisePropertyChanged(nameof(Model));
            RaisePropertyChanged(nameof(Regions));
            // Counts the tags of all regions together, not just the current region.
            Message = $"{tags.Result.Count()} tag numbers";
        }

        private async void ExecuteUnassignTag()
        {
            if (SelectedTag == null) { Message = "Choose a tag"; return; }
            // Kept in a local so the message after the reload names the tag that was taken back.
            var tag = SelectedTag;
            var result = await messageStream.SendAsync(new UnassignTagCommand(Guid.NewGuid(), tag));
            if (!result.Success) { Message = result.Message; return; }
            await LoadAsync();
            Message = $"Tag {tag.Number} taken back";
        }

        private async void ExecuteClearRegionTags()
        {
            // Read before the await so the message names the region that was cleared.
            var region = CurrentRegion;
            if (region == null) { Message = "Choose a region"; return; }
            var result = await messageStream.SendAsync(new ClearRegionTagsCommand(Guid.NewGuid(), region.Region));
            if (!result.Success) { Message = result.Message; return; }
            await LoadAsync();
            Message = $"Tags of {region.RegionDisplayName} cleared";
        }

        /// <summary>
        /// Prints the chosen tag's card, or the cards of every tag of the region when none is chosen.
        /// </summary>
        private async void ExecutePrintCards()
        {
            var region = CurrentRegion;
            if (region == null) { Message = "Choose a region"; return; }
            // With no tag chosen, every tag of the region is printed in number order: tags 12, 3
            // and 7 print as 3, 7, 12.
            var numbers = SelectedTag != null ? new[] { SelectedTag.Number } : region.Tags.Select(t => t.Number).OrderBy(n => n).ToArray();
            try
            {
                var reporter = await TagNumberReporter.Create(farmApp.OutputFolder, farmApp.Logger);
                // The file name holds the region and the time to the minute, so two prints in the
                // same minute pass the same name.
                var file = await reporter.GenerateCards(numbers, 1, CardsInColour, $"tagcards-{region.Region}-{DateTime.Now:yyyy-MM-dd HHmm}");
                Message = "Cards saved to " + file;
                // UseShellExecute true opens the PDF in the program registered for that file type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }
        }
    }
}
