using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRio.Application.Persistence.Tests;

public class DatabaseTests : IDisposable
{
    private readonly SqlServerStandIn _sqlServer = new();
    private readonly List<string> _initialized = new();

    /// <summary>
    /// Each initializer saves one Item and then logs its own priority, that Item's CreatedBy, and
    /// the Priority of the initializer the container returns. With two registrations,
    /// GetRequiredService returns the last one registered, priority 1.
    /// </summary>
    private class Initializer(int priority, List<string> initialized) : IDatabaseInitializer<ITestDbContext>
    {
        public int Priority => priority;

        public async Task InitializeAsync(IConfiguration configuration, IServiceProvider services, ITestDbContext context)
        {
            var item = new Item();
            context.Items.Add(item);
            await context.SaveChangesAsync();
            initialized.Add($"{priority} {item.CreatedBy} {services.GetRequiredService<IDatabaseInitializer<ITestDbContext>>().Priority}");
        }
    }

    public void Dispose() => _sqlServer.Dispose();

    private IServiceProvider AddDatabase(bool recreateOnStartup = false, bool recreateOnFailure = false)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:TestDbContext"] = _sqlServer.GetConnectionString("Test"),
            ["Database:RecreateOnStartup"] = recreateOnStartup.ToString(),
            ["Database:RecreateOnFailure"] = recreateOnFailure.ToString()
        }).Build();

        return new ServiceCollection()
            .AddSingleton<IDatabaseInitializer<ITestDbContext>>(new Initializer(2, _initialized))
            .AddSingleton<IDatabaseInitializer<ITestDbContext>>(new Initializer(1, _initialized))
            .AddDatabase<ITestDbContext, TestDbContext>(configuration)
            .BuildServiceProvider();
    }

    /// <summary>
    /// Index of the first recorded statement containing the text, or -1 if none; the tests compare
    /// these indexes to check order.
    /// </summary>
    private int IndexOf(string statement) => _sqlServer.Statements.FindIndex(i => i.Contains(statement));

    [Fact]
    public void AddDatabaseRecreatesMigratesAndInitializesTheDatabase()
    {
        // A first run sets up database Test. Clearing the statements and _initialized afterwards
        // leaves only the recreating run's effects to check.
        AddDatabase();
        _sqlServer.Statements.Clear();
        _initialized.Clear();
        var services = AddDatabase(recreateOnStartup: true);

        Assert.True(IndexOf("DROP DATABASE [Test]") >= 0);
        Assert.True(IndexOf("CREATE DATABASE [Test]") > IndexOf("DROP DATABASE [Test]"));
        Assert.True(IndexOf("CREATE TABLE [Items]") > IndexOf("CREATE DATABASE [Test]"));
        Assert.NotNull(InitialMigration.Context);
        // Priority 2 logged first. Each entry reads CreatedBy as UNKNOWN and shows the priority-1
        // initializer as the one resolved.
        Assert.Equal(["2 UNKNOWN 1", "1 UNKNOWN 1"], _initialized);
        Assert.IsType<TestDbContext>(services.CreateScope().ServiceProvider.GetRequiredService<ITestDbContext>());
    }

    [Fact]
    public void FailedMigrationRecreatesTheDatabaseOnlyWhenAsked()
    {
        // The first Up throws. With recreateOnFailure the database is dropped and migrated again,
        // so CREATE TABLE follows DROP and both initializers still run.
        InitialMigration.FailOnce = true;
        AddDatabase(recreateOnFailure: true);

        Assert.True(IndexOf("CREATE TABLE [Items]") > IndexOf("DROP DATABASE [Test]"));
        Assert.Equal(2, _initialized.Count);

        // Without the flag, the same single failure comes out of AddDatabase as an
        // InvalidOperationException.
        InitialMigration.FailOnce = true;
        Assert.Throws<InvalidOperationException>(() => AddDatabase());
    }

    [Fact]
    public void IsSqlAzureAsksTheServersEdition()
    {
        // The same DatabaseFacade is asked twice, and its answer must follow the Edition changed
        // in between.
        var database = AddDatabase().CreateScope().ServiceProvider.GetRequiredService<TestDbContext>().Database;

        Assert.False(database.IsSqlAzure());
        _sqlServer.Edition = "SQL Azure";
        Assert.True(database.IsSqlAzure());
    }
}
