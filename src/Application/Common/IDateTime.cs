/*
 * Supplies the current UTC time, so tests such as SaveChangesTests can substitute a fixed clock.
 */
namespace DalleRio.Application.Common;

public interface IDateTime
{
    DateTime UtcNow { get; }
}
