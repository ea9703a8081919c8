/*
 * Carries a task type and an untyped data object, both set once in the constructor and exposed
 * through getter-only properties.
 */
using System;

namespace ReaderExpoCore.Source.Interface
{
    public sealed class InterfaceEventArgs : EventArgs
    {
        TaskType prTask;
        /// <summary>
        /// Its runtime type depends on the task: ReaderManager passes a ReaderState for
        /// ReaderStatus and an EventCode for ReaderEvent.
        /// </summary>
        object prData;

        public InterfaceEventArgs(TaskType aTask, object aData)
        {
            prTask = aTask;
            prData = aData;
        }

        public TaskType Task
        {
            get
            {
                return prTask;
            }
        }

        public object Data
        {
            get
            {
                return prData;
            }
        }
    }
}
