using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Telmelia.Lk.Api.Core
{
    /// <summary>
    /// Runs a service call on a worker task while the calling thread keeps its window messages
    /// flowing, because the service's dialogs are owned by the caller's window.
    /// </summary>
    public class AsyncServiceCall
    {
        #region Public Interface

        /// <summary>
        /// Returns the call's result, or throws the call's own exception.
        /// </summary>
        public T WrapAsync<T>(Func<T> call)
        {
            var task = Task.Run(call);
            while (Task.WaitAny(new Task[] { task }, 10) < 0)
            {
                Application.DoEvents();
            }

            return task.GetAwaiter().GetResult();
        }

        #endregion
    }
}
