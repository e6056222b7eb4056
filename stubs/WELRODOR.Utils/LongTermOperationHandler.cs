// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Runs a <see cref="LongTermOperationBase"/> in the background and keeps its last reported progress, per
    /// operation id and user, so that a later read-only handler (e.g. a polling request) can show it.
    /// </summary>
    [ComVisible(true)]
    public class LongTermOperationHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LongTermOperationHandler));

        private class State
        {
            public bool Started;
            public bool Completed;
            public int Percent;
            public string Text = string.Empty;
            public object Result;
        }

        private static readonly ConcurrentDictionary<string, State> _states = new ConcurrentDictionary<string, State>();

        private readonly LongTermOperationBase _operation;
        private readonly State _state;

        /// <summary>Read-only handler: gives the progress of an operation started before under the same id and user.</summary>
        public LongTermOperationHandler(string operationId, int userId)
            : this(null, operationId, userId)
        {
        }

        /// <summary>Read-writeable handler: can start <paramref name="operation"/> (see <see cref="Start"/>).</summary>
        public LongTermOperationHandler(LongTermOperationBase operation, string operationId, int userId)
        {
            _operation = operation;
            OperationId = operationId;
            UserId = userId;
            string key = userId + "|" + operationId;
            _state = operation == null ? _states.GetOrAdd(key, k => new State()) : _states.AddOrUpdate(key, k => new State(), (k, old) => old.Started && !old.Completed ? old : new State());
        }

        public string OperationId { get; }
        public int UserId { get; }
        public bool IsReadOnly => _operation == null;
        public bool IsStarted => _state.Started;
        public bool IsCompleted => _state.Completed;
        public int Percent => _state.Percent;
        public string Text => _state.Text;
        /// <summary>The result reported at completion (an Exception when the operation failed).</summary>
        public object Result => _state.Result;

        /// <summary>Starts the operation on a background thread (once); false for a read-only handler or when already running.</summary>
        public bool Start()
        {
            if (_operation == null)
            {
                return false;
            }

            lock (_state)
            {
                if (_state.Started && !_state.Completed)
                {
                    return false;
                }

                _state.Started = true;
                _state.Completed = false;
                _state.Percent = 0;
                _state.Result = null;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    _operation.Run(OnFeedback);
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Long term operation {0} failed", OperationId), ex);
                    OnFeedback(_operation, true, 100, ex.Message, ex);
                }
                finally
                {
                    _state.Completed = true;
                }
            });
            return true;
        }

        private void OnFeedback(LongTermOperationBase sender, bool completed, int percent, string text, object result)
        {
            lock (_state)
            {
                _state.Percent = Math.Max(0, Math.Min(100, percent));
                _state.Text = text ?? string.Empty;
                if (completed)
                {
                    _state.Result = result;
                    _state.Completed = true;
                }
            }
        }
    }
}
