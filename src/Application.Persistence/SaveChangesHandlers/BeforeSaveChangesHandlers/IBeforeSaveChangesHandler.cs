/*
 * Receives the whole ChangeTracker in one call, with an integer Priority and a cancellation token.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

public interface IBeforeSaveChangesHandler
{
    int Priority { get; }

    Task HandleAsync(ChangeTracker changeTracker, CancellationToken cancellationToken);
}
