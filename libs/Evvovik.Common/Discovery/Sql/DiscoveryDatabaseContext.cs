using Microsoft.EntityFrameworkCore;
using Evvovik.Discovery.DTO;

namespace Evvovik.Discovery.Sql
{
    /// <summary>
    /// The discovery database: the registered services.
    /// </summary>
    public class DiscoveryDatabaseContext : DbContext
    {
        public DiscoveryDatabaseContext(DbContextOptions<DiscoveryDatabaseContext> options) : base(options)
        {
        }

        /// <summary>
        /// Gets or sets the registered services.
        /// </summary>
        public DbSet<ServiceRegistrationInfo> Services { get; set; }

        /// <summary>
        /// Creates or updates the schema of the database; an up-to-date database is left as it is.
        /// </summary>
        public void ApplyMigrations() => Database.Migrate();

        /// <inheritdoc />
        protected override void OnModelCreating(ModelBuilder modelBuilder) =>
            modelBuilder.Entity<ServiceRegistrationInfo>(entity =>
            {
                entity.ToTable("ServiceRegistrations");
                entity.Property<int>("Id");
                entity.HasKey("Id");
            });
    }
}
