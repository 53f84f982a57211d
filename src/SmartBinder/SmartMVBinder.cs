using System;
using System.Collections.Generic;
using System.Reflection;

namespace SmartBinder
{
    /// <summary>
    /// Base binder between view and model classes.
    /// Can bind view objects with model objects events, fields and properties.
    /// </summary>
    public class SmartMVBinder
    {
        #region Internal Vars
        [BindIgnore]
        public event Action<string> onErrorLogEvent = (s) => { };

        [BindIgnore]
        private bool _insideUnbindAll;

        /// <summary>
        /// Keyed by model root object. Each root maps to the actions created when it was bound.
        /// </summary>
        [BindIgnore]
        protected Dictionary<object, List<IBindAction>> _modelsActions = new Dictionary<object, List<IBindAction>>();

        [BindIgnore]
        protected static Type _stringType = typeof(string);

        [BindIgnore]
        private List<Type> _membersBindingRestrictedTypes = new List<Type>();
        [BindIgnore]
        public virtual List<Type> membersBindingRestrictedTypes 
        {  
            get { return _membersBindingRestrictedTypes; }
            set { _membersBindingRestrictedTypes = value; }
        }
        #endregion Internal Vars

        #region protected virtual void LogError(string error)
        /// <summary>
        /// Passed as the error callback to every attribute, so all bind errors reach
        /// onErrorLogEvent.
        /// </summary>
        protected virtual void LogError(string error)
        {
            onErrorLogEvent(error);
        }
        #endregion

        #region Add/Remove Bind

        #region public virtual bool AddBind(object modelRoot, object viewRoot)
        /// <summary>
        /// Create yield actions for model object and view object pair
        /// </summary>
        /// <param name="modelRoot">Model root object</param>
        /// <param name="viewRoot">View root object</param>
        /// <returns>True is action is succesfuly added</returns>
        public virtual bool AddBind(object modelRoot, object viewRoot)
        {
            // With the default depth of 3, members nested up to three levels below the root are
            // followed.
            return AddBind(modelRoot, viewRoot, 3);
        }
        #endregion
        #region public virtual bool AddBind(object modelRoot, object viewRoot, int maxDepth)
        /// <summary>
        /// Create binds actions for model object and view object pair
        /// </summary>
        /// <param name="modelRoot">Model root object</param>
        /// <param name="viewRoot">View root object</param>
        /// <param name="maxDepth">Binds deep into model sub objects</param>
        /// <returns>True is action is succesfuly added</returns>
        public virtual bool AddBind (object modelRoot, object viewRoot, int maxDepth)
        {
            if (modelRoot == null)
            {
                LogError("AddBind error: modelRoot == null");
                return false;
            }
            if (viewRoot == null)
            {
                LogError("AddBind error: viewRoot == null");
                return false;
            }
            if (maxDepth < 0)
            {
                LogError("AddBind error: maxDepth less than 0");
                return false;
            }

            List<IBindAction> bindActionsList = new List<IBindAction>();
            // Dictionary.Add throws if this model is already bound, so a model must be unbound
            // before it is bound again.
            _modelsActions.Add(modelRoot, bindActionsList);

            //call "Binder_OnBind" event is full backward compatibility
            SmartBinderUtils.CallEvent(modelRoot, "Binder_OnBind", new object[] { this, viewRoot });

            //bind object
            BindModelSubObject(modelRoot, viewRoot, viewRoot, null, null, bindActionsList, 0, maxDepth);

            //call "Binder_OnBindFinished" event is full backward compatibility
            SmartBinderUtils.CallEvent(modelRoot, "Binder_OnBindFinished");

            return true;
        }
        #endregion
        #region public virtual void Unbind(object model)
        /// <summary>
        /// Removes model, and all subobjects from binder
        /// </summary>
        /// <param name="model">Model object to remove</param>
        public virtual void Unbind(object model)
        {
            // During UnbindAll, nested unbinds from array actions are skipped, because the whole
            // dictionary is cleared afterward.
            if (_insideUnbindAll)
                return;

            List<IBindAction> bindList = null;

            // An unknown model is ignored, so calling this twice does nothing.
            if (_modelsActions.TryGetValue(model, out bindList))
            {
                 //call "Binder_OnUnBind" event is full backward compatibility
                SmartBinderUtils.CallEvent(model, "Binder_OnUnBind");

                foreach (IBindAction yieldAction in bindList)
                    yieldAction.OnRemove();

                bindList.Clear();
                _modelsActions.Remove(model);
            }
        }
        #endregion

        #region public virtual void UnbindAll()
        /// <summary>
        /// Remove all models binds
        /// </summary>
        public virtual void UnbindAll()
        {
            // This flag stops the Unbind calls made from OnRemove from changing the dictionary
            // while it is being enumerated.
            _insideUnbindAll = true;

            foreach (KeyValuePair<object, List<IBindAction>> pair in _modelsActions)
            {
                //call "Binder_OnUnBind" event is full backward compatibility
                SmartBinderUtils.CallEvent(pair.Key, "Binder_OnUnBind");

                List<IBindAction> bindsList = pair.Value;

                foreach (IBindAction yieldAction in bindsList)
                    yieldAction.OnRemove();
            }

            _modelsActions.Clear();

            _insideUnbindAll = false;
        }
        #endregion
        #endregion Add/Remove Bind

        #region protected virtual void BindModelSubObject(object modelSubObject, object viewRoot, object viewParentObject, MemberInfo modelSubObjectMemberInfo, object memberHolderObject, List<IBindAction> bindActionsList, int depth, int maxPropagationDepth)
        /// <summary>
        /// Go though all sub objects in model for add binding to view.
        /// Collect bind actions to do.
        /// </summary>
        /// <param name="modelSubObject">current iterated model sub object</param>
        /// <param name="viewRoot">view object</param>
        /// <param name="viewParentObject">view parent object (for model sub members)</param>
        /// <param name="modelSubObjectMemberInfo">sub object member info of parent object</param>
        /// <param name="memberHolderObject">parent model sub object</param>
        /// <param name="bindActionsList">collected bind actions list</param>
        /// <param name="depth">binding deep (start from 0)</param>
        /// <param name="maxPropagationDepth">binding maxiimum deep</param>
        protected virtual void BindModelSubObject(object modelSubObject, object viewRoot, object viewParentObject, MemberInfo modelSubObjectMemberInfo, object memberHolderObject, List<IBindAction> bindActionsList, int depth, int maxPropagationDepth)
        {
            // A null value is still processed when its member is known, so attributes on null
            // members can bind. AssignByTarget is one example.
            if (modelSubObject == null && modelSubObjectMemberInfo == null)
                return;

            if (viewParentObject == null)
                return;            

            //check if subobject memeber is bind ignored
            if (modelSubObjectMemberInfo != null && modelSubObjectMemberInfo.IsDefined(typeof(BindIgnoreAttribute), false))
                return;

            // For a null value, the declared member type stands in for the runtime type.
            Type modelSubObjectType = modelSubObject != null ? modelSubObject.GetType() : SmartBinderUtils.GetFieldOrPropertyType(modelSubObjectMemberInfo);

            if (modelSubObjectType == null)
                return;

            //dont bind sub object members if type is restricted
            if (modelSubObjectMemberInfo == null && !IsTypeMembersBindingAllowed(modelSubObjectType))
                return;

            //bind methods/fields/properties and get bind targets for members
            object[] targets = BindMemberAndGetTargets(modelSubObject, viewRoot, viewParentObject, modelSubObjectMemberInfo, memberHolderObject, bindActionsList);
            
            // The member's own attributes are bound first. Recursion below needs an actual object.
            if (modelSubObject == null)
                return;
            
            // depth starts at 0 for the root, so maxDepth 0 binds only the root's methods and its
            // direct members' attributes.
            if (depth > maxPropagationDepth)
                return;

            //dont bind sub object members if type is restricted
            if (!IsTypeMembersBindingAllowed(modelSubObjectType))
                return;

            //iterate throught binder object members
            MemberInfo[] subObjMembersInfo = modelSubObjectType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (MemberInfo memberInfo in subObjMembersInfo)
            {
                //if member is model sub object method member
                if (memberInfo is MethodInfo)
                {
                    // Each method binds against every target of its holder, so one method can
                    // subscribe to several view objects.
                    foreach (object target in targets)
                        BindMemberAndGetTargets(modelSubObject, viewRoot, target, memberInfo, modelSubObject, bindActionsList);
                }
                //if member is model sub object field or property
                else if (SmartBinderUtils.IsMemberFieldOrProperty(memberInfo))
                {
                    //check if field is marked for separate binding with parent object
                    bool isSeparatedProperty = (modelSubObjectMemberInfo != null) ? modelSubObjectMemberInfo.IsDefined(typeof(BindSeparatedAttribute), false) : false;

                    // The separated sub-members become new roots under _modelsActions, so they
                    // update and unbind independently of this root.
                    if (isSeparatedProperty)
                    {
                        //bind separated sub object member for parent view object
                        AddBind(SmartBinderUtils.GetFieldOrPropertyObject(modelSubObject, memberInfo), viewParentObject);
                    }
                    else
                    {
                        //do binding for all member targets
                        foreach (object target in targets)
                            BindModelSubObject(SmartBinderUtils.GetFieldOrPropertyObject(modelSubObject, memberInfo), viewRoot, target, memberInfo, modelSubObject, bindActionsList, depth + 1, maxPropagationDepth);
                    }
                }
            }
        }
        #endregion
        #region protected virtual object[] BindMemberAndGetTargets(
        protected virtual object[] BindMemberAndGetTargets(
            object modelSubObject,
            object viewRoot,
            object viewParentObject,
            MemberInfo modelSubObjectMemberInfo,
            object memberHolderObject,
            List<IBindAction> bindActionsList)
        {
            object[] targets = GetTargets(viewRoot, viewParentObject, modelSubObject, modelSubObjectMemberInfo);
            BindMember(targets, modelSubObjectMemberInfo, memberHolderObject, bindActionsList);
            return targets;
        }
        #endregion

        #region protected virtual void BindMember(object[] bindViewTargets, MemberInfo modelSubObjectMemberInfo, object memberHolderObject, List<IBindAction> bindActionsList)
        protected virtual void BindMember(object[] bindViewTargets, MemberInfo modelSubObjectMemberInfo, object memberHolderObject, List<IBindAction> bindActionsList)
        {
            //get bind actions attributes to do bind
            if (modelSubObjectMemberInfo != null)
            {
                // A marked member with no action attributes still contributes targets, which lets
                // its sub-members bind against a chosen view object.
                object[] bindActions = modelSubObjectMemberInfo.GetCustomAttributes(typeof(IBindActionAttribute), true);
                if (bindActions != null)
                {
                    //create bind action
                    foreach (IBindActionAttribute bindActionAttribute in bindActions)
                    {
                        IBindAction[] yieldActions = bindActionAttribute.CreateBindActions(this, bindViewTargets, memberHolderObject, modelSubObjectMemberInfo, LogError);

                        if (yieldActions != null)
                            foreach (IBindAction yeldAction in yieldActions)
                                if (yeldAction != null)
                                    bindActionsList.Add(yeldAction);
                    }
                }
            }
        }
        #endregion

        #region protected virtual object[] GetTargets(object viewRoot, object viewParentObject, object modelSubObject, MemberInfo modelSubObjectMemberInfo)
        protected virtual object[] GetTargets(object viewRoot, object viewParentObject, object modelSubObject, MemberInfo modelSubObjectMemberInfo)
        {
            List<object> targetObjectsList = new List<object>();

            if (modelSubObjectMemberInfo != null)
            {
                // A member with no target attribute gets an empty list, so its sub-members bind to
                // nothing.
                object[] targetsAttributes = modelSubObjectMemberInfo.GetCustomAttributes(typeof(IBindTargetAttribute), true);
                if (targetsAttributes != null)
                {
                    foreach (object targetAttribute in targetsAttributes)
                    {
                        object[] attributeTargets = ((IBindTargetAttribute)targetAttribute).GetTargets(viewParentObject, viewRoot, LogError);
                        if (attributeTargets != null)
                            targetObjectsList.AddRange(attributeTargets);
                    }
                }
            }
            else
            {
                // The root, with no member info, always targets the view object it was given.
                targetObjectsList.Add(viewParentObject);
            }

            return targetObjectsList.ToArray();
        }
        #endregion

        #region restrict members binding
        #region protected virtual bool IsTypeMembersBindingAllowed(Type type)
        protected virtual bool IsTypeMembersBindingAllowed(Type type)
        {
            //check primitive
            if (type.IsPrimitive)
                return false;

            //check string
            if (type == _stringType)
                return false;

            //check restrict list
            if (membersBindingRestrictedTypes != null && membersBindingRestrictedTypes.Contains(type))
                return false;

            return true;
        }
        #endregion
        #endregion restrict members binding

        #region Update Bindings
        /// <summary>
        /// updates binding value for binded view in model
        /// </summary>
        /// <param name="model"></param>
        public virtual void UpdateBindings(object model)
        {
            List<IBindAction> bindList = null;

            // Actions run in the order they were created. An unbound model is ignored.
            if (_modelsActions.TryGetValue(model, out bindList))
            {
                foreach (IBindAction yieldAction in bindList)
                    yieldAction.UpdateBind();
            }
        }

        /// <summary>
        /// Update all binded views.
        /// </summary>
        public virtual void UpdateAllBindings()
        {
            foreach (KeyValuePair<object, List<IBindAction>> pair in _modelsActions)
            {
                foreach (IBindAction yieldAction in pair.Value)
                    yieldAction.UpdateBind();
            }
        }

        #endregion
    }
}
