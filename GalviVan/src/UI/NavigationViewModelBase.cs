using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace GalviVan.UI
{
    /// <summary>ViewModel base class for screen viewmodels tied to views via naming convention</summary>
    public abstract class NavigationViewModelBase : Yummy.Types.BindableBase, INavigationAware
    {
        /// <summary>
        /// Derived view models push screen state changes through this subject; callers see only the
        /// observable.
        /// </summary>
        protected readonly Subject<ScreenStates> stateSubject = new Subject<ScreenStates>();
        public virtual string Title { get; protected set; }
        /// <summary>Observable stream of screen states</summary>
        public IObservable<ScreenStates> StateChanged { get { return this.stateSubject.AsObservable(); } }
        /// <summary>
        /// Empty hooks so derived screens override only the navigation events they need.
        /// </summary>
        public virtual void OnNavigatedTo() { }
        public virtual void OnNavigatedFrom() { }
        /// <summary>Informs the view model that the specific underlying dataset has changed.  Thie view model is responsible for handling these calls in a manner consistent with the process.</summary>
        public virtual void OnDataChanged(Type t)
        {
        }
        /// <summary>Hides OnPropertyChanged so that child classes are not required to require the the Sytem.Runtime.CompilerServices.CallerMemberNameattribute on their parameter to fill that value.</summary>
        public virtual void RaisePropertyChanged([CallerMemberName] string propertName = null)
        {
            // CallerMemberName fills the property name when called from a setter without an
            // argument.
            OnPropertyChanged(propertName);
        }
    }

}
