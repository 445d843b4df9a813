/*
 * Defines the command and event messages for adding, editing and deleting cultivars and fields and
 * for moving fields to a year. Each command keeps its id and payload in readonly fields. Accept
 * turns a command into the matching event, carrying over the same id and payload. Envelop wraps a
 * command or event through Envelope<T>.Create with the organisation code, username and station
 * name. Every event reports an EventStream of 102.
 */
using System;
using System.Collections.Generic;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Agronomy
{
    #region Commands


    /// <summary>
    /// Adds a cultivar
    /// </summary>
    public class AddCultivarCommand : IYummyCommand
    {
        /// <summary>
        /// Set once in the constructor; Accept copies it into the event and Envelop passes it to
        /// Envelope.Create.
        /// </summary>
        private readonly Guid id;
        private readonly Cultivar cultivar;

        public AddCultivarCommand(Guid id, Cultivar cultivar)
        {
            this.id = id;
            this.cultivar = cultivar;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar Cultivar { get { return this.cultivar; } }

        /// <summary>
        /// Builds a CultivarAddedEvent with this command's id and cultivar; each call creates a new
        /// event object that holds the same cultivar.
        /// </summary>
        public CultivarAddedEvent Accept()
        {
            return new CultivarAddedEvent(this.id, this.cultivar, 
                102);
        }
        /// <summary>
        /// Unlike the add, edit and delete field commands, passes the id as an extra last argument
        /// to Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username,  string stationName)
        {
            return Envelope<AddCultivarCommand>.Create(this, orgCode, 
               username, stationName, this.id);
        }
    }
    /// <summary>
    /// Adds a field
    /// </summary>
    public class AddFieldCommand : IYummyCommand
    {
        /// <summary>
        /// Becomes the event id when Accept runs; Envelop does not pass it on.
        /// </summary>
        private readonly Guid id;
        private readonly Field field;

        public AddFieldCommand(Guid id, Field field)
        {
            this.id = id;
            this.field = field;
        }

        public Guid Id { get { return this.id; } }
        public Field Field { get { return this.field; } }

        /// <summary>
        /// Uses the Create overload without an id, so only the command, org code, username and
        /// station name go into the envelope.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<AddFieldCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// Gives a FieldAddedEvent with the same id and Field instance.
        /// </summary>
        public FieldAddedEvent Accept()
        {
            return new FieldAddedEvent(this.id, this.field);
        }
    }

    /// <summary>
    /// Deletes a cultivar
    /// </summary>
    public class DeleteCultivarCommand : IYummyCommand
    {
        private readonly Guid id;
        /// <summary>
        /// Holds the whole cultivar being removed rather than only its guid, so the event can carry
        /// all of its data.
        /// </summary>
        private readonly Cultivar cultivar;

        public DeleteCultivarCommand(Guid id, Cultivar cultivar)
        {
            this.id = id;
            this.cultivar = cultivar;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar Cultivar { get { return this.cultivar; } }

        /// <summary>
        /// Same pattern as AddCultivarCommand.Accept, giving a CultivarDeletedEvent on stream 102.
        /// </summary>
        public CultivarDeletedEvent Accept()
        {
            return new CultivarDeletedEvent(this.id, this.cultivar, 
                102);
        }
        /// <summary>
        /// Passes the id to Create, as the other cultivar messages do.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<DeleteCultivarCommand>.Create(this, orgCode, 
               username, stationName, this.id);
        }
    }

    /// <summary>
    /// Deletes a field
    /// </summary>
    public class DeleteFieldCommand : IYummyCommand
    {
        private readonly Guid id;
        /// <summary>
        /// Holds the whole Field being removed, which is handed on unchanged to the event.
        /// </summary>
        private readonly Field field;

        public DeleteFieldCommand(Guid id, Field field)
        {
            this.id = id;
            this.field = field;
        }

        public Guid Id { get { return this.id; } }
        public Field Field { get { return this.field; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Like the other field commands, does not pass the id to Create.
            return Envelope<DeleteFieldCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// The resulting event holds the same id and Field as this command.
        /// </summary>
        public FieldDeletedEvent Accept()
        {
            return new FieldDeletedEvent(this.id, this.field);
        }
    }


    /// <summary>
    /// Edits a cultivar
    /// </summary>
    public class EditCultivarCommand : IYummyCommand
    {
        private readonly Guid id;
        /// <summary>
        /// Both the prior and the replacement cultivar are kept, so the event records the change
        /// from one state to the other.
        /// </summary>
        private readonly Cultivar oldCultivar;
        private readonly Cultivar newCultivar;

        public EditCultivarCommand(Guid id, Cultivar oldCultivar, Cultivar newCultivar)
        {
            this.id = id;
            this.oldCultivar = oldCultivar;
            this.newCultivar = newCultivar;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar OldCultivar { get { return this.oldCultivar; } }
        public Cultivar NewCultivar { get { return this.newCultivar; } }

        /// <summary>
        /// Passes both cultivars through in the same order, old first then new, with stream 102.
        /// </summary>
        public CultivarEditedEvent Accept()
        {
            return new CultivarEditedEvent(this.id, this.oldCultivar, this.newCultivar,
                102);
        }
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<EditCultivarCommand>.Create(this, orgCode, 
               username, stationName, this.id);
        }
    }

    /// <summary>
    /// Edits a field
    /// </summary>
    public class EditFieldCommand : IYummyCommand
    {
        private readonly Guid id;
        /// <summary>
        /// Field data before the edit; the new data sits alongside so the event records both
        /// states.
        /// </summary>
        private readonly Field oldFieldData;
        private readonly Field newFieldData;

        public EditFieldCommand(Guid id, Field oldFieldData, Field newFieldData)
        {
            this.id = id;
            this.oldFieldData = oldFieldData;
            this.newFieldData = newFieldData;
        }

        public Guid Id { get { return this.id; } }
        public Field OldFieldData { get { return this.oldFieldData; } }
        public Field NewFieldData { get { return this.newFieldData; } }

        /// <summary>
        /// Keeps the old-then-new order of the constructor arguments when building the event.
        /// </summary>
        public FieldEditedEvent Accept()
        {
            return new FieldEditedEvent(this.id, this.oldFieldData, this.newFieldData);
        }
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<EditFieldCommand>.Create(this, orgCode, username, stationName);
        }
    }

    /// <summary>
    /// Migrates fields to a year
    /// </summary>
    public class MigrateFieldsCommand : IYummyCommand
    {
        private readonly Guid id;
        /// <summary>
        /// Year the listed fields are moved to.
        /// </summary>
        private readonly int year;
        /// <summary>
        /// Field numbers to move; the list is stored by reference and not copied, so changes the
        /// caller makes later show here and in the event.
        /// </summary>
        private readonly List<int> fields;

        public MigrateFieldsCommand(Guid id, int year, List<int> fields)
        {
            this.id = id;
            this.year = year;
            this.fields = fields;
        }

        public Guid Id { get { return this.id; } }
        public int Year { get { return this.year; } }
        public List<int> Fields { get { return this.fields; } }

        /// <summary>
        /// The only field-related command that passes its id to Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<MigrateFieldsCommand>.Create(this, orgCode, 
               username, stationName, this.id);
        }

        /// <summary>
        /// Hands the same list instance on to the event.
        /// </summary>
        public FieldsMigratedEvent Accept()
        {
            return new FieldsMigratedEvent(this.id, this.year, this.fields);
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// A cultivar was added
    /// </summary>
    public class CultivarAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Cultivar cultivar;

        /// <summary>
        /// Private setter, so only the constructor assigns it; it always stores 102.
        /// </summary>
        public int EventStream { get; private set; }

        public CultivarAddedEvent(Guid id, Cultivar cultivar, int eventStream = 102)
        {
            this.id = id;
            this.cultivar = cultivar;
            this.EventStream = 102;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar Cultivar { get { return this.cultivar; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Passes the id to Create, like the cultivar commands.
            return Envelope<CultivarAddedEvent>.Create(this, orgCode, username, 
                stationName, this.id);
        }
    }

    /// <summary>
    /// A cultivar was deleted
    /// </summary>
    public class CultivarDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Cultivar cultivar;

        /// <summary>
        /// Private setter, assigned only in the constructor, which always stores 102.
        /// </summary>
        public int EventStream { get; private set; }

        public CultivarDeletedEvent(Guid id, Cultivar cultivar, int eventStream = 102)
        {
            this.id = id;
            this.cultivar = cultivar;
            this.EventStream = 102;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar Cultivar { get { return this.cultivar; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Includes the id as the extra Create argument.
            return Envelope<CultivarDeletedEvent>.Create(this, orgCode, username, 
                stationName, this.id);
        }
    }

    /// <summary>
    /// A cultivar was edited
    /// </summary>
    public class CultivarEditedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Cultivar oldCultivar;
        private readonly Cultivar newCultivar;

        /// <summary>
        /// Set only in the constructor, which always stores 102.
        /// </summary>
        public int EventStream { get; private set; }

        /// <summary>
        /// Keeps old and new cultivar data so whoever handles the event can see both states.
        /// </summary>
        public CultivarEditedEvent(Guid id, Cultivar oldCultivar, Cultivar newCultivar, int eventStream = 102)
        {
            this.id = id;
            this.oldCultivar = oldCultivar;
            this.newCultivar = newCultivar;
            this.EventStream = 102;
        }

        public Guid Id { get { return this.id; } }
        public Cultivar OldCultivar { get { return this.oldCultivar; } }
        public Cultivar NewCultivar { get { return this.newCultivar; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Passes the id to Create, matching EditCultivarCommand.
            return Envelope<CultivarEditedEvent>.Create(this, orgCode, username, 
                stationName, this.id);
        }
    }

    /// <summary>
    /// A field was added
    /// </summary>
    public class FieldAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Field field;

        /// <summary>
        /// Getter with no backing state; always 102, the same value the cultivar events store in
        /// their constructors.
        /// </summary>
        public int EventStream { get { return 102; } }

        public FieldAddedEvent(Guid id, Field field)
        {
            this.id = id;
            this.field = field;
        }

        public Guid Id { get { return this.id; } }
        public Field Field { get { return this.field; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Uses the Create overload without an id, like AddFieldCommand.
            return Envelope<FieldAddedEvent>.Create(this, orgCode, username, stationName);
        }
    }

    /// <summary>
    /// A field was deleted
    /// </summary>
    public class FieldDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Field field;

        /// <summary>
        /// Fixed at 102, so every field event reports the same stream as the cultivar events.
        /// </summary>
        public int EventStream { get { return 102; } }

        public FieldDeletedEvent(Guid id, Field field)
        {
            this.id = id;
            this.field = field;
        }

        public Guid Id { get { return this.id; } }
        public Field Field { get { return this.field; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Sent to Create without the id.
            return Envelope<FieldDeletedEvent>.Create(this, orgCode, username, stationName);
        }
    }

    /// <summary>
    /// A field was edited
    /// </summary>
    public class FieldEditedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly Field oldFieldData;
        private readonly Field newFieldData;

        /// <summary>
        /// Always 102; there is no constructor argument for it.
        /// </summary>
        public int EventStream { get { return 102; } }

        public FieldEditedEvent(Guid id, Field oldFieldData, Field newFieldData)
        {
            this.id = id;
            this.oldFieldData = oldFieldData;
            this.newFieldData = newFieldData;
        }

        public Guid Id { get { return this.id; } }
        public Field OldFieldData { get { return this.oldFieldData; } }
        public Field NewFieldData { get { return this.newFieldData; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Envelope built without the id, like EditFieldCommand.
            return Envelope<FieldEditedEvent>.Create(this, orgCode, username, stationName);
        }
    }

    /// <summary>
    /// Fields were migrated
    /// </summary>
    public class FieldsMigratedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly int year;
        private readonly List<int> fields;
        /// <summary>
        /// Public field set to the same list instance that is stored in the private fields field,
        /// giving callers the migrated field numbers.
        /// </summary>
        public List<int> Fields;

        /// <summary>
        /// Always 102, like the other events.
        /// </summary>
        public int EventStream { get { return 102; } }

        /// <summary>
        /// Takes the list passed from MigrateFieldsCommand.Accept without copying it.
        /// </summary>
        public FieldsMigratedEvent(Guid id, int year, List<int> fields)
        {
            this.id = id;
            this.year = year;
            this.fields = fields;
            this.Fields = fields;
        }

        public Guid Id { get { return this.id; } }
        public int Year { get { return this.year; } }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Unlike MigrateFieldsCommand.Envelop, does not pass the id to Create.
            return Envelope<FieldsMigratedEvent>.Create(this, orgCode, username, stationName);
        }
    }

    #endregion
}
