/*
 * Each frame the owning client, or an instance with no PhotonView, reads the fire key; while it is
 * held the actor uses its primary weapon once per frame.
 */
using UnityEngine;
using ZenriRo.MPShooter;

[RequireComponent(typeof(Actor))]	
public class FireControl : MonoBehaviour
{
	public KeyCode primaryFire	= KeyCode.Space;

	private Actor _actor;
	private PhotonView _photonView;

	private bool _usePrimaryWeapon;

	// Use this for initialization
	private void Start ()
	{
		_actor = GetComponent<Actor>();
		_photonView = GetComponent<PhotonView>();
	}

	private void Update ()
	{
		if(_photonView == null || _photonView.isMine)
		{
			_usePrimaryWeapon = Input.GetKey(primaryFire);
		}
		if(_usePrimaryWeapon)
			_actor.UseEquippedItemOnce(Actor.WeaponSlots.PrimaryWeapon);
	}

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{

	}
}
