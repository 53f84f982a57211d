using UnityEngine;
 
public class ScrollToBottom : MonoBehaviour
{
    private dfRichTextLabel _richText;
    // Use this for initialization
    void Start () {
        _richText = this.GetComponent<dfRichTextLabel>();
    }
    
    // Update is called once per frame
    void LateUpdate () {
        // Snaps to the bottom only while the scroll position is at zero or below.
        if (_richText.ScrollPosition.y <= 0.0f)
        {
            _richText.ScrollToBottom();
        }
    }
}
