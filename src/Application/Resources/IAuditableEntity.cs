/*
 * User and time of creation and of the last change; only the last-change time is nullable.
 */
namespace DalleRio.Application.Resources;

public interface IAuditableEntity
{
    string CreatedBy { get; set; }

    DateTime CreatedAt { get; set; }

    string LastModifiedBy { get; set; }

    DateTime? LastModifiedAt { get; set; }
}
