/*
 * Read-only contract for an entity editor: a title, a display id, saveable and blank flags, and
 * Prism save and delete commands.
 */
using Prism.Commands;

namespace ZensaRix.App
{
    public interface IEntityEditVM
    {
        string EntityTitle { get; }
        int EntityIdDisplay { get; }
        bool IsSaveable { get; }
        bool IsBlank { get; }
        DelegateCommand SaveCommand { get; }
        DelegateCommand DeleteCommand { get; }
    }
}
