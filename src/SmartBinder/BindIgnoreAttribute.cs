using System;

namespace SmartBinder
{
    /// <summary>
    /// Prevents binding member of type class binder object.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class BindIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Checked on model members by BindModelSubObject, which skips the member and everything
        /// under it.
        /// </summary>
        public BindIgnoreAttribute()
        {

        }
    }
}
