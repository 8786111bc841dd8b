/*
 * A TextWriter subclass that collects text in a public StringBuilder and tracks a flushed position
 * and a flushed flag. It also stores a server name, an error-stream flag and a handler for command
 * strings. Two small structs expose a string or a char array through one indexer interface, so
 * both can be read the same way. The encoding is one lazily created, shared UTF-16
 * UnicodeEncoding.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace App.Text
{
    /// <summary>
    /// 标准输出及错误电子流重定向。
    /// </summary>
    public partial class StringTextWriter : TextWriter
    {
        /// <summary>
        /// Static and volatile, so every instance and thread sees the latest task reference.
        /// </summary>
        private static volatile Task _redirectTask;

        public interface ICharIndexer
        {
            char this[int index] { get; }
        }

        private partial struct StringSlot : ICharIndexer
        {
            public string Value;

            /// <summary>
            /// A default StringSlot has a null Value, and indexing it throws.
            /// </summary>
            public char this[int index] => Value[index];
        }

        private partial struct CharBuffer : ICharIndexer
        {
            public char[] Chars;

            public char this[int index] => Chars[index];
        }

        public delegate void CommandHandler(string command);
        private readonly string _serverName;
        private readonly CommandHandler _commandReceivedHandler;
        private readonly bool _isError;
        public StringBuilder Buffer;
        private int _lastFlushed;
        private readonly StringBuilder _dummy;
        private static volatile UnicodeEncoding _encoding;

        /// <summary>
        /// 编码格式。
        /// </summary>
        public override Encoding Encoding
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _encoding ?? (_encoding = new UnicodeEncoding());
        }

        public bool IsFlushed;
    }
}
