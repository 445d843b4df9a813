/*
 * Edit contract for setup items, with a title, a display id, editing and archive flags, and Prism
 * commands for each action.
 */
using Prism.Commands;

namespace ZensaRix.Setup
{
    public interface ISetupThingEditVM
    {
        string EntityTitle { get; }
        int EntityIdDisplay { get; }

        bool IsBeingEdited { get; }

        bool IsEditable { get; }

        bool IsBlank { get; }

        /// <summary>
        /// IsArchivable and Archived are separate flags, so archive support is reported apart from
        /// the current archived state.
        /// </summary>
        bool IsArchivable { get; }

        bool Archived { get; }

        DelegateCommand EditCommand { get; }

        DelegateCommand CancelEditCommand { get; }

        DelegateCommand SaveCommand { get; }

        DelegateCommand DeleteCommand { get; }

        DelegateCommand ArchiveCommand { get; }
    }
}
