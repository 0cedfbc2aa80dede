/*
 * Carries a Windows Forms Message as event data; the message is set once in the constructor and
 * cannot be replaced afterwards.
 */
using System;
using System.Windows.Forms;

namespace ObveRix.Utilities
{
    class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(Message message)
        {
            this.Message = message;
        }

        public Message Message { get; private set; }
    }
}
