/*
 * Runs queued tasks one at a time, handing each a completion callback that starts the next task
 * when called. A task that throws before calling back is dropped and the queue moves on. Until a
 * task calls back, isProcessing stays true and later tasks wait.
 */
using System;
using System.Collections.Generic;

namespace Calrora.Internal
{
    internal class OpenMeasurementQueue
    {
        private readonly Queue<Action<Action>> taskQueue = new Queue<Action<Action>>();
        private bool isProcessing = false;

        public void EnqueueTask(Action<Action> task)
        {
            taskQueue.Enqueue(task);
        }

        public void Clear()
        {
            taskQueue.Clear();
        }

        public void ExecuteAll()
        {
            if (!isProcessing)
            {
                ProcessNextTaskIfNeeded();
            }
        }

        private void ProcessNextTaskIfNeeded()
        {
            if (isProcessing || taskQueue.Count == 0)
                return;

            isProcessing = true;

            var task = taskQueue.Dequeue();
            var finished = false;

            try
            {
                // If the task calls back synchronously inside Invoke, the next task starts
                // recursively within this call.
                task.Invoke(() =>
                {
                    finished = true;
                    isProcessing = false;
                    ProcessNextTaskIfNeeded();
                });
            }
            catch (Exception)
            {
                // A task that throws before it finished is skipped, and the queue moves on.
                if (finished) return;
                isProcessing = false;
                ProcessNextTaskIfNeeded();
            }
        }
    }
}
