/*
 * Attribute for a field or property that resolves a component of the given type, either on a named
 * child game object or, when no name is given, on the view sub-parent itself, through the
 * inherited GetTargets. Creating bind actions is forwarded unchanged to a private
 * AssignByTargetAttribute.
 */
using System;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindGetComponentAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// The single name becomes a one-element path array. Component creation stays off, so an
        /// object without the component gives a null target after an error is logged.
        /// </summary>
        public BindGetComponentAttribute(Type componentType, string gameObjectName)
            : base(componentType,
                   new string[] { gameObjectName })
        {
        }

        /// <summary>
        /// With no names, GetTargets uses viewSubParent itself as the only object.
        /// </summary>
        public BindGetComponentAttribute(Type componentType) : 
            base(componentType, false)
        {
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
