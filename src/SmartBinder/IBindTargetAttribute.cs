using System;

namespace SmartBinder
{
    /// <summary>
    /// Attribute that chooses the view objects a model member binds to.
    /// </summary>
    public interface IBindTargetAttribute
    {
        object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback);
    }
}
