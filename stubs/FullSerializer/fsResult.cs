// Stand-in for FullSerializer: fsResult, the outcome of a (de)serialization with its messages.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public struct fsResult
    {
        bool _failed;
        List<string> _messages;

        public static readonly fsResult Success = new fsResult();

        public bool Failed { get { return _failed; } }
        /// <summary>Messages on a result that did not fail.</summary>
        public bool HasWarnings { get { return !_failed && _messages != null && _messages.Count > 0; } }
        public IEnumerable<string> RawMessages { get { return _messages ?? new List<string>(); } }
        public string FormattedMessages { get { return _messages == null ? "" : string.Join("\n", _messages); } }

        public static fsResult Fail(string message) { return new fsResult { _failed = true, _messages = new List<string> { message } }; }

        /// <summary>Takes the other's messages, and its failure if it failed.</summary>
        public void AddMessages(fsResult other)
        {
            _failed |= other._failed;
            if (other._messages != null && other._messages.Count > 0)
            {
                var all = new List<string>(RawMessages);
                all.AddRange(other._messages);
                _messages = all;
            }
        }

        public static fsResult operator +(fsResult a, fsResult b)
        {
            a.AddMessages(b);
            return a;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (_failed || HasWarnings) throw new Exception(FormattedMessages);
            return this;
        }

        public override string ToString() { return (_failed ? "Failed" : "Success") + (_messages == null ? "" : ": " + FormattedMessages); }
    }
}
