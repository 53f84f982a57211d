/*
 * Attribute for an array field bound to a numbered series of game objects. The constructor builds
 * the path list from a base name and a count. The inherited GetTargets resolves those objects or
 * their components, and bind-action creation goes to a private BindStaticArrayAttribute.
 */
using System;
using SmartBinder.Unity;

namespace SmartBinder.Unity.DFGUI
{
    /// <summary>
    /// Bind to gameobject with name <paramref name="baseObjectName"/>, others 
    /// with name <paramref name="baseObjectName"/> + (i + 1) where i is index in array 
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BindGameobjectsArrayAttribute : BindTargetGameObjectAttribute, IBindActionAttribute
    {
        private BindStaticArrayAttribute _internalBSAA;

        /// <summary>
        /// The base receives a null name list, which is filled in below once the arguments pass
        /// their checks.
        /// </summary>
        public BindGameobjectsArrayAttribute(Type componentType, string baseObjectName, int objectsCount) : base(componentType, false, null)
        {
            // On either early return, _gameObjectNames stays null and _internalBSAA is not
            // created.
            if (string.IsNullOrEmpty(baseObjectName))
            {
                UnityEngine.Debug.LogError("baseObjectName is null or empty");
                return;
            }

            if (objectsCount <= 0)
            {
                UnityEngine.Debug.LogError("objectsCount must be greater than 0");
                return;
            }

            _gameObjectNames = new string[objectsCount];
            _gameObjectNames[0] = baseObjectName;

            // Index 0 keeps the bare base name, and index i gets i + 1 appended. For example,
            // "Slot" with a count of 3 gives "Slot", "Slot2", "Slot3".
            for (int i = 1; i < objectsCount; i++)
            {
                _gameObjectNames[i] = baseObjectName + (i + 1);
            }

            // Created only after the names are built, so it exists only when both arguments are
            // valid.
            _internalBSAA = new BindStaticArrayAttribute(true);
        }

        public IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBSAA.CreateBindActions(owner, targetViewObjects, modelObject, modelMemberInfo, errorLogCallback);
        }

        public IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, System.Reflection.MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return _internalBSAA.CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback);
        }
    }
}
