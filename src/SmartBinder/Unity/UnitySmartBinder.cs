/*
 * Unity-specific binder that sends errors to the Unity console as well as to the base logger. It
 * also refuses member binding for a fixed set of Unity types, on top of the base rules.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmartBinder.Unity
{
    public class UnitySmartBinder: SmartMVBinder
    {
        /// <summary>
        /// Shared by all instances. Matching is by exact type, so subclasses of these types are not
        /// caught.
        /// </summary>
        protected static List<Type> _restrictedUnityTypes = new List<Type>
        {
            typeof(Vector2),
            typeof(Vector3),
            typeof(Vector4),
            typeof(Material)
        };

        protected override void LogError(string error)
        {
            Debug.LogError(error);
            base.LogError(error);
        }

        /// <summary>
        /// Returns false if the base rejects the type or the type is in the list above.
        /// </summary>
        protected override bool IsTypeMembersBindingAllowed(Type type)
        {
            if (!base.IsTypeMembersBindingAllowed(type))
            {
                return false;
            }
            if (_restrictedUnityTypes.Contains(type))
            {
                return false;
            }
            return true;
        }
    }
}
