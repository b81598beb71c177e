/*
 * Event data that carries the MessageBoxResult of a button click. The result is fixed at
 * construction.
 */
using System;
using System.Windows;

namespace PritaNix.Controls.Dialogs.BeldaTor.Interfaces
{
    public class MessageBoxResultArgs : EventArgs
    {
        public MessageBoxResult Result { get; }

        public MessageBoxResultArgs(MessageBoxResult result)
        {
            Result = result;
        }
    }
}
