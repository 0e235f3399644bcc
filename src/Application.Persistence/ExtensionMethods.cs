/*
 * Applies shared model configuration to every entity type that implements one of four marker
 * interfaces. For each interface, ApplyGenericConfiguration scans the entity types in the model.
 * For each matching CLR type, it finds the named non-public static generic method by reflection,
 * closes it over that type and invokes it with the builder. An entity that implements several
 * interfaces receives each matching configuration.
 */
using DalleRio.Application.Resources;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Reflection;

namespace DalleRio.Application.Persistence;

public static partial class ExtensionMethods
{
    public static void ApplyGenericConfigurations(this ModelBuilder builder)
    {
        builder.ApplyGenericConfiguration<ISoftDeleteEntity>(nameof(ConfigureSoftDeleteEntity));
        builder.ApplyGenericConfiguration<IAuditableEntity>(nameof(ConfigureAuditableEntity));
        builder.ApplyGenericConfiguration<IExternalResource>(nameof(ConfigureExternalResourceEntities));
        builder.ApplyGenericConfiguration<IOwnedResource>(nameof(ConfigureOwnedResourceEntities));
    }

    private static void ApplyGenericConfiguration
        <T>(this ModelBuilder builder, string configurationMethodToUse)
    {
        // Only entity types already added to the model are seen, so this must run after the
        // entities are registered.
        builder.Model.GetEntityTypes()
            .Where(item => typeof(T).IsAssignableFrom(item.ClrType))
            .ToList()
            .ForEach(entityType => typeof(ExtensionMethods)
                .GetMethod(configurationMethodToUse, BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(entityType.ClrType)
                .Invoke(null, new object[] { builder }));
    }

    private static void ConfigureAuditableEntity<T>(ModelBuilder builder) where T : class, IAuditableEntity
    {
        // Of the audit fields, only CreatedBy is marked required; the others keep their default
        // nullability.
        builder.Entity<T>().Property<string>(i => i.CreatedBy).IsRequired();
        builder.Entity<T>().Property(i => i.CreatedAt);
        builder.Entity<T>().Property(i => i.LastModifiedBy);
        builder.Entity<T>().Property(i => i.LastModifiedAt);
    }

    private static void ConfigureExternalResourceEntities<T>(ModelBuilder builder) where T : class, IExternalResource
    {
        builder.Entity<T>().Property(i => i.Etag).IsRequired();
    }

    private static void ConfigureOwnedResourceEntities<T>(ModelBuilder builder) where T : class, IOwnedResource
    {
        builder.Entity<T>().Property(i => i.Etag).IsRequired();
    }
}
