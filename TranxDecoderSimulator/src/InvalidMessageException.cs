/*
 * Signals a rejected message and keeps its raw text alongside the error description.
 */
using System;

namespace TranxDecoderSimulator
{
    public class InvalidMessageException : Exception
    {
        private readonly string _rawMessage;

        public InvalidMessageException(string message, string rawMessage) : base(message)
        {
            _rawMessage = rawMessage;
        }

        public string RawMessage => _rawMessage;
    }
}
