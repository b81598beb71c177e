/*
 * Attaches logging to tasks: each overload registers a continuation that runs only if the task
 * faults, and passes every exception from AggregateExceptionHelper.GetInnerExceptions to the
 * logger's Error method. The original task is returned, not the continuation, so callers can keep
 * awaiting or chaining it. Overloads taking a CancellationTokenSource let the caller cancel the
 * logging and choose its scheduler, with TaskScheduler.Default when none is given.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Helper;
using CytaLin.Commons.Interfaces;

namespace AlbeLix.Extensions.System.Threading.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The logger is checked before the continuation is attached, so a null logger fails at the
        /// call rather than later inside the continuation.
        /// </summary>
        public static Task LogExceptions(this Task task, ICytaLin logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            // OnlyOnFaulted cancels the continuation instead of running it when the task completes
            // normally or is cancelled.
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    foreach (var exception in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
                    {
                        logger.Error(exception);
                    }
            }, TaskContinuationOptions.OnlyOnFaulted);
            // The continuation is discarded, so nothing awaiting this task waits for the logging
            // to finish.
            return task;
        }

        /// <summary>
        /// Forwards with TaskScheduler.Default, so the logging runs on the thread pool.
        /// </summary>
        public static Task LogExceptions(this Task task, CancellationTokenSource cts, ICytaLin logger)
        {
            return LogExceptions(task, cts, logger, TaskScheduler.Default);
        }
        public static Task LogExceptions(this Task task, CancellationTokenSource cts, ICytaLin logger, TaskScheduler taskScheduler)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            if (cts == null)
                throw new ArgumentNullException("cts");
            if (taskScheduler == null)
                throw new ArgumentNullException("taskScheduler");

            // If cts is cancelled before the task faults, the continuation is cancelled and
            // nothing is logged.
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    foreach (var exception in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
                    {
                        logger.Error(exception);
                    }
            }, cts.Token, TaskContinuationOptions.OnlyOnFaulted, taskScheduler);
            return task;
        }



        /// <summary>
        /// Works like the non-generic version, and the task's result is never read.
        /// </summary>
        public static Task<T> LogExceptions<T>(this Task<T> task, ICytaLin logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    foreach (var exception in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
                    {
                        logger.Error(exception);
                    }
            }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }

        public static Task<T> LogExceptions<T>(this Task<T> task, CancellationTokenSource cts, ICytaLin logger)
        {
            return LogExceptions(task, cts, logger, TaskScheduler.Default);
        }
        public static Task<T> LogExceptions<T>(this Task<T> task, CancellationTokenSource cts, ICytaLin logger, TaskScheduler taskScheduler)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            if (cts == null)
                throw new ArgumentNullException("cts");
            if (taskScheduler == null)
                throw new ArgumentNullException("taskScheduler");

            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                    foreach (var exception in AggregateExceptionHelper.GetInnerExceptions(task.Exception))
                    {
                        logger.Error(exception);
                    }
            }, cts.Token, TaskContinuationOptions.OnlyOnFaulted, taskScheduler);
            return task;
        }


    }
}
