/*
 * Hands each tracked entry, after a save, to every per-entity handler whose EntityType the
 * entity's runtime type is assignable to, awaiting them in the order the enumerable yields them.
 * An entity that matches several handlers, for example through two interfaces, is passed to each
 * one. A Priority of int.MinValue places this dispatcher last among after-save handlers.
 */
using DalleRio.Application.Bindings;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IAfterSaveChangesHandler), BindingType = BindingTypes.Service)]
public class AfterEntitySaveChangesHandler : IAfterSaveChangesHandler
{
    public int Priority => int.MinValue;

    private readonly IEnumerable<IAfterEntitySaveChangesHandler> _afterEntitySaveChangesHandlers;

    public AfterEntitySaveChangesHandler(IEnumerable<IAfterEntitySaveChangesHandler> afterEntitySaveChangesHandlers)
    {
        _afterEntitySaveChangesHandlers = afterEntitySaveChangesHandlers;
    }

    public async Task HandleAsync(ChangeTracker changeTracker, CancellationToken cancellationToken)
    {
        foreach (var entry in changeTracker.Entries())
        {
            foreach (var handler in _afterEntitySaveChangesHandlers.Where(i => i.EntityType.IsAssignableFrom(entry.Entity.GetType())))
                await handler.HandleAsync(entry, cancellationToken);
        }
    }
}
