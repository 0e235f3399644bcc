/*
 * Test entity that implements every resource interface at once, so one saved Item meets the Guid
 * Id, audit fields, Etag and soft-delete flag together.
 */
using DalleRio.Application.Resources;

namespace DalleRio.Application.Persistence.Tests;

public class Item : IResource, IAuditableEntity, IOwnedResource, ISoftDeleteEntity
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string CreatedBy { get; set; }

    public DateTime CreatedAt { get; set; }

    public string LastModifiedBy { get; set; }

    public DateTime? LastModifiedAt { get; set; }

    public long Etag { get; set; }

    public bool IsDeleted { get; set; }
}
