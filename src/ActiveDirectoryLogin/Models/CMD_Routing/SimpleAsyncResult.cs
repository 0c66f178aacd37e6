/*
 * Implements an IAsyncResult with no wait handle. MarkCompleted records how the operation
 * finished, sets the volatile completion flag and then invokes the optional callback with this
 * instance.
 */
using System;
using System.Threading;

namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    internal sealed class SimpleAsyncResult : IAsyncResult
    {
        readonly object asyncState;

        volatile bool isCompleted;
        bool completedSynchronously;

        public SimpleAsyncResult(object asyncState)
        {
            this.asyncState = asyncState;
        }

        public object AsyncState => asyncState;

        /// <summary>
        /// No wait handle is given, so callers have to rely on the callback or on polling
        /// IsCompleted.
        /// </summary>
        public WaitHandle AsyncWaitHandle => null;

        public bool CompletedSynchronously => completedSynchronously;

        public bool IsCompleted => isCompleted;

        public void MarkCompleted(bool completedSynchronously, AsyncCallback callback)
        {
            this.completedSynchronously = completedSynchronously;
            this.isCompleted = true;

            // ok to call with null
            callback?.Invoke(this);
        }
    }
}
