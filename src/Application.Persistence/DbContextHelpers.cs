/*
 * Wraps a context's save so that the registered before-save handlers run first, then the real
 * save, then the after-save handlers, all resolved from the given provider. Each kind of handler
 * is awaited one at a time in descending Priority order. For example, a handler with Priority 10
 * runs before one with 0, and the entity dispatchers at int.MinValue run last.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;
using DalleRio.Application.Persistence.SaveChangesHandlers;
using System.Linq;

namespace DalleRio.Application.Persistence;

public static class DbContextHelpers
{
    public async static Task<int> HandleSaveChanges(ChangeTracker changeTracker, Func<CancellationToken, Task<int>> actualSaveChanges, IServiceProvider services, CancellationToken cancellationToken)
    {
        await BeforeHandleSaveChanges(changeTracker, services, cancellationToken);

        // If the save throws, the after-save handlers are skipped and the exception propagates.
        var result = await actualSaveChanges(cancellationToken);

        await AfterHandleSaveChanges(changeTracker, services, cancellationToken);

        return result;
    }

    public async static Task BeforeHandleSaveChanges(ChangeTracker changeTracker, IServiceProvider services, CancellationToken cancellationToken)
    {
        var handlers = services.GetServices<IBeforeSaveChangesHandler>();

        if (handlers is null)
            return;

        foreach (var handler in handlers.OrderByDescending(i => i.Priority))
            await handler.HandleAsync(changeTracker, cancellationToken);
    }

    public async static Task AfterHandleSaveChanges(ChangeTracker changeTracker, IServiceProvider services, CancellationToken cancellationToken)
    {
        var handlers = services.GetServices<IAfterSaveChangesHandler>();

        if (handlers is null)
            return;

        foreach (var handler in handlers.OrderByDescending(i => i.Priority))
            await handler.HandleAsync(changeTracker, cancellationToken);
    }
}
