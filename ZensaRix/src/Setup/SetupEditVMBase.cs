/*
 * Gives each setup row its edit state and six commands. Edit stores ToInstance as the backup and
 * then sets IsBeingEdited; cancel calls the derived RecoverFromBackup if a backup exists. Save,
 * Delete, Archive and Unarchive do no work themselves: each pushes this row into a subject that
 * the owning page subscribes to. Any change to IsBeingEdited or Archived re-evaluates the five
 * commands that depend on state.
 */
using Prism.Commands;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Editable row of a setup page. Edit keeps a backup of the row, cancel puts it back, and
    /// save, delete, archive and unarchive are handed to the page through the observables.
    /// </summary>
    public abstract class SetupEditVMBase<T> : BindableBase, ISetupThingEditVM
    {
        /// <summary>
        /// Fixed at construction and combined with IsBlank in DeleteCommand's check.
        /// </summary>
        private readonly bool canDelete;
        private bool isBeingEdited;
        private bool archived;
        /// <summary>
        /// One subject per request; each pushes the row itself so that one page handler can serve
        /// many rows.
        /// </summary>
        private readonly Subject<SetupEditVMBase<T>> saveSubject = new();
        private readonly Subject<SetupEditVMBase<T>> deleteSubject = new();
        private readonly Subject<SetupEditVMBase<T>> archiveSubject = new();
        private readonly Subject<SetupEditVMBase<T>> unarchiveSubject = new();

        /// <summary>The row as it was when editing started.</summary>
        protected T _backupToRecoverFrom;

        protected SetupEditVMBase(bool canDelete, bool isBlank, bool isArchivable = false)
        {
            this.canDelete = canDelete;
            IsBlank = isBlank;
            IsArchivable = isArchivable;
            // Offered only while the row is editable and not already in edit mode.
            EditCommand = new DelegateCommand(ExecuteEdit, () => IsEditable && !IsBeingEdited);
            CancelEditCommand = new DelegateCommand(ExecuteCancelEdit, () => IsBeingEdited);
            // The method group binds to the virtual CanSaveChanges, so a derived class's stricter
            // rule applies from the start.
            SaveCommand = new DelegateCommand(() => saveSubject.OnNext(this), CanSaveChanges);
            // A blank (unsaved) row cannot be deleted. Neither input ever changes, so
            // RaiseCommands leaves this command out.
            DeleteCommand = new DelegateCommand(() => deleteSubject.OnNext(this), () => this.canDelete && !IsBlank);
            ArchiveCommand = new DelegateCommand(() => archiveSubject.OnNext(this), GetCanArchive);
            UnarchiveCommand = new DelegateCommand(() => unarchiveSubject.OnNext(this), GetCanUnarchive);
        }

        public abstract string EntityTitle { get; }
        public abstract int EntityIdDisplay { get; }
        public abstract T ToInstance();

        /// <summary>
        /// Defaults to true; derived classes may override it or set it.
        /// </summary>
        public virtual bool IsEditable { get; protected set; } = true;
        public bool IsBlank { get; }
        public bool IsArchivable { get; }

        public bool IsBeingEdited
        {
            get => isBeingEdited;
            set
            {
                // Notifies and re-raises the commands on every set, even when the value is
                // unchanged.
                isBeingEdited = value;
                OnPropertyChanged(nameof(IsBeingEdited));
                RaiseCommands();
            }
        }

        public bool Archived
        {
            get => archived;
            set
            {
                archived = value;
                OnPropertyChanged(nameof(Archived));
                RaiseCommands();
            }
        }

        public DelegateCommand EditCommand { get; }
        public DelegateCommand CancelEditCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand ArchiveCommand { get; }
        public DelegateCommand UnarchiveCommand { get; }

        public IObservable<SetupEditVMBase<T>> SaveChangesRequested => saveSubject.AsObservable();
        public IObservable<SetupEditVMBase<T>> DeleteRequested => deleteSubject.AsObservable();
        public IObservable<SetupEditVMBase<T>> ArchiveRequested => archiveSubject.AsObservable();
        public IObservable<SetupEditVMBase<T>> UnarchiveRequested => unarchiveSubject.AsObservable();

        /// <summary>
        /// Returns default(T) until Edit has run once.
        /// </summary>
        public T GetBackup() => _backupToRecoverFrom;

        /// <summary>
        /// The base rule allows saving only while editing; overrides add their own conditions on
        /// top of it.
        /// </summary>
        protected virtual bool CanSaveChanges() => IsBeingEdited;
        /// <summary>
        /// Archive and Unarchive exclude each other through Archived, and both need an archivable,
        /// saved row.
        /// </summary>
        protected virtual bool GetCanArchive() => IsArchivable && !IsBlank && !Archived;
        protected virtual bool GetCanUnarchive() => IsArchivable && !IsBlank && Archived;

        /// <summary>Puts the fields back from the backup taken when editing started.</summary>
        public virtual void RecoverFromBackup() { }

        private void ExecuteEdit()
        {
            // The backup is taken before the flag is raised, so the commands enabled by editing
            // always find a backup when reached through Edit.
            _backupToRecoverFrom = ToInstance();
            IsBeingEdited = true;
        }

        private void ExecuteCancelEdit()
        {
            // IsBeingEdited has a public setter, so edit mode can start without a backup; recovery
            // is then skipped.
            if (_backupToRecoverFrom != null)
                RecoverFromBackup();
            // A row whose recovery locks it is offered Edit again; a getter-only override stays as it is.
            IsEditable = true;
            // Cleared last, so the commands are re-evaluated against the restored fields.
            IsBeingEdited = false;
        }

        private void RaiseCommands()
        {
            EditCommand?.RaiseCanExecuteChanged();
            CancelEditCommand?.RaiseCanExecuteChanged();
            SaveCommand?.RaiseCanExecuteChanged();
            ArchiveCommand?.RaiseCanExecuteChanged();
            UnarchiveCommand?.RaiseCanExecuteChanged();
        }
    }
}
