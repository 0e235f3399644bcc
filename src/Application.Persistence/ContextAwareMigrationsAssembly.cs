/*
 * Lets EF Core migrations receive the running context. When a migration class has a constructor
 * that takes DbContext or the specific context type, it is built with the current context
 * instance; otherwise the base implementation creates it. AddDatabase swaps this type in through
 * ReplaceService, so every migration lookup for that context passes through CreateMigration here.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;
using System.Reflection;

namespace DalleRio.Application.Persistence;

internal class ContextAwareMigrationsAssembly<TContext> : MigrationsAssembly where TContext : DbContext
{
    private readonly TContext _context;

    public ContextAwareMigrationsAssembly(ICurrentDbContext currentContext,
        IDbContextOptions options,
        IMigrationsIdGenerator idGenerator,
        IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
        : base(currentContext, options, idGenerator, logger)
    {
        // Holds null when the current context is not a TContext, because the as cast does not
        // throw.
        _context = currentContext.Context as TContext;
    }

    public override Migration CreateMigration(TypeInfo migrationClass, string activeProvider)
    {
        if (migrationClass.GetConstructor(new[] { typeof(DbContext) }) != null ||
            migrationClass.GetConstructor(new[] { typeof(TContext) }) != null)
        {
            var migration = (Migration)Activator.CreateInstance(migrationClass.AsType(), _context);
            // Set here because this method creates the instance directly instead of the base
            // method.
            migration.ActiveProvider = activeProvider;

            return migration;
        }
        return base.CreateMigration(migrationClass, activeProvider);
    }
}
