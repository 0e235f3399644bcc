/*
 * Soft-delete flag; ConfigureSoftDeleteEntity filters rows with IsDeleted true out of queries.
 */
namespace DalleRio.Application.Resources;

public interface ISoftDeleteEntity
{
    bool IsDeleted { get; set; }
}
