/*
 * Moves the player left or right from aim input. It uses the touch joystick when it is registered
 * and pushed past a small dead zone, otherwise it falls back to the gamepad axes. With no active
 * input the controller stops.
 */
using System;
using UnityEngine;

namespace ZenriRo.MPShooter
{
	[RequireComponent(typeof(PlayerMovementController))]
	public class PlayerGamePad : MonoBehaviour
	{
		public string aimJoystickID = "AimingPad";
		public string xAxis = "AimHorizontal";
		public string yAxis = "AimVertical";

		private PlayerMovementController _controller;
		private NetActor _player;
		
		private void Start ()
		{
			_controller	= GetComponent<PlayerMovementController>();
			_player		= GetComponent<NetActor>();
		}
		
		private void Update ()
		{
			Vector2 dropDir = dfTouchJoystick.IsJoystickRegistered(aimJoystickID) ? 
			   dfTouchJoystick.GetJoystickPosition(aimJoystickID) : Vector2.zero;
			
			Vector2 padDir = new Vector2();
			// Input.GetAxis throws if an axis is not defined in the input settings; in that case
			// the pad direction stays zero.
			try
			{
				padDir.x = Input.GetAxis(xAxis);
				padDir.y = Input.GetAxis(yAxis);
			}
			catch (Exception)
			{
			}
			// This is a squared threshold, so the dead zone is a magnitude of 0.05. For example,
			// (0.03, 0.02) has a squared length of 0.0013, so the gamepad input is used instead.
			const float threshold = 0.0025f;
			dropDir = dropDir.sqrMagnitude > threshold ? dropDir : padDir;

			bool dropIsActive = false;

			if (dropDir.sqrMagnitude > threshold)
			{
				dropIsActive = true;
			}

			if (dropIsActive && dropDir.x < 0f)
			{
				_controller.direction = PlayerMovementController.Direction.Left;
				_controller.Move();
			}
			if (dropIsActive && dropDir.x > 0f)
			{
				_controller.direction = PlayerMovementController.Direction.Right;
				_controller.Move();
			}
			if (!dropIsActive)
			{
				_controller.Stop();
			}
		}
	}
}
