/*
 * Holds one scene-wide pair of horizontal bounds, taken in Start from the x positions of two
 * marker objects and read by other code through the static instance. A missing marker leaves its
 * side infinite, and bounds that are equal or inverted are reset to both infinities, so readers
 * always get a usable range.
 */
using UnityEngine;

public class LevelLimits : MonoBehaviour 
{
    public GameObject rightLimitObject;
    public GameObject leftLimitObject;

    private float _leftLimit = float.NegativeInfinity;
    private float _righLimit = float.PositiveInfinity;

    private static LevelLimits _instance;
    public static LevelLimits instance  { get { return _instance; } }

    public float leftLimit { get { return _leftLimit; } }
    public float righLimit { get { return _righLimit; } }

    void Awake()
    {
        // A second instance destroys its own game object and leaves the first one registered.
        if (_instance != null)
        {
            Debug.Log("There should be only one LevelLimits object on scene");
            GameObject.Destroy(base.gameObject);
            return;
        }

        _instance = this;
    }

    void Start()
    {
        if(rightLimitObject != null)
        {
            _righLimit = rightLimitObject.transform.position.x;
        }
        if (leftLimitObject != null)
        {
            _leftLimit = leftLimitObject.transform.position.x;
        }
        // Example: right marker at x=3 and left at x=5 gives 3 < 5, so both sides revert to
        // infinity; markers at 5 and 5 do the same.
        if(_righLimit < _leftLimit || _righLimit == _leftLimit)
        {
            Debug.LogWarning("LevelLimits: something wrong with limits - set limits to infinity");
            _leftLimit = float.NegativeInfinity;
            _righLimit = float.PositiveInfinity;
        }
    }
}
