/*
 * Supplies a claims principal that has no identities or claims, and builds a fresh instance on
 * each read.
 */
using DalleRio.Application.Authorization;
using DalleRio.Application.Identity;

namespace DalleRio.Application.Persistence;

internal class CurrentClaimsNullPrincipal : ICurrentClaimsPrincipal
{
    public ApplicationClaimsPrincipal ClaimsPrincipal
    {
        get => new ApplicationClaimsPrincipal(new System.Security.Claims.ClaimsPrincipal());
    }
}
