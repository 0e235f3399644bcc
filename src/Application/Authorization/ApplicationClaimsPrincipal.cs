/*
 * Wraps a ClaimsPrincipal and reads the user id from its first NameIdentifier claim.
 */
using System.Security.Claims;

namespace DalleRio.Application.Authorization;

public class ApplicationClaimsPrincipal : ClaimsPrincipal
{
    public ApplicationClaimsPrincipal(ClaimsPrincipal principal) : base(principal)
    {
    }

    /// <summary>
    /// Null when that claim is missing or its value, such as "abc", is not a Guid.
    /// </summary>
    public Guid? UserId => Guid.TryParse(FindFirst(ClaimTypes.NameIdentifier)?.Value, out var userId) ? userId : null;
}
