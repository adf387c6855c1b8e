/*
 * Walks compact JSON one character at a time, tracking the nesting depth and whether it is inside
 * a string. It rebuilds the text with line breaks after opening brackets and commas and before
 * closing brackets.
 */
using System.Text;

namespace Brarito.JSONPrettyPrinter
{
    internal static class PrettyPrinter
    {
        /// <summary>
        /// Lays compact JSON out one member or element a line, indented by two spaces a level.
        /// Text inside strings is copied as it is.
        /// </summary>
        public static string GetPrettyString(string json)
        {
            var builder = new StringBuilder();
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    builder.Append(c);
                    // A backslash copies the next character too, so an escaped quote does not end
                    // the string.
                    if (c == '\\' && i + 1 < json.Length)
                        builder.Append(json[++i]);
                    else if (c == '"')
                        inString = false;
                    continue;
                }
                switch (c)
                {
                    case '"':
                        inString = true;
                        builder.Append(c);
                        break;
                    case '{':
                    case '[':
                        // Depth rises before the indent is written and falls before a closer's
                        // indent. For example, {"a":[1,2]} comes out as {, then "a": [ at two
                        // spaces, then 1 and 2 at four, then ] at two and } at zero.
                        builder.Append(c).AppendLine().Append(' ', ++depth * 2);
                        break;
                    case '}':
                    case ']':
                        // Brackets must balance: a closer at depth zero gives a negative repeat
                        // count, which Append rejects.
                        builder.AppendLine().Append(' ', --depth * 2).Append(c);
                        break;
                    case ',':
                        builder.Append(c).AppendLine().Append(' ', depth * 2);
                        break;
                    case ':':
                        builder.Append(": ");
                        break;
                    default:
                        // Whitespace outside strings is dropped, so input that is already indented
                        // is laid out again rather than indented twice.
                        if (!char.IsWhiteSpace(c))
                            builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
