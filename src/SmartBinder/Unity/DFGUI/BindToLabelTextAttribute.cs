/*
 * Attribute for a field or property bound to the "Text" member of the dfLabel component on each
 * named game object, using the Write direction. Bind-action creation is forwarded to a private
 * BindToVarAttribute.
 */
using System;
using SmartBinder.Unity;

namespace SmartBinder.Unity.DFGUI
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class BindToLabelTextAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private BindToVarAttribute _internalBTVA;

        public BindToLabelTextAttribute(params string[] gameObjectNames)
            : 
            base(typeof(dfLabel),
                 false,
                 gameObjectNames)
        {
            // The member name and direction are fixed here, so only the target paths vary from one
            // use to the next.
            _internalBTVA = new BindToVarAttribute("Text", VarBindDirection.Write);
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBTVA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, 
            object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBTVA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
