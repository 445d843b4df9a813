/*
 * Each method awaits a single datastore call and returns its result unchanged, so nulls, empty
 * sequences and exceptions reach callers exactly as the store produces them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Work;

namespace GalviVan.Work;

/// <summary>
/// Read-only view over the local piecework batches, handing each call straight to the datastore.
/// </summary>
public class PieceworkLocalQuery
{
    private readonly PieceworkBatchDatastore store;

    /// <summary>
    /// The datastore is not checked; a null one is stored and only fails when a query method first
    /// dereferences it.
    /// </summary>
    public PieceworkLocalQuery(PieceworkBatchDatastore notesDatastore)
    {
        store = notesDatastore;
    }

    public async Task<IEnumerable<PieceworkLocalBatch>> GetAllPiecemealNotes()
    {
        return await store.GetNotesAsync();
    }

    public async Task<PieceworkLocalBatch> GetPiecemealNote(Guid id)
    {
        return await store.GetNoteAsync(id);
    }

    /// <summary>
    /// noteId is handed to the store unchanged.
    /// </summary>
    public async Task<IEnumerable<LocalPieceworkRecord>> GetRecords(Guid noteId)
    {
        return await store.GetRecordsAsync(noteId);
    }

    public async Task<IEnumerable<LocalPieceworkRecord>> GetAllRecords()
    {
        return await store.GetAllRecordsAsync();
    }
}
