/*
 * Runs one WWW request per throwaway GameObject. CreateNewRequest spawns the object, a Start
 * method stores the callbacks and launches HandleRequest, and HandleRequest reports the outcome
 * and then destroys the object.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ZenriRo
{
    public class ServerHTTPRequest : MonoBehaviour
	{
		
		WWW _request;			//request
		Action<byte[]> _onResultBytes; // result 
		Action<string> _onResult; // result 
		Action<string> _onError; // error in request

		public static ServerHTTPRequest CreateNewRequest(){
										// DontDestroyOnLoad keeps the object and its coroutine
										// alive if a new scene loads before the reply arrives.
										var go = new GameObject ("[system]" + typeof (ServerHTTPRequest).Name);
										DontDestroyOnLoad (go);
										return go.AddComponent<ServerHTTPRequest> ();
								}

		public void StartTextRequest(string url, Action<string> onResult, Action<string> onError){
										StartPostRequest (url, null, onResult, onError);
								}
		public void StartPostRequest(string url, WWWForm form,  Action<string> onResult, Action<string> onError)
		{
							// A null form makes WWW send a GET; a non-null form makes it a POST.
							if (form!=null)
										_request = new WWW (url,form);
							else
										_request = new WWW (url);
							_onResult = onResult;
							_onError = onError;
										StartCoroutine (HandleRequest ());
								}

		public void GetBytesRequest(string url, Action<byte[]> onResult, Action<string> onError)
		{
										_request = new WWW (url);
										_onResultBytes = onResult;
										_onError = onError;
										StartCoroutine (HandleRequest ());
								}

		IEnumerator HandleRequest(){
										yield return _request;

										// On an error only onError fires, because the later checks
										// require an empty error, so no result callback follows.
										if (!string.IsNullOrEmpty (_request.error) && _onError != null){
														_onError.Invoke (_request.error);
														yield return null;
										}

										if (_request.isDone && _onResult != null && string.IsNullOrEmpty (_request.error)) 
											_onResult.Invoke (_request.text);
										
										if (_request.isDone && _onResultBytes != null && string.IsNullOrEmpty (_request.error)) 
											_onResultBytes.Invoke (_request.bytes);

										// The object removes itself once finished, so each
										// component serves exactly one request.
										_request.Dispose();
										Destroy(this.gameObject);
										yield return null;
								}

		

	}

}
