/*
 * Entity with a long Etag, which SaveChangesTests expects to equal the save time's ticks.
 */
namespace DalleRio.Application.Resources;

public interface IOwnedResource
{
    long Etag { get; set; }
}
