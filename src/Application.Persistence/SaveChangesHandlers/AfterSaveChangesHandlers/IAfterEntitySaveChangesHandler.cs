/*
 * Handles one EntityEntry per call; EntityType names the entity type the handler is for.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

public interface IAfterEntitySaveChangesHandler
{
    Type EntityType { get; }

    Task HandleAsync(EntityEntry entry, CancellationToken cancellationToken);
}
