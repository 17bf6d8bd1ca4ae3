using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Evvovik.Discovery.DTO;
using Evvovik.Discovery.Sql;

namespace Evvovik.Discovery.Configuration
{
    /// <summary>
    /// The discovery configuration kept in the discovery database, seeded from the discovery JSON file.
    /// </summary>
    public class DatabaseDiscoveryConfiguration : IDiscoveryConfiguration
    {
        private DatabaseDiscoveryConfiguration(IReadOnlyList<ServiceRegistrationInfo> services)
        {
            Services = services;
        }

        /// <inheritdoc />
        public IReadOnlyList<ServiceRegistrationInfo> Services { get; }

        /// <summary>
        /// Reads the configuration from the database; a database without registrations is first
        /// seeded from the discovery JSON file, an array of registrations.
        /// </summary>
        /// <exception cref="FileNotFoundException">The database is empty and the file is missing.</exception>
        public static DatabaseDiscoveryConfiguration Create(DiscoveryDatabaseContext context, string discoveryJsonFile)
        {
            if (!context.Services.Any())
            {
                if (!File.Exists(discoveryJsonFile))
                {
                    throw new FileNotFoundException($"Discovery file not found: {Path.GetFullPath(discoveryJsonFile)}", discoveryJsonFile);
                }

                context.Services.AddRange(JsonConvert.DeserializeObject<List<ServiceRegistrationInfo>>(File.ReadAllText(discoveryJsonFile)));
                context.SaveChanges();
            }

            return new DatabaseDiscoveryConfiguration(context.Services.AsNoTracking().ToList());
        }
    }
}
