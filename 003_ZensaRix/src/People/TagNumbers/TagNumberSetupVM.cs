using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;
using GalviVan.Work;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.People.TagNumbers;

namespace ZensaRix.People
{
    /// <summary>
    /// Tag numbers tab of the people screen: the tag numbers of each region and who holds them.
    /// New assignments are made through Editor.
    /// </summary>
    public class TagNumberSetupVM : NavigationViewModelBase, IPeoplePage
    {
        private readonly TagNumberWebQuery tagNumberQuery;
        private readonly ILocationQuery locationQuery;

        public TagNumberSetupVM(FarmAppSettings farmApp, IMessageStream messageStream, TagNumberWebQuery tagNumberQuery,
                                ILocationQuery locationQuery, IEmployeeClient employeeQuery)
        {
            Title = "Tag Numbers";
            this.tagNumberQuery = tagNumberQuery;
            this.locationQuery = locationQuery;
            Editor = new TagNumberEditVM(this, messageStream, employeeQuery);
        }

        public TagNumberDomainModel Model { get; private set; }
        public ListCollectionView Regions { get; private set; }
        public TagNumberEditVM Editor { get; }
        public TagNumberRegion CurrentRegion => Regions?.CurrentItem as TagNumberRegion;

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public async Task LoadAsync()
        {
            var tags = await tagNumberQuery.PullAllAsync();
            if (!tags.Success)
            {
                Message = tags.Message;
                return;
            }
            var current = CurrentRegion?.Region;
            Model = TagNumberDomainModel.Create(await locationQuery.GetAllAsync(), tags.Result);
            Regions = new ListCollectionView(Model.TagNumberRegions);
            Regions.MoveCurrentTo(Model.TagNumberRegions.FirstOrDefault(r => r.Region == current) ?? Model.TagNumberRegions.FirstOrDefault());
            RaisePropertyChanged(nameof(Model));
            RaisePropertyChanged(nameof(Regions));
            Message = $"{tags.Result.Count()} tag numbers";
        }
    }
}
