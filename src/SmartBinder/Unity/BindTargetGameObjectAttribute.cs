/*
 * Resolves the view objects an attribute binds to. Starting from a GameObject, it finds children
 * by slash-separated paths, or uses that GameObject itself when no paths are set. It can then map
 * each result to a component of a given type, adding the component when allowed. Subclasses choose
 * the paths and component type through the constructors and inherit GetTargets. Problems go to the
 * error callback rather than being thrown, and paths that resolve to nothing are dropped from the
 * result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmartBinder.Unity
{
    /// <summary>
    /// Bind component by GameObject
    /// </summary>
    /// <param name="gameObjectNames">full transfom path, i.e. Sub/Inner/MyGameObject</param>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.All)]
    public class BindTargetGameObjectAttribute : BindTargetAttribute
    {
        /// <summary>
        /// Null means bind to viewSubParent itself. An empty array resolves nothing.
        /// </summary>
        protected string[] _gameObjectNames;
        protected Type _componentType;
        /// <summary>
        /// Stays false under the constructors that do not take it.
        /// </summary>
        protected bool _createComponentIfMissed;

        public BindTargetGameObjectAttribute(params string[] gameObjectNames)
        {
            _gameObjectNames = gameObjectNames;
            _componentType = null;
        }

        public BindTargetGameObjectAttribute(Type componentType, params string[] gameObjectNames)
        {
            _gameObjectNames = gameObjectNames;
            _componentType = componentType;
        }

        public BindTargetGameObjectAttribute(Type componentType, bool createComponentIfMissed, params string[] gameObjectNames)
        {
            _gameObjectNames = gameObjectNames;
            _componentType = componentType;
            _createComponentIfMissed = createComponentIfMissed;
        }

        public BindTargetGameObjectAttribute(Type componentType, bool createComponentIfMissed)
        {
            _gameObjectNames = null;
            _componentType = componentType;
            _createComponentIfMissed = createComponentIfMissed;
        }

        /// <summary>
        /// Splits at the first '/', matches the first segment anywhere in the hierarchy, then
        /// resolves the rest relative to that match. For example, "Sub/Inner/MyGO" searches for
        /// "Sub" and then calls Find("Inner/MyGO") on it.
        /// </summary>
        private Transform FindGameObject(Transform parent, string name)
        {
            // A leading '/' gives index 0, which is treated like no separator, so the whole name
            // is matched as one segment.
            int ind = name.IndexOf('/');
            string firstSegment = ind > 0 ? name.Substring(0, ind) : name;
            string restOfPath = ind > 0 ? name.Substring(ind + 1, name.Length - (ind + 1)) : null;
            // The result includes parent itself and all its descendants. Unity skips inactive
            // objects with this overload.
            Transform[] childs = parent.GetComponentsInChildren<Transform>();
            foreach (Transform t in childs)
            {
                if (t.name.Equals(firstSegment))
                {
                    // A trailing slash, as in "Sub/", leaves an empty rest, so the match itself is
                    // returned.
                    if (string.IsNullOrEmpty(restOfPath))
                    {
                        return t;
                    }
                    // Only the first name match is tried. If the rest of the path is not under it,
                    // the result is null even when another object with the same name holds that
                    // path.
                    return t.Find(restOfPath);
                }
            }
            return null;
        }

        /// <summary>
        /// Result order follows _gameObjectNames. Paths that are not found are logged and skipped,
        /// so the array can be shorter than the list of names.
        /// </summary>
        public override object[] GetTargets(object viewSubParent, object viewRoot, Action<string> errorLogCallback)
        {
            GameObject subGO = viewSubParent as GameObject;
            if (subGO == null)
            {
                if (errorLogCallback != null)
                    errorLogCallback("BindTargetGameObjectAttribute: viewSubParent [" + viewSubParent + "] is not Unity GameObject");
                return null;
            }
            List<object> ret = new List<object>(); // as result provide GameObjects or Components objects
            // if gameObjectNames == null take gameObject from viewSubParent
            if (_gameObjectNames != null)
            {
                foreach (string goPath in _gameObjectNames)
                {
                    Transform tf = FindGameObject(subGO.transform, goPath);
                    if (tf == null)
                    {
                        if (errorLogCallback != null)
                            errorLogCallback("BindTargetGameObjectAttribute: GameObject [" + goPath + "] not found in hierarhy started from [" + subGO + "]");
                    }
                    else
                    {
                        ret.Add(tf.gameObject);
                    }
                }
            }
            else
            {
                // With no paths, the sub-parent GameObject itself is the only target.
                ret.Add(subGO);
            }
            // if specified by _componentType extract it
            if (_componentType != null)
            {
                // Replaces each GameObject with its component, one for one.
                List<object> gameObjects = ret;
                ret = new List<object>();
                foreach (object  t in gameObjects)
                {
                    GameObject go = t as GameObject;
                    Component c = go.GetComponent(_componentType);
                    if (c == null)
                    {
                        if (!_createComponentIfMissed)
                        {
                            if (errorLogCallback != null)
                                errorLogCallback("BindTargetGameObjectAttribute: Component [" + _componentType.Name + "] not found in GameObject [" + go + "]");
                        }
                        else
                        {
                            // Only reached when _createComponentIfMissed is set.
                            c = go.AddComponent(_componentType);
                        }
                    }
                    // A component that is missing and not created is still added as null, which
                    // keeps positions aligned with the found GameObjects.
                    ret.Add(c);
                }
            }
            return ret.ToArray();
        }
    }
}
