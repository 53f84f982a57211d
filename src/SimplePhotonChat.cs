/*
 * Keeps a chat log and relays chat lines to every client through a Photon RPC. SendChat broadcasts
 * to all targets, including the sender. The Chat RPC works out an author name and passes it to the
 * two-string Chat, which appends "name: line" to _messages and raises onLineAdded. AddLine posts a
 * local line with an empty author and stores it only when keepMessages is set.
 */
using UnityEngine;
using System.Collections.Generic;
using SmartBinder.Unity;


[RequireComponent(typeof(PhotonView))]
public class SimplePhotonChat : Photon.MonoBehaviour {

	public bool keepMessages = false;
    public System.Action<string, string> onLineAdded;
    public System.Action onChatCleared;
    private static SimplePhotonChat _instance = null;
    
    public List<string> _messages = new List<string>();
    
    private void Awake() {
         SetUpPhotonView();
    }
    
    /// <summary>
    /// Creates a GameObject with this component on first use. RequireComponent adds the PhotonView,
    /// so Awake finds it.
    /// </summary>
    public static SimplePhotonChat instance
    {
	    get
	    {
		    if (_instance == null)
		    {
			    GameObject go = new GameObject("[SimplePhotonChat]");
			    _instance = go.AddComponent<SimplePhotonChat>();
		    }
		    return _instance;
		}
	}
    
    public List <string> messages
    {
    	get{ return _messages;}
    }
	 
	private void SetUpPhotonView()
	{
        PhotonView p = GetComponent<PhotonView>();
		// A fixed view ID, the same on each client, lets an RPC from one instance reach the
		// matching instance elsewhere.
		p.viewID = PhotonNetwork.MAX_VIEW_IDS - 1;
	}
 
    public void SendChat(string newLine)
    {
		photonView.RPC("Chat", PhotonTargets.All, newLine);
    }
 
    [RPC]
    public void Chat(string newLine, PhotonMessageInfo mi)
    {
    	string author = "anonymous";
    	if (PhotonNetwork.connectionStateDetailed != PeerState.Joined)
    	{
    		//user is not connected, this is chat for lobby
    		this.Chat(author, newLine);
    		return;
    	}
    	if (mi != null)
    	{
	    	if (mi.sender != null)
	    	{
	    		if (!string.IsNullOrEmpty(mi.sender.name))
	    		{
	    			author = mi.sender.name;
	    		}
	    		else
	    		{
	    			// A sender with no name is shown as "player " plus its ID, e.g. "player 2".
	    			author = "player " + mi.sender.ID;
	    		}
	    	}
        }
    	Chat(author, newLine);
    }
    
    public void Chat(string name,  string newLine)
    {
    	_messages.Add(name + ": " + newLine);
    	if (this.onLineAdded != null)
    	{
    		this.onLineAdded(name, newLine);
    	}
    }
 
    public void AddLine(string newLine)
    {
    	if (keepMessages)
    	{
    		_messages.Add(newLine);
    	}
        if (this.onLineAdded != null)
        {
            this.onLineAdded(string.Empty, newLine);
        }
    }
    
    public void ClearChat()
    {
    	_messages.Clear();
        if (this.onChatCleared != null)
        {
            this.onChatCleared();
        }
    }

}
