/*
 * Pairs a string id with a WPF MessageBoxResult in two public fields.
 */
using System.Windows;

namespace SyncManager.Interfaces.Messages
{
    internal class IMessageBoxResult
    {
        public string id;

        public MessageBoxResult result;
    }
}
