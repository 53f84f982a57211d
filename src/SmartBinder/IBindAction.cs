namespace SmartBinder
{
    /// <summary>
    /// One bind between a model member and a view object, kept by SmartMVBinder per model root.
    /// </summary>
    public interface IBindAction
    {
        /// <summary>
        /// Copies the bound value (or does the action's work) again.
        /// </summary>
        void UpdateBind();

        /// <summary>
        /// Undoes the bind when the model is unbound.
        /// </summary>
        void OnRemove();
    }
}
