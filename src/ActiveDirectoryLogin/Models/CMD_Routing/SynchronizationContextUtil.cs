/*
 * Runs delegates synchronously through a SynchronizationContext. Sync captures the delegate's
 * result or exception inside Send, then rethrows any captured exception wrapped in a
 * SynchronousOperationException after Send returns. The Action overload reuses Sync by returning a
 * default AsyncVoid.
 */
using System;
using System.Threading;
using System.Web.Mvc.Async;

namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    internal static partial class SynchronizationContextUtil
    {
        public static SynchronizationContext GetSynchronizationContext()
        {
            // When no context is current, the base SynchronizationContext's Send runs the delegate
            // directly on the calling thread.
            return SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public static T Sync<T>(this SynchronizationContext syncContext, Func<T> func)
        {
            T theValue = default(T);
            Exception thrownException = null;
            syncContext.Send(o =>
            {
                try
                {
                    theValue = func();
                }
                catch (Exception e)
                {
                    thrownException = e;
                }
            }, null);

            // The original exception is kept as the InnerException, so its stack trace is
            // preserved under the wrapper.
            if (thrownException != null)
            {
                throw new SynchronousOperationException(@"Exception thrown", thrownException);
            }

            return theValue;
        }

        public static void Sync(this SynchronizationContext syncContext, Action action)
        {
            syncContext.Sync(() =>
            {
                action();
                return default(AsyncVoid);
            });
        }
    }
}
