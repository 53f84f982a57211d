/*
 * Supplies a member's bind target, by default the current view parent object alone, ignoring the
 * view root.
 */
using System;

namespace SmartBinder
{
    [AttributeUsage(AttributeTargets.All)]
    public class BindTargetAttribute : Attribute, IBindTargetAttribute
    {
        public BindTargetAttribute()
        {

        }

        public virtual object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
        {
            return new object[]{viewSubParent};
        }
    }
}
