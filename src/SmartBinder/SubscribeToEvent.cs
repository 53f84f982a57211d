/*
 * Connects a model method to a public event, or to a delegate-typed field or property, of the view
 * object named in the attribute. The first same-named member that SmartBinderUtils reports as
 * matching the method's signature is chosen. For an event, a handler bound to the model object is
 * added through the event's add accessor and removed through its remove accessor. For a delegate
 * member, the handler is combined with the member's current value and later removed from whatever
 * value the member holds at that time. The update delegate is empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SmartBinder
{
    #region public class SubscribeToEventAttribute : BindActionAttribute
    /// <summary>
    /// Подписывает метод модели на событие (класса view)
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SubscribeToEventAttribute : BindActionAttribute
    {
        private string _targetEventName;

        public SubscribeToEventAttribute(string targetEventName)
        {
            _targetEventName = targetEventName;
        }

        public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            if (string.IsNullOrEmpty(_targetEventName))
            {
                if (errorLogCallback != null)
                    errorLogCallback("SubscribeToEventAttribute: targetEventName is empty");
                return null;
            }

            //get events with specified name, include all fields & properties
            Type viewType = targetViewObject.GetType();
            // Only public instance members are searched, unlike BindToVarAttribute, which also
            // matches static ones.
            MemberInfo[] getedMembers = viewType.GetMember(
                _targetEventName,
                BindingFlags.Public | BindingFlags.Instance);

            if (getedMembers == null || getedMembers.Length <= 0)
            {
                if (errorLogCallback != null)
                    errorLogCallback(string.Format("SubscribeToEventAttribute: member [{0}] not present on target object class [{1}]", _targetEventName, viewType.Name));
                return null;
            }

            MemberInfo targetMember = null;

            foreach (MemberInfo member in getedMembers)
            {
                //check if member is event that defined as delegate type, or it's delegate field that match model object method
                if (SmartBinderUtils.IsVoidMethodMatchDelegate(modelMemberInfo, member))
                {
                    targetMember = member;
                    break;
                }
            }

            if (targetMember == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback(string.Format("SubscribeToEventAttribute: event [{0}] in class [{1}] not not match model method [{2}] in class [{3}]", _targetEventName, viewType.Name, modelMemberInfo.Name, modelMemberInfo.DeclaringType.Name));
                return null;
            }

            // The cast relies on the model member being a method, which the attribute's usage
            // restricts it to.
            MethodInfo modelMemberMethodInfo = (MethodInfo)(modelMemberInfo);

            IBindAction bindAction = null;

            //add delegate handler object to event or delegate field
            if (targetMember is EventInfo)
            {
                EventInfo targetEventInfo = (EventInfo)(targetMember);
                // The handler is closed over this model object. The same delegate instance is kept
                // for removal, because removal matches by target and method.
                Delegate handler = Delegate.CreateDelegate(targetEventInfo.EventHandlerType, modelObject, modelMemberMethodInfo);

                MethodInfo addFunc = targetEventInfo.GetAddMethod();

                // The handler is attached at bind time, not on the first update.
                addFunc.Invoke(targetViewObject, new object[] { handler });
                bindAction = new CustomBindAction(new BindActionInfo(owner, modelObject, targetViewObject), () => { }, () => {
                    MethodInfo removeFunc = targetEventInfo.GetRemoveMethod();

                    removeFunc.Invoke(targetViewObject, new object[] { handler });

                });
            }
            else
            {

                // Existing delegates in the member are kept: the handler is combined after them,
                // or assigned alone when the member is null.
                MulticastDelegate fieldDelegate = SmartBinderUtils.GetFieldOrPropertyObject(targetViewObject, targetMember) as MulticastDelegate;
                //create event handler
                Delegate handler = Delegate.CreateDelegate(SmartBinderUtils.GetFieldOrPropertyType(targetMember), modelObject, modelMemberMethodInfo);
                //assign delegate to field/property
                SmartBinderUtils.SetFieldOrPropertyValue(targetViewObject, targetMember, (fieldDelegate != null) ? Delegate.Combine(fieldDelegate, handler) : handler);

                bindAction = new CustomBindAction(new BindActionInfo(owner, modelObject, targetViewObject), () => { }, () => {
                    MulticastDelegate currentDelegate = SmartBinderUtils.GetFieldOrPropertyObject(targetViewObject, targetMember) as MulticastDelegate;
                    // The member is read again at removal time, so handlers added after binding
                    // stay. Delegate.Remove drops the last occurrence of this handler and yields
                    // null if it was the only one.
                    SmartBinderUtils.SetFieldOrPropertyValue(targetViewObject, targetMember, Delegate.Remove(currentDelegate, handler));
                });
            }


            return bindAction;
        }
    }
    #endregion
}
