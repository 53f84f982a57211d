/*
 * Stores the view object itself into the model field or property that carries the attribute. It
 * first checks that the view object's runtime type equals the member's declared type. On update
 * the returned action writes the view object into the member, and on remove it writes null. Each
 * failed check logs through the callback and returns null, which the binder's BindMember skips.
 */
using System;
using System.Reflection;

namespace SmartBinder
{
    /// <summary>
    /// Sets target view object to the model field or property this attribute is placed on.
    /// Also binder checks that the model field or property has the same type as the target view object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AssignByTargetAttribute : BindActionAttribute
    {
        public AssignByTargetAttribute()
        {

        }

        public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            if (targetViewObject == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("AssignByTargetAttribute: target view object is null");
                return null;
            }

            //type of assign variable
            Type sourceType = targetViewObject.GetType();
            //type of bind binder member (property,field)
            Type targetType = SmartBinderUtils.GetFieldOrPropertyType(modelMemberInfo);
            // Exact type equality is required, so a view object of a derived type, or one that
            // implements the member's interface type, is rejected.
            if (sourceType != targetType)
            {
                if (errorLogCallback != null)
                    errorLogCallback("AssignByTargetAttribute: target view [" + sourceType.Name  + "] not match model member [" + modelMemberInfo.Name + "] type [" + targetType.Name + "]");
                return null;
            }

            Action update = null;
            Action remove = null;

            FieldInfo mfi = modelMemberInfo as FieldInfo;
            PropertyInfo mpi = modelMemberInfo as PropertyInfo;

            if (mfi == null && mpi == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: member [" + modelMemberInfo.Name + "] in class [" + modelMemberInfo.DeclaringType.Name + "] nor field or propery");
                return null;
            }

            //define model member set value function
            MethodInfo mpiSetMI = null;
            // One argument array is allocated here and reused by both property lambdas on every
            // call.
            Object[] setValue = new Object[1];
            if (mpi != null)
                mpiSetMI = mpi.GetSetMethod();
            if (mpi != null && mpiSetMI == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("AssignByTargetAttribute: model member [" + modelMemberInfo.Name + "] has no public setter");
                return null;
            }
            
            // Fields are written directly, while properties go through the public setter checked
            // above.
            if (mfi != null)
            {
                update = () => { mfi.SetValue(modelObject, targetViewObject);  };
                remove = () => { mfi.SetValue(modelObject, null); };
            }
            else
            {
                update = () => { setValue[0] = targetViewObject; mpiSetMI.Invoke(modelObject, setValue); };
                remove = () => { setValue[0] = null;     mpiSetMI.Invoke(modelObject, setValue); };
            }

            // The binder later calls UpdateBind and OnRemove on this action through the model's
            // action list.
            BindActionInfo info = new BindActionInfo(owner, modelObject, targetViewObject);
            return new CustomBindAction(info, update,remove);
        }
    }
}
