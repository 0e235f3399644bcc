/*
 * Gives each newly added IResource entry a fresh Guid when its Id is still Guid.Empty, so callers
 * may leave Id unset.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IBeforeEntitySaveChangesHandler), BindingType = BindingTypes.Service, Lifetime = ServiceLifetime.Scoped)]
public class ResourceBeforeEntitySaveChangesHandler : BeforeEntitySaveChangesHandlerBase<IResource>
{
    protected override Task HandleEntityEntryAsync(EntityEntry<IResource> entityEntry, CancellationToken cancellationToken)
    {
        if (entityEntry.State == EntityState.Added)
        {
            // An Id the caller already assigned is kept. Modified and deleted entries never get a
            // new Id here.
            if (entityEntry.Entity.Id == Guid.Empty)
                entityEntry.Property(i => i.Id).CurrentValue = Guid.NewGuid();
        }

        return Task.CompletedTask;
    }
}
