/*
 * Attribute for a method that subscribes it to a caller-named event on the dfControl component of
 * each named game object. Bind-action creation is forwarded to a private SubscribeToEventAttribute
 * that holds that name.
 */
using System;
using SmartBinder.Unity;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToControlEventAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private SubscribeToEventAttribute _internalSTEA;

        /// <summary>
        /// A missing dfControl is never added, so such objects give a null target after an error is
        /// logged.
        /// </summary>
        public BindToControlEventAttribute(string eventName, params string[] gameObjectNames)
            :  
            base(typeof(dfControl),
                 false,
                 gameObjectNames)
        {
                _internalSTEA = new SubscribeToEventAttribute(eventName);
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
