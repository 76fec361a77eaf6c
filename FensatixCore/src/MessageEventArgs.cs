/*
 * Carries an optional text message to event handlers.
 */
using System;

namespace Fensatix.Core
{
    public class MessageEventArgs : EventArgs
    {
        private readonly string? message;

        public string? Message => message;

        public MessageEventArgs(string? message)
        {
            this.message = message;
        }
    }
}
