/*
 * Keeps division rows in the database at fullPath, matched by DivisionCode. Calls are run one at a
 * time by a per-instance async lock, and each call uses its own short-lived
 * ClientDataStoreContext. Clearing and bulk inserting run in explicit transactions that roll back
 * on any exception, while remove and update are single raw SQL statements. Every write logs an
 * exception and returns false instead of throwing. DbSyncHelper keeps the sync time under the
 * division entry name.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Yummy.Logging;
using Yummy.List;
using System;
using Yummy.Types;

namespace GalviVan.DataStore
{
	public class DivisionDataStore : IBasicDatastore<Division>
	{
		private string fullPath;
		private ILoggerFacade logger;
		private const string syncEntryName = "division";

		Nito.AsyncEx.AsyncLock mutex = new();

		public DivisionDataStore(string fullPath, ILoggerFacade logger)
		{
			this.fullPath = fullPath;
			this.logger = logger;
		}

		public async Task<IEnumerable<Division>> GetAllAsync()
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					// Rows are read untracked and gathered into a list before the context is
					// disposed.
					return await db.Division.AsNoTracking().ToListAsync();
				}
			}
		}

		public async Task<bool> ClearAsync()
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
				    // If the delete throws, the transaction is rolled back, the error is logged
				    // and false is returned.
				    using (var transaction = db.Database.BeginTransaction())
				    {
						try
						{
							await db.Database.ExecuteSqlRawAsync(
									@"
                                    Delete from Division
                               ");
							transaction.Commit();
						}
						catch(Exception ex)
						{
							transaction.Rollback();
							logger.Error(ex);
							return false;
						}
					}
					await db.SaveChangesAsync();
				}
			}

			return true;
		}

		public async Task<bool> RemoveAsync(Division thing)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					try
					{
						// DivisionCode alone picks the row; if nothing matches, nothing is deleted
						// and true is still returned.
						await db.Database.ExecuteSqlRawAsync(
								@"
                                    Delete from [Division]
                                    Where DivisionCode = {0}
                               ",
								thing.DivisionCode
								);
					}
					catch (Exception ex)
					{
						logger.Error(ex);
						return false;
					}
					await db.SaveChangesAsync();
				}
			}

			return true;
		}

		public async Task<bool> InsertManyAsync(IEnumerable<Division> divisions)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
				    // All inserts share one transaction: a failing division rolls back the ones
				    // inserted before it in this call, and an empty sequence commits nothing and
				    // returns true.
				    using (var transaction = db.Database.BeginTransaction())
				    {
						try
						{
							foreach (var division in divisions)
							{
								await db.Database.ExecuteSqlRawAsync(
									@"
                                    Insert into [Division](DivisionCode,Name,IsDefault,Archived)
                                    Values({0},{1},{2},{3})
                               ",
									division.DivisionCode,
									division.Name,
									division.IsDefault,
									division.Archived
									);
							};
							transaction.Commit();
						}
						catch(Exception ex)
						{
							transaction.Rollback();
							logger.Error(ex);
							return false;
						}
					}
					await db.SaveChangesAsync();
				}
			}

			return true;
		}

		public async Task<bool> UpdateAsync(Division thing)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					try
					{
						// DivisionCode is argument {0} and only selects the row; Name, IsDefault
						// and Archived are {1} to {3}.
						await db.Database.ExecuteSqlRawAsync(
								@"
                                    Update [Division]
                                    Set 
                                        Name = {1},
                                        IsDefault = {2},
                                        Archived = {3}
                                    Where DivisionCode = {0}
                               ",
								thing.DivisionCode,
								thing.Name,
								thing.IsDefault,
								thing.Archived
								);
						// Here SaveChangesAsync sits inside the try, so an exception from it is
						// logged and turned into false rather than reaching the caller.
						await db.SaveChangesAsync();
					}
					catch (Exception ex)
					{
						logger.Error(ex);
						return false;
					}
				}
			}

			return true;
		}

		public async Task<DateTimeOffset?> GetSyncTimeAsync()
		{
			using (await  mutex.LockAsync())
			{
				using (var db = new ClientDataStoreContext(fullPath))
				{
					var result = await DbSyncHelper.GetSyncTimeAsync(db, syncEntryName);

					// An unsuccessful helper result becomes null.
					return result.Success ? result.Result : null;
				}
			}
		}

		public async Task SetSyncTimeAsync(DateTimeOffset time)
		{
			using (await mutex.LockAsync())
			{
				using (var db = new ClientDataStoreContext(fullPath))
				{
					// No try block: an exception from the helper reaches the caller.
					await DbSyncHelper.SetSyncTimeAsync(db, time, syncEntryName);
				}
			}
		}

		public async Task<ResultMessage> ClearSyncInfo()
		{
			using (await mutex.LockAsync())
			{
				using (var db = new ClientDataStoreContext(fullPath))
				{
					return await DbSyncHelper.ClearSyncInfo(db, syncEntryName);
				}
			}
		}
	}
}
