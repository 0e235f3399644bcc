/*
 * Source of the current user's principal, supplied by UserPrincipal and by SaveChangesTests.
 */
using DalleRio.Application.Authorization;

namespace DalleRio.Application.Identity;

public interface ICurrentClaimsPrincipal
{
    ApplicationClaimsPrincipal ClaimsPrincipal { get; }
}
