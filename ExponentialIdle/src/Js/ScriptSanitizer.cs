/*
 * Prepares script text by normalizing CRLF, CR and LF line endings to a single \n and blanking
 * every line that begins with import.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace ExponentialIdle.Js;

public static class ScriptSanitizer
{
    public static string Sanitize(string script)
    {
        var lines = Regex.Split(script, @"\r\n|\r|\n");
        // Blanking instead of removing keeps the line count, so later lines keep their positions.
        return string.Join(
            "\n",
            lines
                .Select(l => l.StartsWith("import") ? "" : l)
        );
    }
}
