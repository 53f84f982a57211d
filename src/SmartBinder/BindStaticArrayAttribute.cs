using System;
using System.Reflection;

namespace SmartBinder
{
    /// <summary>
    /// Binds bind target array with binder object array, with same size.
    /// This attribute doesn't support dynamic array.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BindStaticArrayAttribute : BindActionAttribute
    {
        private bool _initModelArray;
        private Array _modelsArray;

        /// <summary>
        /// When this is true, every model array slot is replaced with a new instance of the element
        /// type at bind time.
        /// </summary>
        public BindStaticArrayAttribute(bool initModelArray)
        {
            _initModelArray = initModelArray;
        }

        #region public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        /// <summary>
        /// This method always returns null.
        /// Use CreateBindActions which override BindActionAttribute method
        /// </summary>
        public override IBindAction CreateBindAction(SmartMVBinder owner, object targetViewObject, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            return null;
        }
        #endregion

        #region public override IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        /// <summary>
        /// Create binding for each binder object and target view object in arrays.
        /// Arrays must have same size.
        /// Model must hold array object, that's doesn't changes on model lifetime.
        /// If constructor InitModelArray(true) then binded array items would be initilized with new objects.
        /// This way works only if binditem object is reference or have default construstor.
        /// </summary>
        public override IBindAction[] CreateBindActions(SmartMVBinder owner, object[] targetViewObjects, object modelObject, MemberInfo modelMemberInfo, Action<string> errorLogCallback)
        {
            // The array is read once here. Later updates and unbinds use this stored reference,
            // not the member's current value.
            object modelsArrayObject = SmartBinderUtils.GetFieldOrPropertyObject(modelObject, modelMemberInfo);
            if (!(modelsArrayObject is Array))
            {
                if (errorLogCallback != null)
                    errorLogCallback(string.Format("BindStaticArrayAttribute error model member[{0}] is not array", modelMemberInfo.Name));
                return null;
            }

            _modelsArray = modelsArrayObject as Array;
            Type itemType = modelsArrayObject.GetType().GetElementType();

            //init model instance
            if (_initModelArray)
            {
                // Activator.CreateInstance needs a public parameterless constructor for reference
                // types. For value types it gives the default value.
                for (int i = 0; i < _modelsArray.Length; i++)
                    _modelsArray.SetValue(Activator.CreateInstance(itemType), i);
            }

            //static constant binds
            int minArraySize = Math.Min(targetViewObjects.Length, _modelsArray.Length);
            // Each pair becomes a separate root binding in the owner, so items update and unbind
            // by their own keys. With 5 targets and 3 slots, only 3 are bound.
            for (int i = 0; i < minArraySize; i++)
                owner.AddBind(_modelsArray.GetValue(i), targetViewObjects.GetValue(i));

            // The single returned action fans update and remove out to the per-item roots bound
            // above.
            return new IBindAction[] { new CustomBindAction(new BindActionInfo(owner, modelsArrayObject, targetViewObjects), ()=> {

                for (int i = 0; i < minArraySize; i++)
                    owner.UpdateBindings(_modelsArray.GetValue(i));

            }, () => {

                for (int i = 0; i < minArraySize; i++)
                    owner.Unbind(_modelsArray.GetValue(i));

            })
            };
        }
        #endregion
    }
}
