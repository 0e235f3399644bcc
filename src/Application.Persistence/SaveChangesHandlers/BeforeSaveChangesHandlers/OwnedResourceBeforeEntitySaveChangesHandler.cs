/*
 * Before a save, sets the Etag of each IOwnedResource entry whose state is not Unchanged to the
 * current UTC time in ticks taken from the injected clock. Added, modified and deleted entries are
 * all stamped, and unchanged entries keep their value.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Common;
using DalleRio.Application.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IBeforeEntitySaveChangesHandler), BindingType = BindingTypes.Service, Lifetime = ServiceLifetime.Scoped)]
public class OwnedResourceBeforeEntitySaveChangesHandler : BeforeEntitySaveChangesHandlerBase<IOwnedResource>
{
    private readonly IDateTime _dateTime;

    public OwnedResourceBeforeEntitySaveChangesHandler(IDateTime dateTime)
    {
        _dateTime = dateTime;
    }

    protected override Task HandleEntityEntryAsync(EntityEntry<IOwnedResource> entityEntry, CancellationToken cancellationToken)
    {
        // Each entry reads the clock separately, so two entries in one save can get different
        // values.
        if (entityEntry.State != EntityState.Unchanged)
            entityEntry.Property(i => i.Etag).CurrentValue = _dateTime.UtcNow.Ticks;

        return Task.CompletedTask;
    }
}
