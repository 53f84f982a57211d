/*
 * Health and shield component for anything that can take damage. Setup fixes the maxima, defence
 * and regeneration rates. Damage passes through an optional modifier, drains the shield first,
 * subtracts defence from what is left, applies the rest to health, and calls Die when health
 * reaches zero. Two coroutines started on enable regenerate health and shield and report the
 * health damage gathered in each window. A static registry tracks instances for target queries,
 * and a static cache maps colliders to their Destructible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ZenriRo.MPShooter {
	public class Destructible : MonoBehaviour {
		public string animDeathBoolName = "IsDead";
		public string animHitTriggerName = "impact";

		// damage modificatior
		public System.Func<float, float> beforeDamageModificator = null;
		public System.Func<Vector3> externalMovementSpeedGetter = null;
		/// <summary>
		/// aimingTransform falls back to this object's own transform when no aiming point is set.
		/// </summary>
		public Transform aimingPoint = null;

		// damage events
		public event System.Action<Destructible, float, AffectHitInfo> onDamage =
			(Destructible dle, float dmg, AffectHitInfo hi) => { };
		/// <summary>
		/// Events start with empty handlers so they can be raised without null checks.
		/// </summary>
		public event System.Action<Destructible, float, AffectHitInfo> onHealthDamage =
			(Destructible dle, float hdmg, AffectHitInfo hi) => { };
		// passes the destructible object that died and the AffectHitInfo containing some useful data
		public event System.Action<Destructible, AffectHitInfo> onDie =
			(Destructible dle, AffectHitInfo hi) => { };

		/// <summary>
		/// Raised by CollectedDamageCoroutine with the health damage summed over one
		/// collectingDamageTime window, only while alive and only when the sum is above zero.
		/// </summary>
		public event System.Action<Destructible, float> onCollectedDamage =
			(Destructible dle, float dmg) => { };

		public float collectingDamageTime = 0.2f;

		public event System.Action<Destructible, float, float> onHealthValueChanged =
			(Destructible dle, float h, float dh) => { };
		public event System.Action<Destructible, float, float> onShieldValueChanged =
			(Destructible dle, float s, float ds) => { };

		static List<Destructible> _allDestructibles = new List<Destructible>();
		/// <summary>
		/// Each instance is added in Awake and removed in OnDestroy. Queries keep only enabled
		/// components on objects whose own active flag is set, so inactive ones stay registered.
		/// </summary>
		public static List<Destructible> allDamageables {
			get {
				return _allDestructibles.FindAll(d => d.enabled && d.gameObject.activeSelf);
			}
		}

		/// <summary>
		/// A null predicate returns the same set as allDamageables; each call builds a new list.
		/// </summary>
		public static List<Destructible> FindDamageables(System.Predicate<Destructible> predicate) {
			if (predicate == null) {
				return allDamageables;
			}
			return _allDestructibles.FindAll(d => d.enabled && d.gameObject.activeSelf && predicate(d));
		}

		public Transform aimingTransform {
			get {
				return aimingPoint == null ? _transform : aimingPoint;
			}
		}

		public Vector3 movementVelocity {
			get {
				if (externalMovementSpeedGetter != null) {
					return externalMovementSpeedGetter();
				}
				return Vector3.zero;
			}
		}

		private WeaponAffectsManager _affectManager = null;
		public WeaponAffectsManager affectManager {
			get {
				if (_affectManager == null)
					_affectManager = WeaponAffectsManager.GetOrAdd(gameObject);
				return _affectManager;
			}
		}

		private float _maxHealth = 0;
		private float _maxShield = 0;
		private float _healthRegenPerSec = 0;
		private float _shieldRegenPerSec = 0;
		private float _defence = 0;

		public float maxHealth {
			get { return _maxHealth; }
			private set { _maxHealth = value; }
		}
		public float maxShield {
			get { return _maxShield; }
			private set { _maxShield = value; }
		}
		public float shieldRegenPerSec {
			get { return _shieldRegenPerSec; }
		}
		public float healthRegenPerSec {
			get { return _healthRegenPerSec; }
		}
		public float defence {
			get { return _defence; }
		}

		float _health = 0;
		public float health {
			get { return _health; }
			private set {
				float prev = _health;
				// The setter clamps to 0..maxHealth and raises onHealthValueChanged with the new
				// value and the signed change, only if the value changed.
				_health = Mathf.Clamp(value, 0, maxHealth);
				if (_health != prev) {
					onHealthValueChanged(this, _health, _health - prev);
				}
			}
		}

		float _shield = 0;
		public float shield {
			get { return _shield; }
			private set {
				float prev = _shield;
				_shield = Mathf.Clamp(value, 0, maxShield);
				if (_shield != prev) {
					onShieldValueChanged(this, _shield, _shield - prev);
				}
			}
		}

		private bool showDamageText = true;
		private Vector3 damageTextOffset = new Vector3(0, 2, 0);
		public float currentHealthPercent {
			get { return maxHealth > 0 ? (health / maxHealth) : 0; }
		}

		public float currentShieldPercent {
			get { return maxShield > 0 ? (shield / maxShield) : 0; }
		}

		bool _isAlive = true;
		public bool isAlive { get {
				return _isAlive;
			} protected set {
				_isAlive = value;
			} }

		public int hitLayerMask {
			get {
				// A single-bit mask for this object's layer, tested against a caller's mask in
				// IsHitable.
				return (1 << gameObject.layer);
			}
		}

		private Animator _animator = null;
		private int _animHitTriggerHash;
		private int _animDieBoolHash;
		private Transform _transform = null;

		void Awake() {
			_allDestructibles.Add(this);
			_transform = transform;
			_animator = GetComponentInChildren<Animator>();
			// An empty name leaves the hash at 0, which later checks treat as no parameter to
			// drive.
			if (!string.IsNullOrEmpty(animHitTriggerName))
				_animHitTriggerHash = Animator.StringToHash(animHitTriggerName);
			if (!string.IsNullOrEmpty(animDeathBoolName))
				_animDieBoolHash = Animator.StringToHash(animDeathBoolName);
		}

		void Start() {
			// Fills the backing fields directly, with no change events, to the maxima that Setup
			// set before Start runs.
			_health = maxHealth;
			_shield = maxShield;
		}

		void OnEnable()
		{
			// Clears damage gathered before the last disable, then starts the regeneration and
			// collection loops.
			_collectedHealthDamage = 0;
			StartCoroutine(RegenCoroutine());
			StartCoroutine(CollectedDamageCoroutine());
		}

		void OnDestroy() {
			_allDestructibles.Remove(this);
		}

		IEnumerator RegenCoroutine()
		{
			YieldInstruction period = new WaitForSeconds(0.1f);
			float _prevT = Time.time;
			while(true) {
				// Regeneration uses the actual time since the last pass rather than the nominal
				// 0.1 seconds. Example: shieldRegenPerSec 5 and dt 0.12 add 0.6 shield.
				float dt = Time.time - _prevT;
				_prevT = Time.time;
				if (isAlive)
				{
					shield += _shieldRegenPerSec * dt;
					health += _healthRegenPerSec * dt;
				}

				yield return period;
			}
		}
		float _collectedHealthDamage;
		IEnumerator CollectedDamageCoroutine()
		{
			YieldInstruction period = new WaitForSeconds(collectingDamageTime);
			while(true) {

				if (isAlive && _collectedHealthDamage > 0f)
				{
					onCollectedDamage(this, _collectedHealthDamage);
				}
				_collectedHealthDamage = 0;

				yield return period;
			}
		}

		public bool IsHitable(int hitMask) {
			return (hitLayerMask & hitMask) != 0;
		}

		/// <summary>
		/// Sets limits and rates but not current values, which Start or Reset fill to the new
		/// maxima. Returns this so calls can be chained.
		/// </summary>
		public Destructible Setup(float health, float shield, float defence, float shieldRegenPerSec, float healthRegenPerSec) {
			maxHealth = health;
			maxShield = shield;
			_shieldRegenPerSec = shieldRegenPerSec;
			_healthRegenPerSec = healthRegenPerSec;
			_defence = defence;
			return this;
		}

		public void Reset(bool resetEvents)
		{
			// Refills health and shield and brings the object back to life.
			isAlive = true;
			// Assigned to the backing fields, so the refill raises no value-changed events.
			_health = maxHealth;
			_shield = maxShield;
			// animation hard stop
			if (_animator != null && _animDieBoolHash != 0) {
				_animator.SetBool(_animDieBoolHash, false);
			}
			// Only onDamage, onHealthDamage and onDie are cleared; other subscribers stay
			// attached.
			if (resetEvents) {
				onDamage = (dle, dmg, hi) => { };
				onHealthDamage = (dle, hdmg, hi) => { };
				onDie = (dle, hi) => { };
			}
		}

		public float Damage(float damage, AffectHitInfo hitInfo) {
			// Dead targets and non-positive damage are ignored, and 0 is reported as dealt.
			if (!isAlive || damage <= 0f) {
				return 0f;
			}
			if (beforeDamageModificator != null) {
				damage = beforeDamageModificator(damage);
			}
			// onDamage receives the modified amount before shield and defence apply.
			onDamage(this, damage, hitInfo);


			// all damage goes to the shield first
			float d = damage - shield;
			// Example: shield 30 and damage 50 leave d at 20 and the shield clamps to 0. Damage 20
			// leaves d at -10 and the shield at 10, and the method returns here.
			shield -= damage;

			if (d <= 0f)
				return 0f;

			// defence can negate some damage
			d -= defence;
			// Defence is a flat reduction per hit, applied only to damage that passed the shield:
			// d 20 with defence 5 leaves 15.
			if (d <= 0f)
				return 0f;

			// health part
			onHealthDamage(this, d, hitInfo);
			// Only the health damage left after shield and defence is summed for
			// onCollectedDamage.
			_collectedHealthDamage += d;
			health -= d;

			// hit animation
			if (_animator != null && _animHitTriggerHash != 0) {
				_animator.SetTrigger(_animHitTriggerHash);
			}
			// Health clamps at 0. The returned value is the full amount after defence, even when
			// it exceeds the health that remained.
			if (health <= 0f) {
				Die(hitInfo);
			}
			return d;
		}

		public void Heal(float addHealth, AffectHitInfo hitInfo) {
			// The health setter caps healing at maxHealth.
			if (isAlive && addHealth > 0f) {
				health += addHealth;
			}
		}

		public void Die(AffectHitInfo hitInfo) {
			// Calls after death do nothing, so onDie and the OnDie message fire once per life.
			if (!isAlive) {
				return;
			}
			isAlive = false;
			// die animation
			if (_animator != null && _animDieBoolHash != 0) {
				_animator.SetBool(_animDieBoolHash, true);
			}
			// SendMessage is more generic way to notify this object components (not children components) that
			// it is actually died - some components may want to react (like agent, player controller, simple gun etc)
			// all handled components can intercept OnDie function with exact parameters signature like in example
			onDie(this, hitInfo);
			SendMessage("OnDie", SendMessageOptions.DontRequireReceiver);
			
		}


		private static Dictionary<Collider, Destructible> _colliderDamageableDictioanary = new Dictionary<Collider, Destructible>();

		public static Destructible GetDamageable(Collider collider) {
			Destructible value = null;
			// Lookups are cached per collider, and a null result is cached too. The search covers
			// the whole hierarchy under the collider's root and returns the first Destructible it
			// finds.
			if (_colliderDamageableDictioanary.TryGetValue(collider, out value)) {
				return value;
			}
			value = collider.transform.root.GetComponentInChildren<Destructible>();
			_colliderDamageableDictioanary.Add(collider, value);
			return value;
		}

		/// <summary>
		/// Empties the collider cache so the next lookups search the hierarchy again.
		/// </summary>
		public static void ClearDamageableDictioanary() {
			_colliderDamageableDictioanary.Clear();
		}
	}
}
