/*
 * Keeps contract grower rows in the database at fullPath, using the same per-instance async lock,
 * new context per call and log-and-return-false error handling as the other datastores. Rows are
 * matched by Id for removal and update. ClearAsync and InsertManyAsync run inside an explicit
 * transaction that is rolled back on any exception. Reads return untracked entities straight from
 * the ContractGrower set, and DbSyncHelper keeps the sync time under this table's entry name.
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
	public class ContractGrowerDataStore : IBasicDatastore<ContractGrower>
	{
		private string fullPath;
		private ILoggerFacade logger;
		private const string syncEntryName = "contractgrower";

		/// <summary>
		/// Instance field, not static: it orders calls on this object only.
		/// </summary>
		Nito.AsyncEx.AsyncLock mutex = new();

		public ContractGrowerDataStore(string fullPath, ILoggerFacade logger)
		{
			this.fullPath = fullPath;
			this.logger = logger;
		}

		public async Task<bool> ClearAsync()
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
				    // The delete runs in a transaction, so a failure is rolled back before it is
				    // logged and false is returned.
				    using (var transaction = db.Database.BeginTransaction())
				    {
						try
						{
							await db.Database.ExecuteSqlRawAsync(
									@"
                                    Delete from ContractGrower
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

		public async Task<bool> RemoveAsync(ContractGrower thing)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					try
					{
						// Deletes the row whose Id matches; an unknown Id deletes nothing and
						// still returns true.
						await db.Database.ExecuteSqlRawAsync(
								@"
                                    Delete from ContractGrower
                                    Where Id = {0}
                               ",
								thing.Id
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

		public async Task<IEnumerable<ContractGrower>> GetAllAsync()
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					// ToListAsync reads all rows before the context is disposed at the end of the
					// using block.
					return await db.ContractGrower.AsNoTracking().ToListAsync();
				}
			}
		}
		
		public async Task<bool> InsertManyAsync(IEnumerable<ContractGrower> things)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
				    // All inserts share one transaction, so a failure on any grower rolls back
				    // those already inserted in this call and the table keeps its previous
				    // contents.
				    using (var transaction = db.Database.BeginTransaction())
				    {
						try
						{
							foreach (var grower in things)
							{
								await db.Database.ExecuteSqlRawAsync(
									@"
                                    Insert into [ContractGrower](Id,Abbreviation,Name,IsActive,OrgCode)
                                    Values({0},{1},{2},{3},{4})
                               ",
									grower.Id,
									grower.Abbreviation,
									grower.Name,
									grower.IsActive,
									grower.OrgCode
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

		public async Task<bool> UpdateAsync(ContractGrower thing)
		{
			using (await mutex.LockAsync())
			{
				using (ClientDataStoreContext db = new ClientDataStoreContext(fullPath))
				{
					try
					{
						// Id is argument {0} and is used only in the Where clause; the other four
						// columns are overwritten. If no Id matches, nothing changes and the
						// result is still true.
						await db.Database.ExecuteSqlRawAsync(
								@"
                                    Update [ContractGrower]
                                    Set 
                                        Abbreviation = {1},
                                        Name = {2},
                                        IsActive = {3},
                                        OrgCode = {4}
                                    Where Id = {0}
                               ",
								thing.Id,
								thing.Abbreviation,
								thing.Name,
								thing.IsActive,
								thing.OrgCode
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
