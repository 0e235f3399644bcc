/*
 * External resource whose int key the test sets itself, plus a Name and an Etag.
 */
using DalleRio.Application.Resources;

namespace DalleRio.Application.Persistence.Tests;

public class ExternalItem : IExternalResource
{
    public int Id { get; set; }

    public string Name { get; set; }

    public long Etag { get; set; }
}
