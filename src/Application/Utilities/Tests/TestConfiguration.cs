/*
 * Its Binding attribute registers it as the single ITestConfiguration singleton, so a switch set
 * on it stays set for that provider.
 */
using DalleRio.Application.Bindings;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Utilities.Tests;

[Binding(typeof(ITestConfiguration), Lifetime = ServiceLifetime.Singleton)]
public class TestConfiguration : ITestConfiguration
{
    public AuditableTestConfiguration Auditable { get; } = new();
}
