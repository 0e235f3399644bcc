/*
 * Adds the Id of each Item entry handed to it to a static list, which SaveChangesTests checks
 * after a save. AddBindings registers it as an IAfterEntitySaveChangesHandler, and the list is
 * never cleared.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Persistence.SaveChangesHandlers;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace DalleRio.Application.Persistence.Tests;

[Binding(typeof(IAfterEntitySaveChangesHandler))]
public class SavedItemsHandler : AfterEntitySaveChangesHandlerBase<Item>
{
    public static List<Guid> Saved { get; } = new();

    protected override Task HandleEntityEntryAsync(EntityEntry<Item> entityEntry, CancellationToken cancellationToken)
    {
        Saved.Add(entityEntry.Entity.Id);
        return Task.CompletedTask;
    }
}
