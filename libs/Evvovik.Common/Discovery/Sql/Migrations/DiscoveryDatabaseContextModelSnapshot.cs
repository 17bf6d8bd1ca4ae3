/*
 * Records the discovery model as EF Core migrations see it, and the next migration is computed as
 * the difference from this snapshot. It must stay in line with OnModelCreating in
 * DiscoveryDatabaseContext and with InitialCreate.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Evvovik.Discovery.Sql.Migrations
{
    /// <summary>
    /// The model that the migrations build.
    /// </summary>
    [DbContext(typeof(DiscoveryDatabaseContext))]
    public class DiscoveryDatabaseContextModelSnapshot : ModelSnapshot
    {
        /// <inheritdoc />
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity("Evvovik.Discovery.DTO.ServiceRegistrationInfo", b =>
            {
                // Id is a shadow property that ServiceRegistrationInfo does not declare; the
                // database assigns it when a row is inserted.
                b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType("INTEGER");
                b.Property<string>("HardwareFingerprint").HasColumnType("TEXT");
                b.Property<string>("ServiceName").HasColumnType("TEXT");
                b.Property<string>("Url").HasColumnType("TEXT");
                b.HasKey("Id");
                b.ToTable("ServiceRegistrations");
            });
        }
    }
}
