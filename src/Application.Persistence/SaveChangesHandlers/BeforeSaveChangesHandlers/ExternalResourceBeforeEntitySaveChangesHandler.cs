/*
 * Drops stale updates to IExternalResource entities. For a modified entry, it loads the row's
 * current values from the database. When the in-memory Etag is lower than the stored one, it marks
 * the entry Unchanged so that no update is sent for it.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Resources;
using DalleRio.Application.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IBeforeEntitySaveChangesHandler), BindingType = BindingTypes.Service, Lifetime = ServiceLifetime.Scoped)]
public class ExternalResourceBeforeEntitySaveChangesHandler : BeforeEntitySaveChangesHandlerBase<IExternalResource>
{
    protected override async Task HandleEntityEntryAsync(EntityEntry<IExternalResource> entityEntry, CancellationToken cancellationToken)
    {
        if (entityEntry.State == EntityState.Modified)
        {
            var currentEtag = entityEntry.Property(i => i.Etag).CurrentValue;
            var databaseValues = await entityEntry.GetDatabaseValuesAsync();
            // If no database values come back, or the Etag cannot be read as a long, the update
            // goes ahead. For example, an in-memory Etag of 5 against a stored 7 is skipped, while
            // 7 against 7 is saved.
            if (databaseValues.IsNotNull() && databaseValues.TryGetValue<long>(nameof(IExternalResource.Etag), out var databaseEtag))
            {
                if (currentEtag < databaseEtag)
                    entityEntry.State = EntityState.Unchanged;
            }
        }
    }
}
