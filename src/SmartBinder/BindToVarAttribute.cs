/*
 * Builds one copy action between a model field or property and a public member of the view object
 * with the same type, named in the attribute. The view member is looked up by name, and the first
 * one whose field or property type equals the model member's type is used. Write, the default,
 * copies model to view, and Read copies view to model. The accessors needed for that direction are
 * checked first. One of eight lambdas is then chosen by whether each side is a field or a property
 * and by the direction. Each failure logs and returns null.
 */
using System;
using System.Reflection;

namespace SmartBinder
{
    /// <summary>
    /// Binds model (or any subobject "in deep" of model) with target member with same type.
    /// Binding works with public fields and properties
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindToVarAttribute : BindActionAttribute
    {
        private string _targetVarMemberName;
        /// <summary>
        /// Defaults to Write, so the one-argument constructor copies the model into the view.
        /// </summary>
        private VarBindDirection _actionDirection = VarBindDirection.Write;

        public BindToVarAttribute(string targetVarMemberName)
        {
            _targetVarMemberName = targetVarMemberName;
        }

        public BindToVarAttribute(string targetVarMemberName, VarBindDirection actionDirection)
        {
            _targetVarMemberName = targetVarMemberName;
            _actionDirection = actionDirection;
        }

        public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            // The name is checked on each bind call, so an empty name fails every bind attempt
            // rather than failing at construction.
            if (string.IsNullOrEmpty(_targetVarMemberName))
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: targetVarMemberName is empty");
                return null;
            }

            Type viewType = targetViewObject.GetType();
            // Static members are included, so a public static field or property can match;
            // reflection ignores the instance passed for static members in the lambdas below.
            MemberInfo[] gettedTypeMembers = viewType.GetMember(_targetVarMemberName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

            if (gettedTypeMembers == null || gettedTypeMembers.Length <= 0)
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: member [" + _targetVarMemberName + "] not present on target object class: " + viewType.Name);
                return null;
            }

            MemberInfo targetMemberInfo = null;
            Type modelMemberType = SmartBinderUtils.GetFieldOrPropertyType(modelMemberInfo);

            // The first candidate whose type exactly equals the model member's type wins, so
            // assignable or derived types do not match.
            foreach (MemberInfo sourceMember in gettedTypeMembers)
            {
                Type sourceMemberType = SmartBinderUtils.GetFieldOrPropertyType(sourceMember);
                if (sourceMemberType == modelMemberType)
                {
                    targetMemberInfo = sourceMember;
                    break;
                }
            }

            if (targetMemberInfo == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback(string.Format(
                    "BindToVarAttribute: target view member [{0}] not match model member [{1}] type [{2}]",
                    _targetVarMemberName,
                    modelMemberInfo.Name,
                    modelMemberType.Name
                    ));
                return null;
            }

            Action sourceToTarget = null;

            FieldInfo mfi = modelMemberInfo as FieldInfo;
            PropertyInfo mpi = modelMemberInfo as PropertyInfo;
            FieldInfo tfi = targetMemberInfo as FieldInfo;
            PropertyInfo tpi = targetMemberInfo as PropertyInfo;

            if (mfi == null && mpi == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: member [" + modelMemberInfo.Name + "] in class [" + modelMemberInfo.DeclaringType.Name + "] nor field or propery");
                return null;
            }

            if (tfi == null && tpi == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: member [" + targetMemberInfo.Name + "] in class [" + targetMemberInfo.DeclaringType.Name + "]  nor field or propery");
                return null;
            }

            MethodInfo mpiGetMI = null;
            MethodInfo mpiSetMI = null;
            if (mpi != null)
            {
                mpiGetMI = mpi.GetGetMethod();
                mpiSetMI = mpi.GetSetMethod();
            }

            MethodInfo tpiGetMI = null;
            MethodInfo tpiSetMI = null;
            if (tpi != null)
            {
                tpiGetMI = tpi.GetGetMethod();
                tpiSetMI = tpi.GetSetMethod();
            }

            // Write reads the model and sets the target; Read reads the target and sets the model.
            bool read = _actionDirection == VarBindDirection.Read;
            // Only the accessors actually used are required: Write needs the model getter and the
            // target setter, and Read needs the target getter and the model setter. Fields need no
            // check. For example, a model property with only a public getter passes under Write
            // but fails under Read.
            if ((mpi != null && (read ? mpiSetMI : mpiGetMI) == null) || (tpi != null && (read ? tpiGetMI : tpiSetMI) == null))
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindToVarAttribute: model member [" + modelMemberInfo.Name + "] or target member [" + targetMemberInfo.Name + "] has no public accessor for direction " + _actionDirection);
                return null;
            }

            //vars accessors flags
            int pathNumFlags =
            (mfi == null ? 4 : 0) +         //use model properties
            (tfi == null ? 2 : 0) +         //use target properties
            (_actionDirection == VarBindDirection.Read ? 1 : 0);

            // The flag sum picks the lambda: 4 if the model side is a property, 2 if the target
            // side is a property, 1 for Read. For example, a model property, a target field and
            // Read give 4+0+1 = 5, so the action reads the target field and invokes the model
            // setter. The one-slot array is shared by every invocation of the chosen lambda.
            Object[] getedValue = new Object[1];
            switch (pathNumFlags)
            {
                case (0): sourceToTarget = () => { tfi.SetValue(targetViewObject, mfi.GetValue(modelObject)); };  break;   //________  Model field	       ==>	      Target field
                case (1): sourceToTarget = () => { mfi.SetValue(modelObject, tfi.GetValue(targetViewObject));}; break;   //READ_ONLY Model field	       ==>	      Target field

                case (2): sourceToTarget = () => { getedValue[0] = mfi.GetValue(modelObject);     tpiSetMI.Invoke(targetViewObject, getedValue); }; break;   //________  Model field	       ==>	      Target property
                case (3): sourceToTarget = () => { mfi.SetValue(modelObject, tpiGetMI.Invoke(targetViewObject, null)); }; break;   //READ_ONLY Model field	       ==>	      Target property

                case (4): sourceToTarget = () => { tfi.SetValue(targetViewObject, mpiGetMI.Invoke(modelObject, null)); };  break; //________  Model property	       ==>	      Target field
                case (5): sourceToTarget = () => { getedValue[0] = tfi.GetValue(targetViewObject);     mpiSetMI.Invoke(modelObject, getedValue); };  break; //READ_ONLY Model property	       ==>	      Target field

                case (6): sourceToTarget = () => { getedValue[0] = mpiGetMI.Invoke(modelObject, null);     tpiSetMI.Invoke(targetViewObject, getedValue); };break;   //________  Model property	       ==>	      Target property
                case (7): sourceToTarget = () => { getedValue[0] = tpiGetMI.Invoke(targetViewObject, null); mpiSetMI.Invoke(modelObject, getedValue); }; break;  //READ_ONLY Model property	       ==>	      Target property
            }


            // Unlike AssignByTargetAttribute, this action is built with the copy delegate only and
            // supplies no removal step of its own.
            BindActionInfo info = new BindActionInfo(owner, modelObject, targetViewObject);
            return new CustomBindAction(info, sourceToTarget);
        }
    }
}
