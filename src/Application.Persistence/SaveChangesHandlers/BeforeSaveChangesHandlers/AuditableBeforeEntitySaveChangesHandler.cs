/*
 * Stamps audit fields on IAuditableEntity entries before a save. Added entries get CreatedBy and
 * CreatedAt, while modified and deleted entries get LastModifiedBy and LastModifiedAt. The user
 * comes from the current claims principal and the time from the injected clock, and the test
 * configuration can switch off each of the four fields separately.
 */
using DalleRio.Application.Bindings;
using DalleRio.Application.Common;
using DalleRio.Application.Identity;
using DalleRio.Application.Resources;
using DalleRio.Application.Utilities.Tests;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Persistence.SaveChangesHandlers;

[Binding(typeof(IBeforeEntitySaveChangesHandler), BindingType = BindingTypes.Service, Lifetime = ServiceLifetime.Scoped)]
public class AuditableBeforeEntitySaveChangesHandler : BeforeEntitySaveChangesHandlerBase<IAuditableEntity>
{
    private readonly ICurrentClaimsPrincipal _currentClaimsPrincipal;
    private readonly IDateTime _dateTime;
    private readonly ITestConfiguration _testConfiguration;

    public AuditableBeforeEntitySaveChangesHandler(ICurrentClaimsPrincipal currentClaimsPrincipal, IDateTime dateTime, ITestConfiguration testConfiguration)
    {
        _currentClaimsPrincipal = currentClaimsPrincipal;
        _dateTime = dateTime;
        _testConfiguration = testConfiguration;
    }

    protected override Task HandleEntityEntryAsync(EntityEntry<IAuditableEntity> entityEntry, CancellationToken cancellationToken)
    {
        // Unchanged entries, and any state not matched by the cases below, pass through with no
        // writes.
        if (entityEntry.State != EntityState.Unchanged)
        {
            switch (entityEntry.State)
            {
                case EntityState.Added:
                    if (!_testConfiguration.Auditable.DisableCreatedBy)
                        entityEntry.Property(i => i.CreatedBy).CurrentValue = _currentClaimsPrincipal.ClaimsPrincipal.UserId?.ToString() ?? "UNKNOWN";

                    if (!_testConfiguration.Auditable.DisableCreatedAt)
                        entityEntry.Property(i => i.CreatedAt).CurrentValue = _dateTime.UtcNow;
                    break;

                // Deleted entries are stamped the same way as modified ones.
                case EntityState.Deleted:
                case EntityState.Modified:
                    if (!_testConfiguration.Auditable.DisableLastModifiedBy)
                        entityEntry.Property(i => i.LastModifiedBy).CurrentValue = _currentClaimsPrincipal.ClaimsPrincipal.UserId?.ToString() ?? "UNKNOWN";

                    if (!_testConfiguration.Auditable.DisableLastModifiedAt)
                        entityEntry.Property(i => i.LastModifiedAt).CurrentValue = _dateTime.UtcNow;
                    break;
            }
        }

        return Task.CompletedTask;
    }
}
