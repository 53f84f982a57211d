/*
 * Moves a side-scrolling character using its own simulated position and a smoothed on-screen
 * transform. Update splits each frame into fixed substeps that apply gravity, vertical and
 * horizontal movement and a ground check to the simulated position. The Transform then follows
 * that position through a spring. The public methods Jump, StopJump, Move, Stop and ForceDropDown
 * change speeds and jump state between frames. On remote copies, OnPhotonSerializeView replaces
 * the simulated state with received values and extrapolates them by the message's age.
 */
using UnityEngine;
using ZenriRo;
using System;

namespace ZenriRo.MPShooter
{
	public class PlayerMovementController : MonoBehaviour
	{
		#region Public properties
		public float minimalDistanceToGround = 1f;
		public float verticalOffset = 1f;
		public float speed = 1f;
		public float maxVertSpeed = 1f;
		public float airSpeed = 1f;
		public float jumpSpeed = 1f;
		public float maxJumpTime = 1f;
		/// <summary>
		/// The number of jumps allowed before landing; the default 2 allows one extra jump in the
		/// air.
		/// </summary>
		public int maxJumpsCount = 2;
		public float gravity = 1f;
		public float dropDownSpeed = 1f;

		/// <summary>
		/// The length of each physics substep; Update runs as many whole steps as fit in the
		/// frame's delta time.
		/// </summary>
		public float fixedTimestep = 0.06f;

		public LayerMask groundMask;
        public SmoothingParams smoothingParams;

		public enum Direction
		{
			Left = 0,
			Right,
			Undefined
		}
		#endregion

		#region Private vars
		private Direction _direction = Direction.Undefined;
		private float _directionAngle;
		private Transform _transform;
		private float _verticalSpeed;
		private float _currentSpeed;
		private bool _isGrounded;
		private int _jumpCount;
		/// <summary>
		/// Ordering a substep before the spring update matters: _pos is the simulated physics
		/// position and _transformMovementSpeed is the speed of the visible Transform as it chases
		/// that position.
		/// </summary>
		private float _currentJumpDuration = 1f;
		private bool _readyForNextJump;
		private float _deltaTime;
		private Vector3 _directionVector = Vector3.zero;
		private Vector3 _pos = Vector3.zero;
		private Vector3 _transformMovementSpeed = Vector3.zero;
		private bool _forcedDt;
		/// <summary>
		/// Stays true until the first received network update, which moves both positions straight
		/// to the sender's position.
		/// </summary>
		private bool _initRecieve = true;
        #endregion
	
		public Direction direction
		{
			get
			{
				return _direction;
			}
			set
			{
				if (_direction != value)
				{
					_direction = value;
					// Right faces yaw 180 and moves along +x. Left faces yaw 0 and moves along -x.
					// Undefined keeps the previous angle and vector, and Stop also sets speed to
					// zero so no horizontal movement results.
					if (_direction == Direction.Right)
					{
						_directionAngle = 180f;
						_directionVector = new Vector3(1f, 0f, 0f);
					}
					if (_direction == Direction.Left)
					{
						_directionAngle = 0f;
						_directionVector = new Vector3(-1f, 0f, 0f);
					}

					if(_transform)
					{
						Quaternion directionQuaternion = Quaternion.Euler(0f, _directionAngle, 0f);
						_transform.rotation = directionQuaternion; 
					}
				}
			}
		}

		public Vector3 currentSpeed
		{
			get
			{
				return GetCurrentSpeed();
			}
		}

        #region Private for net encapsulated vars
        private Vector3 position
        {
            get
            {
                return _pos;
            }

            set
            {
                // Runs before _pos changes because UpdateSpringSpeed reads the old value to find
                // the step's direction.
                UpdateSpringSpeed(value);
                _pos = value;
            }
        }
        #endregion

        #region Controll methods (public)
        public void Jump()
		{
            // Only one jump per press: Jump clears the ready flag, and StopJump or landing sets it
            // again.
            if (_readyForNextJump)
            {
                _jumpCount++;
                UpdateVerticalSpeedByJump();
                _isGrounded = false;
                _readyForNextJump = false;
            }
		}

		public void StopJump()
		{
			// Releasing the button makes another jump possible only while jumps remain. With max
			// 2: jump (count 1), release (ready), jump (count 2), release (not ready until
			// landing).
			if (_jumpCount >= maxJumpsCount)
			{
                _readyForNextJump = false;
			}
			else
			{
                _readyForNextJump = true;
            }
		}

		public void ForceDropDown()
		{
			_jumpCount = 0;
			// A rising character is sent downward at once; a falling one keeps its speed.
			if (_verticalSpeed > 0f)
			{
				_verticalSpeed = -dropDownSpeed;
			}
		}

		public void Move()
		{
			// Speed is chosen when Move is called, so landing or leaving the ground does not
			// change it until Move is called again.
			if (_isGrounded)
			{
				_currentSpeed = speed;
			}
			else
			{
				_currentSpeed = airSpeed;
			}
		}

		public void Stop()
		{
			direction = Direction.Undefined;
            _currentSpeed = 0f;
		}
        #endregion

        #region Calculate speed
        public Vector3 GetCurrentSpeed()
		{
			Vector3 spd = Vector3.zero;
			spd.x = _currentSpeed * _directionVector.x;
			spd.y = _verticalSpeed;
			return spd;
		}
		#endregion

		#region Unity events
		void Start()
		{
			_transform = gameObject.transform;
            _pos = _transform.position; 
		}
			
		void Update()
		{
            UpdateDeltaTime();

            // With deltaTime 0.15 and step 0.06, this gives 2 full steps plus a last step of 0.03,
            // so the simulation does not depend on frame rate.
            int fixedIterations = (int)(_deltaTime / fixedTimestep);

            float remainingDtTimeAfterIterations = _deltaTime - fixedIterations * fixedTimestep;

            for (int iter = 0; iter < fixedIterations; iter++)
            {
                UpdateMovementPhysic(fixedTimestep);
            }

            UpdateMovementPhysic(remainingDtTimeAfterIterations);
            UpdateTransformPos();
            UpdateAnimationState();
        }

        void UpdateMovementPhysic(float dt)
        {            
            // The start position lets the ground check see whether this substep crossed or reached
            // the ground.
            Vector3 lastPosition = position;

            UpdateVerticalSpeedByGravity(dt);
            UpdateVerticalPosition(dt);
            UpdateHorPosition(dt);

            Vector3 currPosition = position;
            if (CheckIsMovementGrounded(lastPosition, ref currPosition))
            {
                // The snapped height replaces the simulated position, and landing resets vertical
                // speed and jump count and makes jumping possible again.
                position = currPosition;
                if (!_isGrounded)
                {
                    // OnGrounded is sent only on the change from air to ground, not on every
                    // grounded substep.
                    SendMessage("OnGrounded", SendMessageOptions.DontRequireReceiver);
                }
                _isGrounded = true;
                _verticalSpeed = 0f;
                _jumpCount = 0;
                _readyForNextJump = true;
            }
            else
            {
                _isGrounded = false;
            }
        }

        void UpdateTransformPos()
        {
            Vector3 cachedTransformPos = _transform.position;
            Vector3 updatedPhysicsPosition = position;

            // Each axis follows the simulated position through the spring. The physics speed on
            // that axis is passed as the speed to take on if the spring overshoots.
            float newXPos = CalkSpringCoord(cachedTransformPos.x, updatedPhysicsPosition.x, ref _transformMovementSpeed.x, _currentSpeed * _directionVector.x, Time.deltaTime);
            float newYPos = CalkSpringCoord(cachedTransformPos.y, updatedPhysicsPosition.y, ref _transformMovementSpeed.y, _verticalSpeed, Time.deltaTime);

            updatedPhysicsPosition.x = newXPos;
            updatedPhysicsPosition.y = newYPos;

            _transform.position = updatedPhysicsPosition;
        }

        //some speed cap
        void UpdateSpringSpeed(Vector3 newPos)
        {
            // When the new simulated step moves opposite to the Transform's current spring speed
            // on an axis, that axis's spring speed is reset to the physics speed, so the visible
            // Transform does not keep moving the wrong way.
            Vector3 dPosition = (newPos - position);
            if (dPosition.x * _transformMovementSpeed.x < 0f)
            {
                _transformMovementSpeed.x = _currentSpeed * _directionVector.x;
            }
            if (dPosition.y * _transformMovementSpeed.y < 0f)
            {
                _transformMovementSpeed.y = _verticalSpeed;
            }
        }

        //spring
        float CalkSpringCoord(float curCoord, float targetCoord, ref float speed, float targetSpeed, float dt)
        {
            // A spring pulls the coordinate toward the target with acceleration k times the gap.
            // For example, k 5, current 0, target 3, speed 0 and dt 0.1 give speed 1.5 and a new
            // coordinate of 0.15. Gaps of minStep or less snap straight to the target and set
            // speed to zero.
            float k = smoothingParams.k;
            float minStep = smoothingParams.minStep;

            float dCoord = (targetCoord - curCoord);
            if (Mathf.Abs(dCoord) <= minStep)
            {
                speed = 0f;
                return targetCoord;
            }

            float a = k * dCoord;
            speed = speed + a * dt;

            float newCoord = curCoord + speed * dt;

            float deltaNewCoord = (targetCoord - newCoord);

            // If the step passes the target, the gap changes sign. The coordinate then snaps to
            // the target and takes the physics speed, so it does not swing back and forth.
            if (dCoord * deltaNewCoord < 0f)
            {
                newCoord = targetCoord;
                speed = targetSpeed;
            }

            return newCoord;
        }

		void UpdateDeltaTime()
		{
			if (_forcedDt)
			{
				_forcedDt = false;
			}
			else
			{
				_deltaTime = Time.deltaTime;
			}
		}

		void UpdateVerticalSpeedByGravity(float dt)
		{
			if (_isGrounded)
			{
				_verticalSpeed = 0f;
				return;
			}
			_verticalSpeed -= gravity * dt;
			// The vertical speed's size is capped both ways, so with maxVertSpeed 1 it stays
			// between -1 and 1.
			if (Mathf.Abs(_verticalSpeed) > maxVertSpeed)
			{
				_verticalSpeed = Mathf.Sign(_verticalSpeed) * maxVertSpeed;
			}
		}

		void UpdateVerticalPosition(float dt)
		{
			Vector3 up = _transform.up;
			// Because the direction setter only rotates about Y, the Transform's up axis stays
			// world up here.
			position += up * _verticalSpeed * dt;
		}

		void UpdateVerticalSpeedByJump()
		{
			if (_jumpCount < 1)
			{
				return;
			}
			// A count above maxJumpsCount resets the count to zero and gives no upward push.
			if (_jumpCount > maxJumpsCount)
			{
				_jumpCount = 0;
				return;
			}
			_verticalSpeed = jumpSpeed;
		}

        void UpdateHorPosition(float dt)
        {
            Vector3 updatedPosition = new Vector3(position.x, position.y, position.z);

            updatedPosition += _directionVector * _currentSpeed * dt;
            if (LevelLimits.instance != null)
            {
                // When LevelLimits exists, x is kept between its left and right limits.
                updatedPosition.x = Mathf.Clamp(updatedPosition.x, LevelLimits.instance.leftLimit, LevelLimits.instance.righLimit);
            }

            position = updatedPosition;
        }
        #endregion

        #region NET
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Fields are written in the order position, direction, speed, vertical speed,
                // packed flags. The read side must take them in the same order with the same
                // casts.
                stream.SendNext(position);
                stream.SendNext((byte)direction);
                stream.SendNext(_currentSpeed);
                stream.SendNext(_verticalSpeed);
                stream.SendNext(NetMsgUtils.CodeBoolsToInt(new bool[]{ _isGrounded }));                
            }
            else
            {
                Vector3 updatedPositionFromServer = (Vector3)stream.ReceiveNext();

                direction = (Direction)(byte)stream.ReceiveNext();

                _currentSpeed = (float)stream.ReceiveNext();
                // Vertical speed is held in a local variable and used only if the actor is in the
                // air, after the grounded flag is read.
                float vert = (float)stream.ReceiveNext();

                if(_initRecieve)
                {
                    _initRecieve = false;
                    position = updatedPositionFromServer;
                    transform.position = updatedPositionFromServer;
                }

                int isGroundedInt = (int)stream.ReceiveNext();
                bool isGrounded = NetMsgUtils.DecodeBoolFromInt(isGroundedInt, 0);

                if (!_isGrounded && isGrounded)
                {
                    SendMessage("OnGrounded", SendMessageOptions.DontRequireReceiver);
                }
                _isGrounded = isGrounded;

                // The message's age is capped by maxExterpolationTime, so a late packet cannot
                // push the prediction far.
                float timeExterpolation = Mathf.Min(smoothingParams.maxExterpolationTime, (float)(PhotonNetwork.time - info.timestamp));

                Vector3 positionOverGround = updatedPositionFromServer;
                if(!_isGrounded)
                {
                    // Airborne actors are moved forward with constant-gravity motion. For example,
                    // height 2, speed 3, gravity 10 and 0.2 s give speed 1 and height 2 + 0.6 −
                    // 0.2 = 2.4.
                    _verticalSpeed = CalculatedSpeed(vert, -gravity, timeExterpolation);                    
                    positionOverGround.y = CalculateHeight(updatedPositionFromServer.y, vert, gravity, timeExterpolation);
                }

                // The predicted height is checked against the ground so it cannot end below the
                // floor; landing also removes any downward speed.
                _isGrounded = CheckIsMovementGrounded(updatedPositionFromServer, ref positionOverGround);
                if (_isGrounded && _verticalSpeed < 0f)
                {
                    _verticalSpeed = 0f;
                }
                position = positionOverGround;
                // Horizontal movement is extrapolated over the same time from the received
                // direction and speed.
                UpdateHorPosition(timeExterpolation);
            }
        }

        //serialize utils
        float CalculatedSpeed(float speed, float amplifier, float dt)
        {
            return speed + amplifier * dt;
        }

        float CalculateHeight(float h, float vertSpeed, float grav, float dt)
        {
            return (h + vertSpeed * dt - grav / 2 * dt * dt);
        }
        #endregion

        #region Collision checkers
        bool CheckIsMovementGrounded(Vector3 startPos, ref Vector3 finishPos)
        {
            // Checks upward steps first so a rising character is never snapped to the ground.
            // Otherwise it looks straight down from the start point for up to 500 units.
            Vector3 groundDir = Vector3.down;

            if(Vector3.Dot(finishPos - startPos, groundDir) < 0)
            {
                return false;
            }

            RaycastHit hit;
            if (Physics.Raycast(startPos, groundDir, out hit, 500f, groundMask))
            {
                // The step counts as landed if the end point is within twice verticalOffset of the
                // ground hit, or if the ground lies between the start and end heights. The height
                // is then placed verticalOffset above the hit. For example, offset 1, ground at y
                // 0 and an end point at y 1.5 directly above give a snap to y 1.
                if ((((finishPos - hit.point).magnitude) <= verticalOffset * 2) ||
                     (Vector3.Dot(hit.point - finishPos, groundDir) <= 0 && Vector3.Dot(hit.point - startPos, groundDir) >= 0))
                {
                    finishPos.y = hit.point.y + verticalOffset;
                    return true;
                }
            }

            return false;
        }
        #endregion

        void UpdateAnimationState()
		{
			// Grounded shows Run or Idle based on speed; airborne shows Jump while rising and Run
			// while falling. These messages are sent without DontRequireReceiver, so a component
			// on this object, such as SimpleCharacterAnimationSwitcher, must handle
			// SwitchAnimationTo.
			if (_isGrounded)
			{
				if (_currentSpeed != 0f)
				{
					SendMessage("SwitchAnimationTo", "Run");
                    return;
                }
				else
				{
					SendMessage("SwitchAnimationTo", "Idle");
                    return;
                }
			}
            else
            {
                if(_verticalSpeed > 0f)
                {
                    SendMessage("SwitchAnimationTo", "Jump");
                    return;
                }
                else
                {
                    SendMessage("SwitchAnimationTo", "Run");
                    return;
                }
            }
                        						
		}

        [Serializable]
        public class SmoothingParams
        {
            /// <summary>
            /// k is the spring strength, minStep the gap at which the Transform snaps, and
            /// maxExterpolationTime the cap in seconds for network prediction.
            /// </summary>
            public float k = 5f;
            public float minStep = 1f;
            public float maxExterpolationTime = 0.3f;
        }
    }
}
