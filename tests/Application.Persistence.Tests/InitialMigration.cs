/*
 * Migration that creates the Items table and gives DatabaseTests two static hooks. Context keeps
 * the TestDbContext injected into the latest instance. Setting FailOnce makes the next Up throw
 * once.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DalleRio.Application.Persistence.Tests;

[DbContext(typeof(TestDbContext))]
[Migration("20260101000000_Initial")]
public class InitialMigration : Migration
{
    public static TestDbContext Context { get; private set; }

    public static bool FailOnce { get; set; }

    public InitialMigration(TestDbContext context)
    {
        Context = context;
    }

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        if (FailOnce)
        {
            // Cleared before throwing, so a retry after the database is recreated succeeds.
            FailOnce = false;
            throw new InvalidOperationException("The migration failed.");
        }
        migrationBuilder.Sql("CREATE TABLE [Items] ([Id] uniqueidentifier NOT NULL PRIMARY KEY)");
    }
}
