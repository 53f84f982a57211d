/*
 * Deactivates its GameObject a set time after each enable, optionally taking that time from the
 * particle system's duration.
 */
using System.Collections;
using UnityEngine;

namespace ZenriRo
{
    public class ObjectDisabler : MonoBehaviour
    {
        public float liveTime = 1f;
        public bool autoTimeForParticles;
        
		private void OnEnable() 
		{
            if (autoTimeForParticles && particleSystem != null)
                liveTime = particleSystem.duration;

            StartCoroutine(DisableCoroutine());
		}  

        IEnumerator DisableCoroutine()
        {
            // Each enable starts a fresh wait.
            yield return new WaitForSeconds(liveTime);

            gameObject.SetActive(false);
        }
    }
}
