/*
 * Defines seeding work that runs after migrations. A higher Priority runs first, and an
 * implementation that does not override Priority gets 0.
 */
using Microsoft.Extensions.Configuration;

namespace DalleRio.Application;

public interface IDatabaseInitializer<in TDbContextInterface> where TDbContextInterface : class
{
    Task InitializeAsync(IConfiguration configuration, IServiceProvider services, TDbContextInterface context);

    int Priority => 0;
}
