/*
 * Registers a SQL Server context together with its interface, then migrates and seeds the database
 * during registration itself. AddDatabase binds DatabaseOptions, chooses the connection string and
 * migrations assembly, and swaps in the context-aware migrations assembly. InitializeDatabase
 * builds its own provider from a copy of the registrations, migrates, can recreate the database
 * once after a failure, and then runs the initializers.
 */
using DalleRio.Application.Common;
using DalleRio.Application.Identity;
using DalleRio.Application.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application;

public static class ServiceCollectionPersistenceExtensions
{
    public static IServiceCollection AddDatabase
        <TDbContextInterface, TDbContext>(this IServiceCollection services,
        IConfiguration configuration,
        string connectionString = null,
        Action<DbContextOptionsBuilder> optionsAction = null)
        where TDbContextInterface : class
        where TDbContext : DbContext, TDbContextInterface
    {
        var databaseOptions = services.AddOptions<DatabaseOptions>(configuration);

        if (connectionString == null)
        {
            // Falls back to the connection string named after the context class; for example, a
            // class named AppDbContext reads ConnectionStrings:AppDbContext.
            connectionString = configuration.GetConnectionString(typeof(TDbContext).Name);
        }

        string migrationsAssembly = typeof(TDbContext).Assembly.GetName().Name;

        // Resolving the interface returns the scoped concrete context, so both give the same
        // instance within a scope.
        services.AddScoped<TDbContextInterface>(provider => provider.GetRequiredService<TDbContext>());

        services.AddDbContext<TDbContext>(options =>
        {
            options.ReplaceService<IMigrationsAssembly, ContextAwareMigrationsAssembly<TDbContext>>();
            options.UseSqlServer(
                connectionString,
                i =>
                {
                    i.EnableRetryOnFailure();
                    i.MigrationsAssembly(migrationsAssembly);
                });

            // Runs after UseSqlServer, so caller settings can override the defaults set above.
            optionsAction?.Invoke(options);

            if (databaseOptions.EnableSensitiveDataLogging)
            {
                options.EnableSensitiveDataLogging();
            }
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // Migration and seeding happen synchronously before AddDatabase returns.
        InitializeDatabase<TDbContextInterface, TDbContext>(services, configuration, databaseOptions.RecreateOnStartup, databaseOptions.RecreateOnFailure);

        return services;
    }

    #region Initialization

    private static void InitializeDatabase
        <TDbContextInterface, TDbContext>(this IServiceCollection serviceCollection,
        IConfiguration configuration,
        bool recreateOnStartup = false,
        bool recreateOnFailure = false)
        where TDbContextInterface : class
        where TDbContext : DbContext, TDbContextInterface
    {
        // Copying the registrations lets the bindings below be added without changing the caller's
        // collection.
        var services = new ServiceCollection();
        foreach (var service in serviceCollection)
            services.Insert(services.Count, service);

        services
            .AddBindings()
            .AddSingleton<ICurrentClaimsPrincipal, CurrentClaimsNullPrincipal>()
            .AddSingleton<IDateTime, DefaultDateTime>();

        using var scope = services.BuildServiceProvider().GetService<IServiceScopeFactory>().CreateScope();
        var provider = scope.ServiceProvider;
        var context = provider.GetRequiredService<TDbContext>();
        if (recreateOnStartup)
        {
            context.Database.EnsureDeleted();
        }

        try
        {
            context.Database.Migrate();
        }
        catch
        {
            // Any exception triggers one retry that drops the database first. The retry passes
            // recreateOnFailure as false, so a second failure is rethrown. For example, with the
            // flags false and true, a throwing Migrate leads to a call with true and false.
            if (recreateOnFailure)
            {
                InitializeDatabase<TDbContextInterface, TDbContext>(serviceCollection, configuration, recreateOnStartup: true, recreateOnFailure: false);
                return;
            }
            else
            {
                throw;
            }
        }

        if (context.Database.CanConnect())
        {
            // Initializers run in descending Priority order, so 10 comes before 0, and each one
            // blocks until it completes.
            foreach (var initializer in provider.GetServices<IDatabaseInitializer<TDbContextInterface>>()
                .OrderByDescending(i => i.Priority))
            {
                initializer.InitializeAsync(configuration, provider, context).GetAwaiter().GetResult();
            }
        }
    }

    #endregion Initialization
}
