/*
 * Entity with a long Etag; SaveChangesTests shows an update with a lower Etag being skipped.
 */
namespace DalleRio.Application.Resources;

public interface IExternalResource
{
    long Etag { get; set; }
}
