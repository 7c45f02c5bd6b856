/*
 * Reports cancellation as a value rather than a throw: ReturnExceptionIfCancellationRequested
 * returns the OperationCanceledException that ThrowIfCancellationRequested raises, or null when no
 * cancellation was requested.
 */
using System;
using System.Threading;

namespace CalvaZo.syrorel.util.Runtime.task
{
    public static class CancellationTokenExtensions
    {
        //返回异常,所以用throwIfRequestIfCancellationRequested
        public static Exception ReturnExceptionIfCancellationRequested(this CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
