/*
 * Entity identified by a Guid Id.
 */
namespace DalleRio.Application.Resources;

public interface IResource
{
    Guid Id { get; set; }
}
