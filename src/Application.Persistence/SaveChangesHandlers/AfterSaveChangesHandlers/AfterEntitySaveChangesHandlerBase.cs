/*
 * Base for typed after-save handlers. EntityType is fixed to T for the dispatcher's match.
 * HandleAsync reads the entry's non-public InternalEntry property and rebuilds it as
 * EntityEntry<T>, so subclasses get typed lambda property access.
 */
using DalleRio.Application.Utilities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

public abstract class AfterEntitySaveChangesHandlerBase<T> : IAfterEntitySaveChangesHandler where T : class
{
    public Type EntityType { get; }

    public AfterEntitySaveChangesHandlerBase()
    {
        EntityType = typeof(T);
    }

    public async Task HandleAsync(EntityEntry entry, CancellationToken cancellationToken)
    {
        var internalEntityEntry = entry.GetPrivatePropertyValue<EntityEntry, InternalEntityEntry>("InternalEntry");
        await HandleEntityEntryAsync(new EntityEntry<T>(internalEntityEntry), cancellationToken);
    }

    protected abstract Task HandleEntityEntryAsync(EntityEntry<T> entityEntry, CancellationToken cancellationToken);
}
