/*
 * Empty marker that makes the binder bind the member's sub-members as separate models.
 */
using System;

namespace SmartBinder
{
    [AttributeUsage(AttributeTargets.All)]
    public class BindSeparatedAttribute : Attribute
    {
        public BindSeparatedAttribute()
        {
        }
    }
}
