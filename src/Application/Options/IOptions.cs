/*
 * An options class names its configuration section in Position, and AddOptions binds that section
 * to it.
 */
namespace DalleRio.Application.Options;

public interface IOptions
{
    string Position { get; }
}
