using System;
using System.Reflection;

namespace SmartBinder
{
    /// <summary>
    /// Attribute that creates bind actions for a model member and its target view objects.
    /// </summary>
    public interface IBindActionAttribute
    {
        IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback);
    }
}
