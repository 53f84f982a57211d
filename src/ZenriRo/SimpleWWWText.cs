/*
 * Keeps one component that downloads a URL's text with Unity's WWW in a coroutine and hands the
 * text to a callback. GetHTML starts the coroutine only when no download is pending, and isBusy
 * reports a download still in progress.
 */
using System;
using System.Collections;
using UnityEngine;

namespace ZenriRo
{
  public class SimpleWWWText : MonoBehaviour
  {
    private System.Action<string> _result;
    private WWW _downloader;
    private static SimpleWWWText _instance;
    public bool dontDestroyOnLoad = true;

    public static SimpleWWWText instance
    {
      get
      {
        return SimpleWWWText._instance;
      }
    }

    public bool isBusy
    {
      get
      {
        if (this._downloader != null && !this._downloader.isDone)
          return true;
        return false;
      }
    }

    private void Awake()
    {
      // A later copy destroys its own GameObject, so the first instance stays the singleton.
      if (SimpleWWWText._instance != null)
      {
        UnityEngine.Object.Destroy(this.gameObject);
      }
      else
      {
        SimpleWWWText._instance = this;
        if (!this.dontDestroyOnLoad)
          return;
        UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
      }
    }

    public void GetHTML(string uri, System.Action<string> onResult)
    {
      // Only one request runs at a time: the callback gets an error string instead, and the new
      // request is dropped.
      if (this.isBusy)
      {
        if (onResult != null)
          onResult("error: BUSY");
        Debug.LogError("SimpleWWWText is busy now. You should check isBusy flag before invoke.");
        return;
      }
      this._result = onResult;
      this.StartCoroutine(this.HandleWWW(uri));
    }

    private IEnumerator HandleWWW(string url)
    {
      this._downloader = new WWW(url);
      Debug.Log("SimpleWWWText:  " + this._downloader.url);
      // Yielding the WWW object suspends the coroutine until the download finishes, then the
      // stored callback receives the response text.
      yield return this._downloader;
      if (this._result != null)
        this._result(this._downloader.text);
      yield return null;
    }
  }
}
