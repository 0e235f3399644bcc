/*
 * Runs before a save and hands each tracked entry to every per-entity handler whose EntityType the
 * entity's runtime type is assignable to, awaiting them one at a time. One entry may reach several
 * handlers, such as the auditable and resource handlers. A Priority of int.MinValue makes this
 * dispatcher run after every other before-save handler.
 */
using DalleRio.Application.Bindings;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IBeforeSaveChangesHandler), BindingType = BindingTypes.Service)]
public class BeforeEntitySaveChangesHandler : IBeforeSaveChangesHandler
{
    public int Priority => int.MinValue;

    private readonly IEnumerable<IBeforeEntitySaveChangesHandler> _beforeEntitySaveChangesHandlers;

    public BeforeEntitySaveChangesHandler(IEnumerable<IBeforeEntitySaveChangesHandler> beforeEntitySaveChangesHandlers)
    {
        _beforeEntitySaveChangesHandlers = beforeEntitySaveChangesHandlers;
    }

    public async Task HandleAsync(ChangeTracker changeTracker, CancellationToken cancellationToken)
    {
        foreach (var entry in changeTracker.Entries())
        {
            foreach (var handler in _beforeEntitySaveChangesHandlers.Where(i => i.EntityType.IsAssignableFrom(entry.Entity.GetType())))
                await handler.HandleAsync(entry, cancellationToken);
        }
    }
}
