using System.Collections;
using UnityEngine;

namespace ZenriRo.UnityExtentions
{
    /// <summary>
    /// Runs coroutines for classes that are not MonoBehaviours. They run on one host object that
    /// survives level loads.
    /// </summary>
    public static class ExternalCoroutine
    {
        private class CoroutineHost : MonoBehaviour
        {
        }

        private static CoroutineHost _host;

        public static StopableCoroutine Start(IEnumerator routine)
        {
            if (_host == null)
            {
                var hostGO = new GameObject("ExternalCoroutine");
                Object.DontDestroyOnLoad(hostGO);
                _host = hostGO.AddComponent<CoroutineHost>();
            }
            return new StopableCoroutine(routine, _host);
        }
    }

    /// <summary>
    /// Stop is safe after the coroutine ended and from inside the coroutine itself.
    /// </summary>
    public class StopableCoroutine
    {
        private IEnumerator _routine;
        private MonoBehaviour _host;
        private Coroutine _coroutine;
        private bool _isStopped;

        internal StopableCoroutine(IEnumerator routine, MonoBehaviour host)
        {
            _routine = routine;
            _host = host;
            _coroutine = host.StartCoroutine(Wrapper());
        }

        public void Stop()
        {
            _isStopped = true;
            if (_host != null && _coroutine != null)
            {
                _host.StopCoroutine(_coroutine);
            }
        }

        private IEnumerator Wrapper()
        {
            // The flag is checked after every step, so a Stop called from inside the routine ends
            // it before its next step.
            while (_routine.MoveNext() && !_isStopped)
                yield return _routine.Current;
        }
    }
}
