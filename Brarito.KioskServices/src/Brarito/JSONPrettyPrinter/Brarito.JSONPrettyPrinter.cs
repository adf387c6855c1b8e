using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Brarito.JSONPrettyPrinter
{
    /// <summary>
    /// An immutable pair of console colours. The "Reset" methods return new brushes instead of
    /// changing this one.
    /// </summary>
    [Serializable]
    internal struct ConsoleBrush
    {
        private readonly ConsoleColor foreground;
        private readonly ConsoleColor background;

        /// <summary>
        /// Foreground and background are given the same colour.
        /// </summary>
        public ConsoleBrush(ConsoleColor color) : this(color, color)
        {
        }

        public ConsoleBrush(ConsoleColor foreground, ConsoleColor background)
        {
            this.foreground = foreground;
            this.background = background;
        }

        public ConsoleColor Foreground
        {
            get
            {
                ConsoleColor color = this.foreground;
                return color;
            }
        }

        public ConsoleColor Background
        {
            get
            {
                ConsoleColor color = this.background;
                return color;
            }
        }

        public ConsoleBrush ResetForeground(ConsoleColor value)
        {
            ConsoleBrush brush = new ConsoleBrush(value, this.Background);
            return brush;
        }

        public ConsoleBrush ResetBackground(ConsoleColor value)
        {
            ConsoleBrush brush = new ConsoleBrush(this.Foreground, value);
            return brush;
        }

        /// <summary>
        /// Changes the global console colours for every later write. Capture Current beforehand to
        /// restore them.
        /// </summary>
        public void Apply()
        {
            Console.BackgroundColor = this.Background;
            Console.ForegroundColor = this.Foreground;
        }

        public static ConsoleBrush Current
        {
            get
            {
                ConsoleBrush brush = new ConsoleBrush(Console.ForegroundColor, Console.BackgroundColor);
                return brush;
            }
        }

        public override string ToString()
        {
            // Produces text such as "Gray on Black".
            string text = string.Concat((object)this.Foreground, (object)" on ", (object)this.Background);
            return text;
        }
    }

    internal static class EnumHelper
    {
        /// <summary>
        /// Returns null instead of throwing for null, empty or unrecognised input. T must be an
        /// enum, which is checked only in debug builds.
        /// </summary>
        public static T? TryParse<T>(string value, bool ignoreCase) where T : struct
        {
            Debug.Assert(typeof(T).IsEnum);
            bool hasValue = !string.IsNullOrEmpty(value);
            T? empty;
            T? result;
            if (!hasValue)
            {
                empty = new T?();
                result = empty;
            }
            else
            {
                try
                {
                    // Enum.Parse also accepts numeric strings and comma-separated names, so "5"
                    // parses even when no member has that value.
                    result = new T?((T)Enum.Parse(typeof(T), value, ignoreCase));
                }
                catch (ArgumentException)
                {
                    empty = new T?();
                    result = empty;
                }
            }
            return result;
        }
    }

    internal static class AttributeQuery<T> where T : Attribute
    {
        public static T Get<P>(P provider) where P : ICustomAttributeProvider
        {
            T attribute = AttributeQuery<T>.Get<P>(provider, false);
            return attribute;
        }

        /// <summary>
        /// Throws when no attribute of type T is found. Use Find to get null instead.
        /// </summary>
        public static T Get<P>(P provider, bool inherit)
            where P : ICustomAttributeProvider
        {
            T attribute = AttributeQuery<T>.Find<P>(provider, inherit);
            if (attribute == null)
            {
                throw new ObjectNotFoundException(string.Format("The attribute {0} was not found.", (object)typeof(T).FullName));
            }
            T result = attribute;
            return result;
        }

        public static T Find<P>(P provider) where P : ICustomAttributeProvider
        {
            T attribute = AttributeQuery<T>.Find<P>(provider, false);
            return attribute;
        }

        public static T Find<P>(P provider, bool inherit) where P : ICustomAttributeProvider
        {
            T[] attributes = AttributeQuery<T>.FindAll<P>(provider, inherit);
            T none;
            T found;
            // Returns the first attribute the provider reports, or null when there is none.
            if (attributes.Length <= 0)
            {
                none = default(T);
                found = none;
            }
            else
                found = attributes[0];
            T result = found;
            return result;
        }

        /// <summary>
        /// This overload returns a single attribute, or null, using the same lookup as Find without
        /// inherit.
        /// </summary>
        public static T FindAll<P>(P provider) where P : ICustomAttributeProvider
        {
            T attribute = AttributeQuery<T>.Find<P>(provider, false);
            return attribute;
        }

        public static T[] FindAll<P>(P provider, bool inherit) where P : ICustomAttributeProvider
        {
            // The cast relies on GetCustomAttributes returning an array typed to T, which the
            // framework's reflection providers do.
            T[] attributes = (T[])provider.GetCustomAttributes(typeof(T), inherit);
            return attributes;
        }
    }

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
                        builder.Append(c).AppendLine().Append(' ', ++depth * 2);
                        break;
                    case '}':
                    case ']':
                        builder.AppendLine().Append(' ', --depth * 2).Append(c);
                        break;
                    case ',':
                        builder.Append(c).AppendLine().Append(' ', depth * 2);
                        break;
                    case ':':
                        builder.Append(": ");
                        break;
                    default:
                        if (!char.IsWhiteSpace(c))
                            builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }
    }
}
