/*
 * Component that owns the timed complex weapon affects on one GameObject and a registry of named
 * ModsChain objects. While enabled, a coroutine ticks every affect about every 0.2 seconds and
 * drops those that report completion. Every removal path except Reset calls the affect's OnRemove
 * and then raises onAffectRemoved. AddAffect sets up a new affect, optionally replacing earlier
 * ones from the same config, and raises onAffectAdded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenriRo.MPShooter
{
    public class WeaponAffectsManager : MonoBehaviour
    {
        /// <summary>
        /// Initialised with empty handlers so they can be invoked without a null check.
        /// </summary>
        public event Action<BaseComplexWeaponAffect> onAffectRemoved = (ca) => { };
        public event Action<BaseComplexWeaponAffect> onAffectAdded = (ca) => { };
        
        List<BaseComplexWeaponAffect> _complexAffects = new List<BaseComplexWeaponAffect>();
        Dictionary<string, ModsChain> _modsChains = new Dictionary<string, ModsChain>();
        /// <summary>
        /// Read once in Awake from the same GameObject; it is null when no Actor component is
        /// attached.
        /// </summary>
        Actor _actor;

        /// <summary>
        /// Returns the existing component or adds one, so repeated calls on one object share a
        /// single manager. A null object yields null.
        /// </summary>
        public static WeaponAffectsManager GetOrAdd(GameObject go)
        {
            if (go == null)
                return null;

            var impl = go.GetComponent<WeaponAffectsManager>();
            if (impl == null)
                impl = go.AddComponent<WeaponAffectsManager>();

            return impl;
        }

        public static WeaponAffectsManager GetOrAdd(Component c)
        {
            if (c == null)
                return null;

            return GetOrAdd(c.gameObject);
        }

        public List<BaseComplexWeaponAffect> complexAffects
        {
            get { return _complexAffects; }
        }

        public Actor actor
        {
            get { return _actor; }
        }

        void Awake()
        {
            _actor = GetComponent<Actor>();
        }
        
        void Start()
        {
        }

        void OnEnable()
        {
            // Each enable starts from an empty list and a fresh coroutine. OnDisable stops the
            // coroutine, so affects do not tick while disabled and are discarded on re-enable.
            Reset();
            StartCoroutine(UpdateCoroutine());
        }

        void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator UpdateCoroutine()
        {
            var period = new WaitForSeconds(0.2f);
            var _prevT = Time.time;

            while (true)
            {
                // Uses the real elapsed time rather than the nominal 0.2 s period, so affects
                // advance by the true interval when frames run long. On the first pass dt is 0.
                var dt = Time.time - _prevT;
                _prevT = Time.time;

                // Each affect is ticked and, once completed, notified and removed in the same
                // pass.
                _complexAffects.RemoveAll(ca =>
                {
                    ca.Update(dt);
                    if (ca.isCompleted)
                    {
                        ProcessComplexAffectRemove(ca);
                        return true;
                    }
                    return false;
                });

                yield return period;
            }
        }

        /// <summary>
        /// Clears the list without calling OnRemove or raising onAffectRemoved, unlike
        /// RemoveAllAffects.
        /// </summary>
        public void Reset()
        {
            _complexAffects.Clear();
        }

        public void RemoveAllAffects()
        {
            _complexAffects.RemoveAll(ca =>
            {
                ProcessComplexAffectRemove(ca);
                return true;
            });
        }

        public void RemoveAffects(ComplexWeaponAffectCfg.Category category)
        {
            _complexAffects.RemoveAll(ca =>
            {
                if (ca.cfg.category == category)
                {
                    ProcessComplexAffectRemove(ca);
                    return true;
                }
                return false;
            });
        }

        public void RemoveAffects(ComplexWeaponAffectCfg complexAffectCfg)
        {
            _complexAffects.RemoveAll(ca =>
            {
                if (ca.cfg == complexAffectCfg)
                {
                    ProcessComplexAffectRemove(ca);
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Returns false for null or for an affect not in the list; notification happens only after
        /// a successful removal.
        /// </summary>
        public bool RemoveAffect(BaseComplexWeaponAffect complexAffect)
        {
            if (complexAffect == null || !_complexAffects.Remove(complexAffect))
                return false;
            ProcessComplexAffectRemove(complexAffect);
            return true;
        }

        void ProcessComplexAffectRemove(BaseComplexWeaponAffect complexAffect)
        {
            complexAffect.OnRemove();
            onAffectRemoved(complexAffect);
        }

        public BaseComplexWeaponAffect AddAffect(ComplexWeaponAffectCfg affectCfg, float multiplier, AffectHitInfo hitInfo, Action onAffectRemovedAction = null)
        {
            if (affectCfg == null)
                return null;

            // With replacePrev, earlier affects from this same config are removed, with
            // notifications, before the new one is added.
            if (affectCfg.replacePrev)
            {
                RemoveAffects(affectCfg);
            }

            var ca = new BaseComplexWeaponAffect();
            ca.Setup(this, affectCfg, multiplier, hitInfo);

            if (onAffectRemovedAction != null)
                ca.onAffectRemoved += onAffectRemovedAction;

            // The affect is in the list before OnAdd and onAffectAdded run, so their code sees it
            // in complexAffects.
            _complexAffects.Add(ca);
            ca.OnAdd();
            onAffectAdded(ca);
            return ca;
        }

        /// <summary>
        /// Creates a chain on first request; later requests with the same name return that same
        /// instance.
        /// </summary>
        public ModsChain GetModChain(string chainName)
        {
            ModsChain mc = null;
            if (!_modsChains.TryGetValue(chainName, out mc))
            {
                mc = new ModsChain();
                _modsChains.Add(chainName, mc);
            }
            return mc;
        }

        public T GetComponentForAffect<T>() where T:MonoBehaviour
        {
            return GetComponent<T>();
        }
    }
}
