/*
 * Entity Framework Core context over a SQLite file holding client events and per-process records.
 * The Events table is keyed by Id, with indexes on Synced and Stream, and the Process table is
 * keyed by ProcessId.
 */
using Microsoft.EntityFrameworkCore;
using Yummy.Equipment;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.EventStore
{
    public class ClientEventContext : DbContext
    {
        private readonly string dbPath;

        public ClientEventContext(string path)
        {
            // Microsoft.Data.Sqlite accepts Filename as a connection string keyword for the
            // database file, so path is a plain file path.
            this.dbPath = "Filename=" + path;
        }

        public DbSet<SqliteClientEvent> Events { get; set; }

        public DbSet<SqliteClientProcess> Process { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite(this.dbPath);

        protected override void OnModelCreating(ModelBuilder builder)
        {
            var eventsBuilder = builder.Entity<SqliteClientEvent>().ToTable("Events");

            eventsBuilder.HasKey(a => a.Id);
            eventsBuilder.HasIndex(a => a.Synced);
            eventsBuilder.HasIndex(a=>a.Stream);

            builder.Entity<SqliteClientProcess>().ToTable("Process").HasKey(a => a.ProcessId);

            //make sure that system knows to include DateTimeOffset as a valid db type
            foreach (var entityType in builder.Model.GetEntityTypes())
            {
                // Skips the event entity itself.
                if (entityType.ClrType == typeof(SqliteClientEvent)) { continue; }

                foreach (var property in entityType.ClrType.GetProperties())
                {
                    // DateTimeOffset properties of every entity except SqliteClientEvent are
                    // stored through DateTimeOffsetToBinaryConverter as 64-bit integers;
                    // SqliteClientEvent keeps the provider's default mapping.
                    if (property.PropertyType != typeof(DateTimeOffset)) { continue; }

                    builder.Entity(entityType.Name)
                                .Property(property.Name)
                                    .HasConversion(new Microsoft.EntityFrameworkCore.Storage.ValueConversion.DateTimeOffsetToBinaryConverter());
                }

            }
        }
    }
}
