using System;
using System.Reflection;
using System.Collections.Generic;

namespace SmartBinder
{
    /// <summary>
    /// Base class of attribute that creating bind actions
    /// </summary>
    public class BindActionAttribute : Attribute, IBindActionAttribute
    {
        public BindActionAttribute()
        {
        }
        #region public virtual IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        /// <summary>
        /// Create bind actions for target view object (or objects), model object and model object member.
        /// Method redirect to single bind CreateBindAction( ... ) method.
        /// </summary>
        /// <param name="owner">SmartMVBinder object</param>
        /// <param name="targetViewObjects">Target view object, to bind</param>
        /// <param name="modelObject">Model object that holds some member</param>
        /// <param name="modelMemberInfo">Member of model object to bind with</param>
        /// <param name="errorLogCallback">Function callback on error occured</param>
        /// <returns>Bind action</returns>
        public virtual IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            // A null or empty target list yields null, which BindMember treats as "no actions".
            if (targetViewObjects == null || targetViewObjects.Length <= 0)
                return null;

            // One entry is added per target, in target order, and nulls are kept. BindMember skips
            // the nulls when it collects the actions.
            List<IBindAction> bindActions = new List<IBindAction>();

            foreach(object targetViewObject in targetViewObjects)
                bindActions.Add(CreateBindAction(owner, targetViewObject, modelObject, modelMemberInfo, errorLogCallback));

            return bindActions.ToArray();
        }
        #endregion

        #region public virtual IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        /// <summary>
        /// Create bind action for target view object, model object and model object member.
        /// </summary>
        /// <param name="owner">SmartMVBinder object</param>
        /// <param name="targetViewObject">Target view object, to bind</param>
        /// <param name="modelObject">Model object that holds some member</param>
        /// <param name="modelMemberInfo">Member of model object to bind with</param>
        /// <param name="errorLogCallback">Function callback on error occured</param>
        /// <returns>Bind action</returns>
        public virtual IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            // The base type creates nothing. Subclasses override this or CreateBindActions.
            return null;
        }
        #endregion
    }
}
