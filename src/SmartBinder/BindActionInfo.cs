namespace SmartBinder
{
    /// <summary>
    /// What a bind action binds: its binder, the model object and the target view object.
    /// </summary>
    public class BindActionInfo
    {
        public readonly SmartMVBinder owner;
        public readonly object modelObject;
        public readonly object targetViewObject;

        public BindActionInfo(SmartMVBinder owner, object modelObject, object targetViewObject)
        {
            this.owner = owner;
            this.modelObject = modelObject;
            this.targetViewObject = targetViewObject;
        }
    }
}
