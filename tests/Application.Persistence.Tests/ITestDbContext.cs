/*
 * Only the parts of TestDbContext that DatabaseTests' initializers use: Items and the async save.
 */
using Microsoft.EntityFrameworkCore;

namespace DalleRio.Application.Persistence.Tests;

public interface ITestDbContext
{
    DbSet<Item> Items { get; }

    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
