/*
 * Maps keyboard keys to movement, jumping, dropping down and using the consumable ability. Each
 * held key acts every frame.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
	[RequireComponent(typeof(PlayerMovementController))]
	public class PlayerInput : MonoBehaviour
	{
		public KeyCode moveLeft = KeyCode.LeftArrow;
		public KeyCode moveRight = KeyCode.RightArrow;
		public KeyCode jump		= KeyCode.UpArrow;
		public KeyCode dropDown = KeyCode.DownArrow;
		public KeyCode dropItem = KeyCode.Space;
		
		private PlayerMovementController _controller;
		private NetActor _player;
		
		private void Start ()
		{
			_controller	= GetComponent<PlayerMovementController>();
			_player		= GetComponent<NetActor>();
		}

		private void Update ()
		{
			//Movement keys				
			if (Input.GetKey(moveLeft))
			{
				_controller.direction = PlayerMovementController.Direction.Left;
				_controller.Move();
			}
			// Stop runs only when a movement key is released. If both keys are held, right wins
			// because it is applied later in the same frame.
			if (Input.GetKeyUp(moveLeft))
			{
				_controller.Stop();
			}
			if (Input.GetKey(moveRight))
			{
				_controller.direction = PlayerMovementController.Direction.Right;
				_controller.Move();
			}
			if (Input.GetKeyUp(moveRight))
			{
				_controller.Stop();
			}
			// Jump is called every frame while the key is held; StopJump on release ends it.
			if (Input.GetKey(jump))
			{
				_controller.Jump();
			}
			if (Input.GetKeyUp(jump))
			{
				_controller.StopJump();
			}
			if (Input.GetKey(dropDown))
			{
				_controller.ForceDropDown();
			}
			// The ability fires once, when the key is released, rather than every frame while it
			// is held.
			if(Input.GetKeyUp(dropItem))
			{
				_player.UseConsumableAbility();
			}
		}
	}
}
