/*
 * Test context over Items and ExternalItems that routes every async save through
 * DbContextHelpers.HandleSaveChanges with the scope's service provider.
 */
using Microsoft.EntityFrameworkCore;

namespace DalleRio.Application.Persistence.Tests;

public class TestDbContext : DbContext, ITestDbContext
{
    private readonly IServiceProvider _services;

    public TestDbContext(DbContextOptions<TestDbContext> options, IServiceProvider services) : base(options)
    {
        _services = services;
    }

    public DbSet<Item> Items { get; set; }

    public DbSet<ExternalItem> ExternalItems { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // EF never generates Item ids, so the non-empty Id SaveChangesTests sees after a save is
        // set elsewhere in the save.
        modelBuilder.Entity<Item>().Property(i => i.Id).ValueGeneratedNever();
        modelBuilder.ApplyGenericConfigurations();
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return DbContextHelpers.HandleSaveChanges(ChangeTracker, base.SaveChangesAsync, _services, cancellationToken);
    }
}
