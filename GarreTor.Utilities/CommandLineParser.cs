using System;

namespace GarreTor.Utilities
{
    /// <summary>
    /// Reads command line tokens one at a time. A token that starts with "//" is a key and is
    /// returned without the "//"; any other token is a value.
    /// </summary>
    public class CommandLineParser
    {
        private const string KeyPrefix = "//";
        private readonly string[] _args;
        private int _position;

        public CommandLineParser(string[] args)
        {
            _args = args ?? new string[0];
        }

        public bool EndOfArgs
        {
            get { return _position >= _args.Length; }
        }

        public bool LastValueWasKey { get; private set; }

        public string ReadNext()
        {
            if (EndOfArgs)
            {
                string last = _args.Length > 0 ? _args[_args.Length - 1] : string.Empty;
                throw new ApplicationException("Missing value after '" + last + "'.");
            }
            string token = _args[_position++] ?? string.Empty;
            LastValueWasKey = token.StartsWith(KeyPrefix, StringComparison.Ordinal);
            return LastValueWasKey ? token.Substring(KeyPrefix.Length) : token;
        }

        /// <summary>
        /// The next token as it was given, without reading it; null at the end of the arguments.
        /// </summary>
        public string PeekNext()
        {
            return EndOfArgs ? null : _args[_position] ?? string.Empty;
        }
    }
}
