/*
 * Four switches, one per audit field; in SaveChangesTests, DisableCreatedAt leaves CreatedAt at
 * its default.
 */
namespace DalleRio.Application.Utilities.Tests;

public class AuditableTestConfiguration
{
    public bool DisableCreatedBy { get; set; }

    public bool DisableCreatedAt { get; set; }

    public bool DisableLastModifiedBy { get; set; }

    public bool DisableLastModifiedAt { get; set; }
}
