using System;
using System.Reflection;

namespace SmartBinder
{
    public static class SmartBinderUtils
    {
        /// <summary>
        /// Determines whether the specified type is delegate type.
        /// </summary>
        /// <returns><c>true</c> if is delegate type the specified delegateType; otherwise, <c>false</c>.</returns>
        public static bool IsDelegateType(Type delegateType)
        {
            // A null type counts as not a delegate, so callers can pass the result of
            // GetFieldOrPropertyType straight in.
            if (delegateType == null)
            {
                return false;
            }
            // Only subclasses match: System.Delegate itself is not its own subclass, so a member
            // typed plainly as Delegate returns false.
            return delegateType.IsSubclassOf(typeof(Delegate));
        }

        /// <summary>
        /// Determines whether the specified MemberInfo is instance member delegate.
        /// </summary>
        /// <returns><c>true</c> if is member delegate the specified mi; otherwise, <c>false</c>.</returns>
        /// <param name="mi">Mi.</param>
        public static bool IsMemberDelegate(MemberInfo mi)
        {
            Type memberType = GetFieldOrPropertyType(mi);
            return IsDelegateType(memberType);
        }

        /// <summary>
        /// Gets the member delegate method info.
        /// </summary>
        /// <returns>The member delegate method info.</returns>
        /// <param name="mi">Mi.</param>
        public static MethodInfo GetMemberDelegateMethodInfo(MemberInfo mi)
        {
            Type memberType = GetFieldOrPropertyType(mi);
            if (IsDelegateType(memberType))
            {
                // Every concrete delegate type declares Invoke, whose signature is the delegate's
                // return type and parameter list.
                return memberType.GetMethod("Invoke");
            }
            // Null means the member is not a field or property of delegate type.
            return null;
        }

        /// <summary>
        /// Determines whether this instance is member field or property the specified mi.
        /// </summary>
        /// <returns><c>true</c> if this instance is member field or property the specified mi; otherwise, <c>false</c>.</returns>
        /// <param name="mi">Mi.</param>
        public static bool IsMemberFieldOrProperty(MemberInfo mi)
        {
            if (mi == null)
            {
                return false;
            }
            
            // Fields count whatever their type, including delegate fields.
            if (mi is FieldInfo)
            {
                return true;
            }
            
            if (mi is PropertyInfo)
            {
                PropertyInfo mip = mi as PropertyInfo;
                // Indexers are excluded because they cannot be read or written without index
                // arguments.
                return mip.GetIndexParameters().Length <= 0;
            }
            
            return false;
        }

        /// <summary>
        /// Determines whether the specified MemberInfo is instance member delegate or event.
        /// </summary>
        /// <returns><c>true</c> if is member event or delegate the specified mi; otherwise, <c>false</c>.</returns>
        /// <param name="mi">Mi.</param>
        public static bool IsMemberEventOrDelegate(MemberInfo mi)
        {
            if (mi == null)
            {
                return false;
            }
            
            // An event counts before its type is checked; a field or property counts only if its
            // type is a delegate.
            if (mi is EventInfo)
            {
                return true;
            }
            
            return IsMemberDelegate(mi);
        }

        /// <summary>
        /// Gets the type of the field or property.
        /// </summary>
        /// <returns>The field or property type.</returns>
        /// <param name="mi">Mi.</param>
        public static Type GetFieldOrPropertyType(MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }

            Type ret = null;
            // A member is either a property or a field, never both, so at most one branch assigns
            // ret; methods and events give null.
            if (mi is PropertyInfo)
            {
                ret = (mi as PropertyInfo).PropertyType;
            }

            if (mi is FieldInfo)
            {
                ret = (mi as FieldInfo).FieldType;
            }

            return ret;
        }

        /// <summary>
        /// Gets the field or property value.
        /// </summary>
        /// <returns>The field or property value.</returns>
        /// <param name="classObj">Class object.</param>
        /// <param name="mi">Mi.</param>
        public static object GetFieldOrPropertyObject(object classObj, MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }
            
            if (classObj == null)
            {
                return null;
            }

            if (mi is PropertyInfo)
            {
                PropertyInfo mip = mi as PropertyInfo;
                // Indexers are not read here; null is also what an unreadable or unset member
                // gives, so callers cannot tell these cases apart.
                if (mip.GetIndexParameters().Length > 0)
                {
                    return null;
                }
                // Passing true accepts a non-public getter, so private properties of the model can
                // be read.
                MethodInfo getMethod = mip.GetGetMethod(true); 
                if (getMethod == null)
                {
                    return null;
                }
                // Exceptions thrown by the getter are not caught and reach the caller.
                return getMethod.Invoke(classObj, null);
            }
            
            if (mi is FieldInfo)
            {
                return ((mi as FieldInfo).GetValue(classObj));
            }

            return null;
        }

        /// <summary>
        /// Sets the field or property value.
        /// </summary>
        /// <returns><c>true</c>, if field or property value was set, <c>false</c> otherwise.</returns>
        /// <param name="classObj">Class object.</param>
        /// <param name="mi">Mi.</param>
        /// <param name="val">Value.</param>
        public static bool SetFieldOrPropertyValue(object classObj, MemberInfo mi, object val)
        {
            if (mi == null)
            {
                return false;
            }
            
            if (classObj == null)
            {
                return false;
            }
            
            if (mi is PropertyInfo)
            {
                PropertyInfo mip = mi as PropertyInfo;
                // Passing true accepts a non-public setter; a getter-only property returns false
                // and is left unchanged.
                MethodInfo setMethod = mip.GetSetMethod(true);
                if (setMethod == null)
                {
                    return false;
                }
                // A value of the wrong type makes Invoke throw rather than return false.
                setMethod.Invoke(classObj, new object[] { val });
                return true;
            }
            
            if (mi is FieldInfo)
            {
                (mi as FieldInfo).SetValue(classObj, val);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Gets the event or delegate return type.
        /// </summary>
        /// <returns>The event or delegate return type.</returns>
        /// <param name="mi">Mi.</param>
        public static Type GetEventOrDelegateRetType(MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }
            
            // Events are described by their handler type's Invoke method; fields and properties go
            // through their delegate type.
            if (mi is EventInfo)
            {
                EventInfo ei = (EventInfo)mi;
                MethodInfo invoke = ei.EventHandlerType.GetMethod("Invoke");
                return invoke.ReturnType;
            }
            
            MethodInfo methodInfo = GetMemberDelegateMethodInfo(mi);
            if (methodInfo != null)
            {
                return methodInfo.ReturnType;
            }
            
            // Null is returned for a member that is neither an event nor a delegate-typed field or
            // property.
            return null;
        }

        /// <summary>
        /// Gets the event or delegate method parameters.
        /// </summary>
        /// <returns>The event or delegate parameters.</returns>
        /// <param name="mi">Mi.</param>
        public static ParameterInfo[] GetEventOrDelegateParameters(MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }
            
            if (mi is EventInfo)
            {
                EventInfo ei = (EventInfo)mi;
                MethodInfo invoke = ei.EventHandlerType.GetMethod("Invoke");
                return invoke.GetParameters();
            }
            
            MethodInfo methodInfo = GetMemberDelegateMethodInfo(mi);
            if (methodInfo != null)
            {
                return methodInfo.GetParameters();
            }
            
            return null;
        }

        /// <summary>
        /// Gets the void event/delegate parameters, which has none return type.
        /// </summary>
        /// <returns>The void event/delegate parameters.</returns>
        /// <param name="mi">Mi.</param>
        public static ParameterInfo[] GetVoidEventOrDelegateParameters(MemberInfo mi)
        {
            // Like GetEventOrDelegateParameters, but a non-void event or delegate gives null
            // instead of its parameters.
            if (mi == null)
            {
                return null;
            }
            
            if (mi is EventInfo)
            {
                EventInfo ei = (EventInfo)mi;
                MethodInfo invoke = ei.EventHandlerType.GetMethod("Invoke");
                if (invoke.ReturnType != typeof(void))
                {
                    return null;
                }
                return invoke.GetParameters();
            }
            
            MethodInfo methodInfo = GetMemberDelegateMethodInfo(mi);
            if (methodInfo != null)
            {
                if (methodInfo.ReturnType != typeof(void))
                {
                    return null;
                }
                return methodInfo.GetParameters();
            }
            
            return null;
        }

        /// <summary>
        /// Determines whether is method return type and parameter types matched to delegate or event by specified methodInfo and delegateOrEventInfo.
        /// </summary>
        /// <returns><c>true</c> if is method matched delegate, otherwise, false <c>false</c>.</returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="delegateOrEventInfo">Instance delegate or event info.</param>
        public static bool IsMethodMatchDelegate(MemberInfo methodInfo, MemberInfo delegateOrEventInfo)
        {
            // A property or field passed as methodInfo is rejected here, not treated as a
            // delegate.
            if ((methodInfo == null) || !(methodInfo is MethodInfo))
            {
                return false;
            }
            
            MethodInfo mi = (MethodInfo)methodInfo;
            // A non-delegate member gives a null return type, which never equals a method's return
            // type, so it fails here.
            if (mi.ReturnType != GetEventOrDelegateRetType(delegateOrEventInfo))
            {
                return false;
            }
            
            ParameterInfo[] parameterInfos = GetEventOrDelegateParameters(delegateOrEventInfo);
            if (parameterInfos == null)
            {
                return false;
            }
            
            ParameterInfo[] methodParameterInfos = mi.GetParameters();
            if (parameterInfos.Length != methodParameterInfos.Length)
            {
                return false;
            }
            
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                // Types must be identical: a method taking a base class or interface of an event
                // parameter does not match.
                if (!parameterInfos[i].ParameterType.Equals(methodParameterInfos[i].ParameterType))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Determines whether is void method parameter types matched to delegate or event by specified methodInfo and delegateOrEventInfo.
        /// Method matched to event must be void
        /// </summary>
        /// <returns><c>true</c> if is method matched delegate, otherwise, false <c>false</c>.</returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="delegateOrEventInfo">Instance delegate or event info.</param>
        public static bool IsVoidMethodMatchDelegate(MemberInfo methodInfo, MemberInfo delegateOrEventInfo)
        {
            if ((methodInfo == null) || !(methodInfo is MethodInfo))
            {
                return false;
            }
            
            MethodInfo mi = (MethodInfo)methodInfo;
            // Checking the method first gives false before the event is looked at at all.
            if (mi.ReturnType != typeof(void))
            {
                return false;
            }
            
            ParameterInfo[] parameterInfos = GetVoidEventOrDelegateParameters(delegateOrEventInfo);
            if (parameterInfos == null)
            {
                return false;
            }
            
            ParameterInfo[] methodParameterInfos = mi.GetParameters();
            if (parameterInfos.Length != methodParameterInfos.Length)
            {
                return false;
            }
            
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                if (!parameterInfos[i].ParameterType.Equals(methodParameterInfos[i].ParameterType))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Call the event delegate, assigned for MethodInfo by name, by MethodInfo.Invoke
        /// </summary>
        /// <returns><c>true</c>, if event was called, <c>false</c> otherwise.</returns>
        /// <param name="targetObj">Target object.</param>
        /// <param name="eventName">Event name (need delegate assigned MethodInfo)</param>
        /// <param name="parameters">Event delegate Invoke() parameters.</param>
        public static bool CallEvent(object targetObj, string eventName, params object[] parameters)
        {
            if (targetObj == null)
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(eventName))
            {
                return false;
            }
            
            // Looks up a public method by name only; an overloaded name makes GetMethod throw an
            // AmbiguousMatchException.
            Type type = targetObj.GetType();
            MethodInfo eventInvoke = type.GetMethod(eventName);
            if (eventInvoke == null)
            {
                return false;
            }

            // The parameters must match the method's signature in count and type, or Invoke
            // throws; the method's return value is dropped.
            eventInvoke.Invoke(targetObj, parameters);
            return true;
        }
    }
}
