/*
 * Attribute for a method that subscribes it to the event named by eventName on the component of
 * the given type on each listed game object. Target resolution is inherited, and bind-action
 * creation goes to a private SubscribeToEventAttribute built from the event name.
 */
using System;

namespace SmartBinder.Unity
{
    /// <summary>
    /// Subscribe to Component Event, assigned by typeof(T), override EventName - delegate name
    /// </summary>
    /// <param name="eventName">Event (delegate) name.</param>
    /// <param name="componentType">Component type.</param>
    /// <param name="gameObjectNames">Full sub-path to gameObject with component, i.ex - "SubGO/SubSubGO/MyGO"</param>
    [AttributeUsage(AttributeTargets.Method)]
    public class BindToComponentEventAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// Built in the constructor and holds only the event name.
        /// </summary>
        private SubscribeToEventAttribute _internalSTEA;

        /// <summary>
        /// Component creation is off, so an object lacking the component gives a null target after
        /// an error is logged.
        /// </summary>
        public BindToComponentEventAttribute(string eventName, Type componentType, params string[] gameObjectNames)
            : 
            base(componentType,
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
