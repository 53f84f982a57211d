/*
 * Attribute for a method that subscribes it to the "MouseDown" event of the dfControl component on
 * each named game object. Bind-action creation is forwarded to a private
 * SubscribeToEventAttribute.
 */
using System;
using SmartBinder.Unity;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToControlMouseDownAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private SubscribeToEventAttribute _internalSTEA = new SubscribeToEventAttribute("MouseDown");

        /// <summary>
        /// Component creation is off. With no names, the params array is empty, so nothing is
        /// resolved.
        /// </summary>
        public BindToControlMouseDownAttribute(params string[] gameObjectNames)
            : 
            base(typeof(dfControl),
                 false,
                 gameObjectNames)
        {
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalSTEA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalSTEA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
