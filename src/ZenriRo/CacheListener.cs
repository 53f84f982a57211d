/*
 * Re-raises Unity's OnEnable and OnDisable callbacks as events; empty default handlers let them
 * fire without subscribers.
 */
using System;
using UnityEngine;

namespace ZenriRo
{
    public class CacheListener : MonoBehaviour
    {
        public event Action onEnable = delegate { };
        public event Action onDisable = delegate { };
        void OnDisable()
        {
            onDisable();
        }
        void OnEnable()
        {
            onEnable();
        }
    }
}
