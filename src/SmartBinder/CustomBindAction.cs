/*
 * Wraps caller-supplied delegates as an IBindAction. UpdateBind runs the update delegate on every
 * call, and OnRemove runs the remove delegate only when one was given.
 */
using System;

namespace SmartBinder
{
    /// <summary>
    /// Bind action made of an update function and an optional remove function.
    /// </summary>
    public class CustomBindAction : IBindAction
    {
        public readonly BindActionInfo info;
        private Action _update;
        private Action _remove;

        public CustomBindAction(BindActionInfo info, Action update, Action remove)
        {
            this.info = info;
            _update = update;
            _remove = remove;
        }

        /// <summary>
        /// Use this overload when unbinding needs no cleanup; OnRemove then does nothing.
        /// </summary>
        public CustomBindAction(BindActionInfo info, Action update)
            : this(info, update, null)
        {
        }

        public void UpdateBind()
        {
            // The update delegate is called without a check, so it must not be null.
            _update();
        }

        public void OnRemove()
        {
            if (_remove != null)
                _remove();
        }
    }
}
