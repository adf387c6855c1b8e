using System;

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
}
