/*
 * Exercises the save pipeline on an in-memory SQLite database. A test changes the user by setting
 * _userId and moves the clock by setting UtcNow, which the pipeline reads through the registered
 * interfaces. Each NewContext call opens a new scope and so a new TestDbContext, so a read back
 * goes through a context that tracked nothing. Audit stamping, Etag ordering, soft-delete
 * filtering and after-save handlers are each checked.
 */
using DalleRio.Application.Authorization;
using DalleRio.Application.Common;
using DalleRio.Application.Identity;
using DalleRio.Application.Utilities.Tests;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Claims;
using Xunit;

namespace DalleRio.Application.Persistence.Tests;

// The test is the program's current user and clock.
public class SaveChangesTests : ICurrentClaimsPrincipal, IDateTime, IDisposable
{
    /// <summary>
    /// An in-memory SQLite database exists only while a connection to it is open. This one is
    /// opened in the constructor and disposed in Dispose, which discards the data.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _services;
    private Guid? _userId = Guid.NewGuid();

    /// <summary>
    /// With _userId null the identity has no claims, so UserId is null.
    /// </summary>
    public ApplicationClaimsPrincipal ClaimsPrincipal => new(new ClaimsPrincipal(new ClaimsIdentity(
        _userId is null ? [] : [new Claim(ClaimTypes.NameIdentifier, _userId.ToString())])));

    public DateTime UtcNow { get; private set; } = new(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

    public SaveChangesTests()
    {
        _connection.Open();
        // AddBindings registers SavedItemsHandler and TestConfiguration from their Binding
        // attributes.
        _services = new ServiceCollection()
            .AddBindings()
            .AddSingleton<ICurrentClaimsPrincipal>(this)
            .AddSingleton<IDateTime>(this)
            .AddDbContext<TestDbContext>(i => i.UseSqlite(_connection))
            .BuildServiceProvider();
        // EnsureCreated builds the schema from the model, so InitialMigration plays no part here.
        NewContext().Database.EnsureCreated();
    }

    public void Dispose() => _connection.Dispose();

    private TestDbContext NewContext() => _services.CreateScope().ServiceProvider.GetRequiredService<TestDbContext>();

    [Fact]
    public async Task AddedAndModifiedEntitiesAreStampedAndHandedOnAfterSave()
    {
        var context = NewContext();
        var item = new Item { Name = "a" };
        context.Items.Add(item);
        await context.SaveChangesAsync();

        Assert.NotEqual(Guid.Empty, item.Id);
        Assert.Equal(_userId.ToString(), item.CreatedBy);
        Assert.Equal(UtcNow, item.CreatedAt);
        Assert.Equal(UtcNow.Ticks, item.Etag);
        Assert.Null(item.LastModifiedBy);
        Assert.Contains(item.Id, SavedItemsHandler.Saved);

        // Moving the clock one hour raises the expected Etag by 36,000,000,000 ticks, and sets
        // LastModifiedAt to the new time.
        UtcNow = UtcNow.AddHours(1);
        item.Name = "b";
        await context.SaveChangesAsync();

        Assert.Equal(_userId.ToString(), item.LastModifiedBy);
        Assert.Equal(UtcNow, item.LastModifiedAt);
        Assert.Equal(UtcNow.Ticks, item.Etag);
    }

    [Fact]
    public async Task UnknownUserAndDisabledFieldsAreLeftToTheConfiguration()
    {
        // With no user id, CreatedBy becomes "UNKNOWN". The switch is set on the container's
        // singleton, the one instance the save reads.
        _userId = null;
        _services.GetRequiredService<ITestConfiguration>().Auditable.DisableCreatedAt = true;
        var context = NewContext();
        var item = new Item();
        context.Items.Add(item);
        await context.SaveChangesAsync();

        Assert.Equal("UNKNOWN", item.CreatedBy);
        Assert.Equal(default, item.CreatedAt);
    }

    [Fact]
    public async Task ExternalResourceUpdateOlderThanTheStoredRowIsSkipped()
    {
        var context = NewContext();
        // The stored row has Etag 5: an update with 4 leaves "stored", and an update with 6
        // replaces it with "newer".
        context.ExternalItems.Add(new ExternalItem { Id = 1, Name = "stored", Etag = 5 });
        await context.SaveChangesAsync();

        async Task<string> update(long etag, string name)
        {
            var context = NewContext();
            // Update on a fresh context attaches the detached entity and marks it modified.
            context.ExternalItems.Update(new ExternalItem { Id = 1, Name = name, Etag = etag });
            await context.SaveChangesAsync();
            return (await NewContext().ExternalItems.SingleAsync()).Name;
        }

        Assert.Equal("stored", await update(4, "stale"));
        Assert.Equal("newer", await update(6, "newer"));
    }

    [Fact]
    public async Task SoftDeletedRowsAreSkippedAndCreatedByIsRequired()
    {
        var context = NewContext();
        context.Items.Add(new Item { Name = "kept" });
        await context.SaveChangesAsync();
        // The row is inserted with IsDeleted true, and the query filter hides it, so SingleAsync
        // finds exactly the kept row.
        context.Items.Add(new Item { Name = "deleted", IsDeleted = true });
        await context.SaveChangesAsync();

        Assert.Equal("kept", (await NewContext().Items.SingleAsync()).Name);
        // Item itself does not make CreatedBy required, so the model's non-null CreatedBy comes
        // from the generic configurations.
        Assert.False(context.Model.FindEntityType(typeof(Item)).FindProperty(nameof(Item.CreatedBy)).IsNullable);
    }
}
