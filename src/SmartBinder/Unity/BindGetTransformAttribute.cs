/*
 * Attribute for a field or property that resolves the Transform component of one or more game
 * objects found by path. Bind-action creation is forwarded to a private AssignByTargetAttribute.
 */
using System;
using UnityEngine;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindGetTransformAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        /// <summary>
        /// One delegate instance per attribute, shared by both CreateBindAction overloads.
        /// </summary>
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// For gameObjectNames see BindTargetGameObjectAttribute comment
        /// </summary>
        /// <param name="gameObjectNames">Game object name.</param>
        public BindGetTransformAttribute(params string[] gameObjectNames) :
            base(typeof(Transform), false, gameObjectNames)
        {
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        /// <summary>
        /// Behaves exactly like the base. With no names passed, params yields an empty, non-null
        /// array, so no objects are resolved and viewSubParent is not used as a fallback.
        /// </summary>
        public override object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
        {
            return base.GetTargets(viewSubParent, viewRoot, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalABTA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
