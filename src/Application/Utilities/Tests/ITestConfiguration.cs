/*
 * Exposes the audit switches, which tests resolve from the container.
 */
namespace DalleRio.Application.Utilities.Tests;

public interface ITestConfiguration
{
    AuditableTestConfiguration Auditable { get; }
}
