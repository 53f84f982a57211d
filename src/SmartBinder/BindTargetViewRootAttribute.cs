/*
 * Makes a marked member bind against the view root given to AddBind rather than the current view
 * parent.
 */
using System;

namespace SmartBinder
{
    [AttributeUsage(AttributeTargets.All)]
    public class BindTargetViewRootAttribute : BindTargetAttribute
    {
        public BindTargetViewRootAttribute()
        {

        }

        public override object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
        {
            return new object[] { viewRoot };
        }
    }
}
