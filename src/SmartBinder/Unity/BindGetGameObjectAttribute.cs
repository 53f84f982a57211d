/*
 * Attribute for a field or property that resolves the game object at a named path below the view
 * sub-parent. Bind-action creation is forwarded to a private AssignByTargetAttribute.
 */
using System;

namespace SmartBinder.Unity
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindGetGameObjectAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private AssignByTargetAttribute _internalABTA = new AssignByTargetAttribute();

        /// <summary>
        /// No component type is set, so GetTargets returns the found GameObjects themselves rather
        /// than components of them.
        /// </summary>
        public BindGetGameObjectAttribute(string gameObjectName)
            : base(new string[] { gameObjectName })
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
