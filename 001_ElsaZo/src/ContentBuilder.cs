/*
 * Accumulates text line by line, prefixing each call with the current number of tab characters.
 * SetIndent affects only later calls, and every method returns the builder for chaining.
 */
using System.Text;

namespace ElsaZo
{
    public class ContentBuilder
    {
        private int _indent;
        private readonly StringBuilder _builder = new StringBuilder();

        public ContentBuilder()
        {
        }

        public ContentBuilder SetIndent(int indent)
        {
            _indent = indent;
            return this;
        }

        public ContentBuilder AppendLine(string target)
        {
            _builder.Append('\t', _indent);
            _builder.AppendLine(target);
            return this;
        }

        public ContentBuilder Append(string target)
        {
            // The indent is written on every Append, not just at line starts. At indent 2,
            // Append("a") then Append("b") yields "\t\ta\t\tb".
            _builder.Append('\t', _indent);
            _builder.Append(target);
            return this;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }
}
