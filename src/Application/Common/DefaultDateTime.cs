/*
 * Clock for IDateTime that returns the system's current UTC time on each read.
 */
namespace DalleRio.Application.Common;

public class DefaultDateTime : IDateTime
{
    public DateTime UtcNow => DateTime.UtcNow;
}
