/*
 * Console example that saves one Note per name given on the command line, with the first argument
 * as the current user's id. Configuration sets Database:RecreateOnStartup to true and lets
 * environment variables add or override values. When no ExampleDbContext connection string is
 * configured, a SqlServerStandIn is started and its connection string for database Example goes to
 * AddDatabase. The container then supplies the principal, the clock, ExampleInitializer, the
 * database registrations and every Binding-attributed class. The notes are saved through one
 * scoped context, and the program prints each note's Id and creation fields, then IsSqlAzure.
 */
using DalleRio.Application;
using DalleRio.Application.Authorization;
using DalleRio.Application.Common;
using DalleRio.Application.Identity;
using DalleRio.Application.Persistence;
using DalleRio.Application.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;
using System.Security.Claims;

// At least two arguments are needed, a Guid and one name; a first argument that is not a Guid also
// prints the usage and exits.
if (args.Length < 2 || !Guid.TryParse(args[0], out var userId))
{
    Console.WriteLine("Usage: dotnet run --project examples/Example -- USER-GUID NAME...");
    return;
}

// ConnectionStrings__ExampleDbContext names a real SQL Server; without it the stand-in serves.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string> { ["Database:RecreateOnStartup"] = "true" })
    .AddEnvironmentVariables()
    .Build();
// A using declaration on a null value is allowed and disposes nothing, so the SqlServerStandIn is
// stopped at exit only when one was started.
using var sqlServer = configuration.GetConnectionString(nameof(ExampleDbContext)) is null ? new SqlServerStandIn() : null;

// The second argument to AddDatabase is null when a connection string is configured, and the
// SqlServerStandIn's string for database Example otherwise.
var services = new ServiceCollection()
    .AddSingleton<ICurrentClaimsPrincipal>(new UserPrincipal(userId))
    .AddSingleton<IDateTime, DefaultDateTime>()
    .AddTransient<IDatabaseInitializer<IExampleDbContext>, ExampleInitializer>()
    .AddDatabase<IExampleDbContext, ExampleDbContext>(configuration, sqlServer?.GetConnectionString("Example"))
    .AddBindings()
    .BuildServiceProvider();

using var scope = services.CreateScope();
var context = scope.ServiceProvider.GetRequiredService<IExampleDbContext>();
// args[1..] skips the Guid, so "-- <guid> a b" gives two notes, named a and b.
var notes = args[1..].Select(name => new Note { Name = name }).ToList();
context.Notes.AddRange(notes);
// The printed values are read back from the same Note objects after the save, so they show
// whatever the save pipeline set on the tracked entities.
await context.SaveChangesAsync();
foreach (var note in notes)
    Console.WriteLine($"{note.Name}: Id {note.Id}, CreatedBy {note.CreatedBy}, CreatedAt {note.CreatedAt:O}");
// DatabaseTests shows IsSqlAzure following the server's edition, so against a SqlServerStandIn
// left at its default edition this prints False.
Console.WriteLine($"IsSqlAzure: {context.Database.IsSqlAzure()}");

/// <summary>
/// Its properties match the Notes columns NotesMigration creates: CreatedBy and CreatedAt are NOT
/// NULL there, and the last-modified pair may be null.
/// </summary>
class Note : IResource, IAuditableEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public string LastModifiedBy { get; set; }
    public DateTime? LastModifiedAt { get; set; }
}

/// <summary>
/// Exposes Database so the program can call IsSqlAzure without the concrete context type.
/// </summary>
interface IExampleDbContext
{
    DbSet<Note> Notes { get; }
    DatabaseFacade Database { get; }
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// The scope's IServiceProvider is captured so that it can be handed to
/// DbContextHelpers.HandleSaveChanges on every async save.
/// </summary>
class ExampleDbContext(DbContextOptions<ExampleDbContext> options, IServiceProvider services) : DbContext(options), IExampleDbContext
{
    public DbSet<Note> Notes { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.ApplyGenericConfigurations();

    /// <summary>
    /// base.SaveChangesAsync is passed in as the step that writes to the database; only the async
    /// overload is routed this way.
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) =>
        DbContextHelpers.HandleSaveChanges(ChangeTracker, base.SaveChangesAsync, services, cancellationToken);
}

[DbContext(typeof(ExampleDbContext))]
[Migration("20260101000000_Notes")]
class NotesMigration : Migration
{
    /// <summary>
    /// Raw SQL rather than builder calls, so column types and nullability must be kept in step with
    /// Note by hand.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => migrationBuilder.Sql("CREATE TABLE [Notes] ([Id] uniqueidentifier PRIMARY KEY, "
        + "[Name] nvarchar(max), [CreatedBy] nvarchar(max) NOT NULL, [CreatedAt] datetime2 NOT NULL, [LastModifiedBy] nvarchar(max), [LastModifiedAt] datetime2)");
}

/// <summary>
/// Does no database work: it writes one line and completes at once.
/// </summary>
class ExampleInitializer : IDatabaseInitializer<IExampleDbContext>
{
    public Task InitializeAsync(IConfiguration configuration, IServiceProvider services, IExampleDbContext context)
    {
        Console.WriteLine("ExampleInitializer ran.");
        return Task.CompletedTask;
    }
}

/// <summary>
/// Builds a new principal on each read, holding only a NameIdentifier claim that
/// ApplicationClaimsPrincipal.UserId parses back to userId.
/// </summary>
class UserPrincipal(Guid userId) : ICurrentClaimsPrincipal
{
    public ApplicationClaimsPrincipal ClaimsPrincipal =>
        new(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId.ToString())])));
}
