/*
 * An immutable pair of console colors. The Reset methods return new brushes, Current reads the
 * colors the console is using now, and Apply writes a brush back to the console. A caller can
 * therefore save Current, apply another brush, and later restore the saved one.
 */
using System;

namespace Brarito.JSONPrettyPrinter
{
    [Serializable]
    internal struct ConsoleBrush
    {
        private readonly ConsoleColor foreground;
        private readonly ConsoleColor background;

        /// <summary>
        /// Using one color for both makes text drawn with this brush the same color as its
        /// background.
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
                return this.foreground;
            }
        }

        public ConsoleColor Background
        {
            get
            {
                return this.background;
            }
        }

        public ConsoleBrush ResetForeground(ConsoleColor value)
        {
            return new ConsoleBrush(value, this.Background);
        }

        public ConsoleBrush ResetBackground(ConsoleColor value)
        {
            return new ConsoleBrush(this.Foreground, value);
        }

        public void Apply()
        {
            Console.BackgroundColor = this.Background;
            Console.ForegroundColor = this.Foreground;
        }

        public static ConsoleBrush Current
        {
            get
            {
                return new ConsoleBrush(Console.ForegroundColor, Console.BackgroundColor);
            }
        }

        /// <summary>
        /// Prints, for example, "Gray on Black".
        /// </summary>
        public override string ToString()
        {
            return string.Concat(this.Foreground, " on ", this.Background);
        }
    }
}
