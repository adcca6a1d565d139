using System;
using System.Collections.Generic;
using System.Threading;

namespace Calrora.Internal.Utility
{
    /// <summary>
    /// Queues actions from any thread and runs them when OnUpdate is called.
    /// </summary>
    internal class RuntimeThreadDispatcher : IRuntimeThreadDispatcher
    {
        private readonly List<Action> mainThreadTaskQueue = new List<Action>();

        public void OnUpdate()
        {
            // Tasks run while the lock is held, so a thread calling ExecuteOnMainThread blocks
            // until the whole queue has run. Each pass runs a copy of the queue, so a task that
            // queues another on the main thread adds it to the next pass.
            lock (mainThreadTaskQueue)
            {
                while (mainThreadTaskQueue.Count > 0)
                {
                    var tasks = mainThreadTaskQueue.ToArray();
                    mainThreadTaskQueue.Clear();
                    foreach (var task in tasks)
                    {
                        task();
                    }
                }
            }
        }

        public void ExecuteOnNewThread(Action task)
        {
            // Creates a new dedicated thread on every call; nothing is pooled or joined.
            new Thread(new ThreadStart(task)).Start();
        }

        public void ExecuteOnMainThread(Action task)
        {
            lock (mainThreadTaskQueue)
            {
                mainThreadTaskQueue.Add(task);
            }
        }

        public void LogToMainThread(string log)
        {
            ExecuteOnMainThread(() => AMDebug.Log(log));
        }

        public void LogWarningToMainThread(string log)
        {
            ExecuteOnMainThread(() => AMDebug.LogWarning(log));
        }

        public void LogErrorToMainThread(string log)
        {
            ExecuteOnMainThread(() => AMDebug.LogError(log));
        }
    }
}
