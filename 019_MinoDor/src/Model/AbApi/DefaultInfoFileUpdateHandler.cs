/*
 * Handles an info-file update event and offers an UpdatedInfoFile event that subclasses can raise
 * through InvokeUpdatedInfoFile. A protected callback takes AsyncCompletedEventArgs, but its body
 * and every lifecycle override are empty, and Validate always returns true.
 */
using AbApi.Models;
using System;
using System.ComponentModel;

namespace MinoDor.Model.AbApi
{
    public class DefaultInfoFileUpdateHandler : AbApiEventHandler
    {
        public event EventHandler UpdatedInfoFile;

        protected void InvokeUpdatedInfoFile(EventArgs e)
        {
            // The null-conditional call does nothing when no one has subscribed, and it passes
            // this handler as the sender.
            UpdatedInfoFile?.Invoke(this, e);
        }

        protected void DownloadOfInfoFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        public override void Prepare()
        {
        }

        public override bool Validate()
        {
            return true;
        }

        public override void ExecuteInternal()
        {
        }
    }
}
