/*
 * Lists the permission values that scripts can refer to.
 */
using System.Collections.Generic;

namespace ExponentialIdle.Js;

public static class PermissionsProxy
{
    public static readonly string PERFORM_GAME_ACTIONS = "|PGA|";

    /// <summary>
    /// Holds the field names taken with nameof, not the field values.
    /// </summary>
    internal static List<string> AllPermissionNames { get; } =
        new List<string>
        {
            nameof(PERFORM_GAME_ACTIONS),
        };
}
