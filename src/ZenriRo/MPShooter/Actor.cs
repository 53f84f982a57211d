/*
 * Base component for a combatant with five weapon slots, an energy pool and a static registry of
 * actors. Awake builds one WeaponData entry per slot, caches components and registers the actor,
 * and OnDestroy unregisters it. SetWeapon moves weapons in and out of slots and raises
 * onWeaponChanged. Items are used once through UseEquippedItemOnce or repeatedly by a per-slot
 * coroutine, and a use can wait for a named animation event that arrives at OnAnimEvent. Energy is
 * clamped to the configured maximum, regenerates in Update while alive and is spent through
 * ConsumeEnergy; subclasses supply the config by overriding actorCfg.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ZenriRo.MPShooter 
{
	[RequireComponent(typeof(Destructible))]
	public class Actor : MonoBehaviour 
	{
		public enum WeaponSlots
		{
			PrimaryWeapon = 0,
			Ability1,
			Ability2,
			Potion1,
			Potion2
		}

		/// <summary>
		/// Maps an animation event name to the weapon waiting for it; a later use under the same
		/// name overwrites the earlier entry.
		/// </summary>
		protected Dictionary<string, Weapon> _itemsWaitingEvent = new Dictionary<string, Weapon>();
		/// <summary>
		/// Per-slot state: the equipped weapon and the coroutine repeating its use, kept so it can
		/// be stopped later.
		/// </summary>
		protected class WeaponData
		{
			public Weapon weapon;
			public System.Collections.IEnumerator fireCoroutine;
		}

		/// <summary>
		/// Indexed by the integer value of WeaponSlots and allocated in Awake.
		/// </summary>
		protected WeaponData[] _weaponsInSlots;
		protected Destructible _destructible;
		protected WeaponAffectsManager _affectsManager;
		protected Transform _transform;
		protected Animator _animator;

        public event System.Action<Actor> onEnergyValueChanged;
        public event System.Action<WeaponSlots, Weapon, Weapon> onWeaponChanged;

		/// <summary>
		/// Includes disabled and inactive actors; the public lookups filter those out.
		/// </summary>
		protected static List<Actor> _allActors = new List<Actor>();
		//static
		public static List<Actor> allActors
		{
			// FindAll builds a new list on each call, so callers can change it without touching
			// the registry.
			get { return _allActors.FindAll (a=>a.enabled && a.gameObject.activeSelf); }
		}

		//static
		public static List<Actor> FindActors(System.Predicate<Actor> predicate)
		{
			// A null predicate means no extra filter.
			if (predicate == null)
				return allActors;
			return _allActors.FindAll(a=>a.enabled && a.gameObject.activeSelf && predicate(a));
		}
		
		//static
		public static Actor FindActor(System.Predicate<Actor> predicate)
		{
			// Returns null when no enabled, active actor matches.
			return _allActors.Find(a=>a.enabled && a.gameObject.activeSelf && predicate(a));
		}

		public WeaponAffectsManager  affectsManager
		{
			get	{return _affectsManager;}
		}

		/// <summary>
		/// The base returns null for both configs, so maxEnergy is 0 and energy stays clamped at 0
		/// until a subclass overrides actorCfg.
		/// </summary>
		public virtual ActorCfg baseActorCfg
		{
			get	{return null;}
		}

		public virtual ActorCfg actorCfg
		{
			get	{return null;}
			set{}
		}

		public virtual object hitInfoCustomData
		{
			get	{return null;}
		}
		
		public float maxEnergy
		{
			get
			{
				return (actorCfg != null) ? actorCfg.energy : 0;
			}
		}

		protected float _energy = 0;
		public float energy
		{
			get
			{
				return _energy;
			}
			protected set
			{
                float prevVal = _energy;

				// Example: with maxEnergy 100 and energy 95, setting 110 stores 100; the event
				// fires only when the stored value changes.
				_energy = Mathf.Clamp(value, 0f, maxEnergy);

                if (prevVal != _energy && onEnergyValueChanged != null)
                {
                    onEnergyValueChanged(this);
                }
			}
		}
		
		public float currentEnergyPercent{
			get	{
				// Example: 30 of 120 gives 0.25; a zero maximum returns 0 instead of dividing by
				// zero.
				return (maxEnergy > 0) ? energy / maxEnergy : 0;
			}
		}
		
		public Destructible destructible
		{
			get	{return _destructible;} 
		}

		virtual protected void Awake()
		{
			// One entry per enum name; indexing by the enum's integer value works because the
			// values run 0 to 4 without gaps.
			_weaponsInSlots = new WeaponData[System.Enum.GetNames (typeof(WeaponSlots)).Length];
			for (int i = 0; i < _weaponsInSlots.Length;++i)
				_weaponsInSlots [i] = new WeaponData();
			_destructible = GetComponent<Destructible> ();
			_transform = transform;
			_animator = GetComponentInChildren<Animator>();
			_affectsManager = WeaponAffectsManager.GetOrAdd (gameObject);

            // Paired with the removal in OnDestroy.
            _allActors.Add(this);
		}

        virtual protected void Start()
        {
            InitActor();
        }

        virtual protected void OnDestroy()
        {
            _allActors.Remove(this);
        }

        public virtual void RemoveAllWeapons()
        {
            // Each slot is cleared through SetWeapon, so each one detaches its weapon, stops its
            // fire coroutine and raises onWeaponChanged.
            var slots = System.Enum.GetValues(typeof(WeaponSlots));
            for (int i = 0; i < slots.Length; ++i)
            {
                SetWeapon((WeaponSlots)slots.GetValue(i), null);
            }
        }

        /// <summary>
        /// Обработка события смены оружия в определенном слоте
        /// </summary>
        virtual protected void OnWeaponChanged(WeaponSlots slot, Weapon oldWeapon, Weapon newWeapon)
        {
            if (onWeaponChanged != null)
            {
                onWeaponChanged(slot, oldWeapon, newWeapon);
            }
        }

		// Устанавливает item в указанный слот и возвращает старый item предмет
		public virtual Weapon SetWeapon(WeaponSlots slot, Weapon item)
		{
			var oldWeaponData = _weaponsInSlots [(int)slot];

			//dettach old item
			if (oldWeaponData.weapon != null) {
				// The old weapon is detached and deactivated rather than destroyed, and it goes
				// back to the caller as the return value.
				oldWeaponData.weapon.owner = null;
				oldWeaponData.weapon.transform.parent = null;
				oldWeaponData.weapon.gameObject.SetActive (false);
			}
			//stop fire
			if (oldWeaponData.fireCoroutine != null)
				StopCoroutine (oldWeaponData.fireCoroutine);

			//add new
			if (item != null) {
				// owner and ownerSlot are set before the weapon is attached through AttachItem.
				item.owner = this;
				item.ownerSlot = slot;
				AttachItem (item);
			}
			
			// The slot's entry object is reused, so the old weapon is captured before it is
			// replaced.
			var oldWeapon = oldWeaponData.weapon;
			_weaponsInSlots [(int)slot].weapon = item;

            OnWeaponChanged(slot, oldWeapon, item);

			return oldWeapon;
		}

		// Возвращает предмет из указанного слота
		public virtual Weapon GetWeapon(WeaponSlots slot)
		{
			return _weaponsInSlots[(int)slot].weapon;
		}

		public bool UseEquippedItemOnce( WeaponSlots slot )
		{
			// A dead actor returns false, the same result as an empty or not-ready slot.
			if (!destructible.isAlive)
				return false;

			var weapon = GetWeapon (slot);
			if (weapon == null)
				return false;

			if (weapon.isReady) {
				// A zero trigger hash means the weapon has no use animation.
				if (_animator != null && weapon.useAnimTriggerHash != 0) {
					_animator.SetTrigger (weapon.useAnimTriggerHash);
				}
				// With an animator and an event name, the weapon is queued and Use runs only when
				// OnAnimEvent gets that name; otherwise it is used at once. True is returned
				// either way.
				if (_animator != null && !string.IsNullOrEmpty (weapon.activateOnAnimEventName)) {
					_itemsWaitingEvent [weapon.activateOnAnimEventName] = weapon;
				} else {
					weapon.Use ();
				}
				return true;
			}
			return false;
		}		
		
		public void StartUseEquippedItem(WeaponSlots slot)
		{
			if (!destructible.isAlive)
				return;
			
			var weapon = GetWeapon (slot);
			if (weapon == null)
				return;
			// Stopping any running coroutine first keeps two fire loops from running on one slot.
			StopUseEquippedItem (slot);
			_weaponsInSlots [(int)slot].fireCoroutine = FireCoroutine (slot);
			StartCoroutine (_weaponsInSlots [(int)slot].fireCoroutine);
		}

		public void StopUseEquippedItem(WeaponSlots slot)
		{
			if (_weaponsInSlots [(int)slot].fireCoroutine != null)
				StopCoroutine (_weaponsInSlots [(int)slot].fireCoroutine);
		}
		
		public void StopUseAllItems()
		{
			for (int i = 0; i < _weaponsInSlots.Length; ++i)
				if (_weaponsInSlots [i].fireCoroutine != null)
					StopCoroutine (_weaponsInSlots [i].fireCoroutine);
		}
		
		private System.Collections.IEnumerator FireCoroutine( WeaponSlots slot )
		{
			var item = GetWeapon (slot);
			// The period is read once when the loop starts; SetWeapon stops the coroutine when the
			// slot changes.
			YieldInstruction period = new WaitForSeconds (item.cfg.firePeriod);
			while (true) {
				// Each tick tries one use, and a failed use (not ready, dead, empty) is ignored
				// until the loop is stopped.
				UseEquippedItemOnce (slot);
				yield return period;
			}
		}

		private void OnAnimEvent(string eventName)
		{
            Weapon item = null;
            // An unknown event name leaves item null and does nothing.
            _itemsWaitingEvent.TryGetValue(eventName, out item);
			if (item != null) {
				// The entry is removed, so each deferred use fires once.
				_itemsWaitingEvent.Remove(eventName);
				item.Use ();
			}
		}
		
		public float GetEquippedItemRange( WeaponSlots slot )
		{
			var item = GetWeapon (slot);
			if (item == null) {
				return 0;
			} 
			
			return item.range;
		}

		public void ResetValues()
		{
			// Writes the field directly, so onEnergyValueChanged is not raised.
			_energy = maxEnergy;
		}
		
		public bool ConsumeEnergy(float  consumeAmount)
		{
			// Example: energy 20 with cost 25 returns false and spends nothing; cost 20 leaves 0
			// and returns true.
			if(energy >= consumeAmount)
			{
				energy -= consumeAmount;
				return true;
			}
			return false;
		}

		virtual protected void Update()
		{
			if(actorCfg != null && actorCfg.energyRegenSpeed > 0 && destructible.isAlive)
			{
				// Example: regen 5 per second over a 0.02 s frame adds 0.1; the setter clamps at
				// maxEnergy.
				energy = energy + actorCfg.energyRegenSpeed * Time.deltaTime;
			}
		}
		
		private void AttachItem( Weapon item )
		{
			item.AttachItemToObject (gameObject);
		}

		/// <summary>
		/// Called from Start; empty here for subclasses to override.
		/// </summary>
		virtual protected void InitActor()
		{
		}
	}
}
