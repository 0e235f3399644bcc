/*
 * Adds a query filter to an entity type so that queries leave out rows whose IsDeleted is true.
 */
using DalleRio.Application.Resources;
using Microsoft.EntityFrameworkCore;

namespace DalleRio.Application.Persistence;

public static partial class ExtensionMethods
{
    private static void ConfigureSoftDeleteEntity<T>(ModelBuilder builder) where T : class, ISoftDeleteEntity
    {
        builder.Entity<T>().HasQueryFilter(i => !i.IsDeleted);
    }
}
