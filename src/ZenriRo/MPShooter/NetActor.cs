/*
 * Networked player actor built on Photon. When spawned, InitActor reads the Photon instantiation
 * data to set character stats, skin, consumable ability, cosmetic equipment and primary weapon,
 * then raises the static spawn events. On the owning client, weapon events become RPCs that the
 * other copies replay. Death and collected damage also become RPCs. Death is detected only by the
 * owner, which broadcasts the kill, drops an item and destroys the networked object. Consumable
 * abilities spend an item from the local user's inventory and either drop a pickup or broadcast an
 * RPC that applies effects on every client.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace ZenriRo.MPShooter
{
    [RequireComponent(typeof(PlayerMovementController))]
    [RequireComponent(typeof(PhotonView))]
    public class NetActor : Actor
    {
        #region  static

        /// <summary>
        /// Static events are shared by all instances and outlive them, so ClearEvents exists to
        /// drop every subscriber at once.
        /// </summary>
        public static event Action<NetActor>		onPlayerSpawned;
        public static event Action<NetActor>		onLocalPlayerSpawned;
        public static event Action<NetActor>		onPlayerDestroyed;
        public static event Action<NetActor>		onLocalPlayerDestroyed;
        public static event Action<int, int>		onPlayerKilled;

        public event Action<NetActor> onAbilityUsed;

        /// <summary>
        /// Set in InitActor for the owned instance and cleared in OnDestroy.
        /// </summary>
        private static NetActor 	_localPlayer	= null;

        public static NetActor 	localPlayer 	{ get { return _localPlayer; } }
        public static int 		localPlayerNetId{ get { return PhotonNetwork.player.ID; } }

        /// <summary>
        /// Team layers; GetTeamLayer maps any team id onto one of these two entries.
        /// </summary>
        private static string[] layerNames = new string[] {"Team1", "Team2"};

        #endregion

        public Transform itemDropPos;
        public PickUpItem onDieDropItem;

        private float				_nextAbilityActivationTime;
        /// <summary>
        /// Placeholder until Awake replaces it with the player tied to this PhotonView.
        /// </summary>
        private NetPlayer 			_netPlayer = new NetPlayer(-1);

        private PlayerCharCfg 		_baseCfg;
        private PlayerCharCfg 		_cfg;
        private ConsumeableAbilityCfg _consumableAbilityCfg;
        private CustomEquipmentCfg	_customEquipmentCfg;

        private PhotonView 					_photonView;
        private PlayerMovementController 	_movementController;
        private HitCustomInfo 				_hitCustomInfo;
        private GameObject 					_customEquipmentObject;
        
        /// <summary>
        /// True when running without a PhotonView or when this client owns the view.
        /// </summary>
        public bool isLocal
        {
            get
            {
                return _photonView == null || _photonView.isMine;
            }
        }

        /// <summary>
        /// Returns the network player's name, not the GameObject name.
        /// </summary>
        public string name
        {
            get
            {
                return _netPlayer.name;
            }
        }

        public int teamId
        {
            get
            {
                return _netPlayer.teamId;
            }
        }

        public override object hitInfoCustomData
        {
            get
            {
                return _hitCustomInfo;
            }
        }

        public PlayerMovementController movementController
        {
            get
            {
                return _movementController;
            }
        }

        /// <summary>
        /// Photon owner id, or -1 when the view has no owner.
        /// </summary>
        public int netId
        {
            get
            {
                return _photonView.owner != null ? _photonView.owner.ID : -1;
            }
        }

        public override ActorCfg baseActorCfg
        {
            get
            {
                return _baseCfg;
            }
        }

        public override ActorCfg actorCfg
        {
            get
            {
                return _cfg;
            }

            // A value that is not a PlayerCharCfg becomes null after the cast, and SetCurConfig
            // then ignores it.
            set
            {
                SetCurConfig(value as PlayerCharCfg);
            }
        }

        public ConsumeableAbilityCfg consumableAbilityCfg
        {
            get
            {
                return _consumableAbilityCfg;
            }
        }

        /// <summary>
        /// Remote copies report 0, because the inventory read here belongs to the local user.
        /// </summary>
        public int consumableAbilityCount
        {
            get
            {
                if (!isLocal)
                    return 0;
                return Env.localUser.inventory.ItemCount(_consumableAbilityCfg);
            }
        }

        public CustomEquipmentCfg customEquipmentCfg
        {
            get
            {
                return _customEquipmentCfg;
            }
        }

        public int friendsLayer
        {
            get
            {
                return GetTeamLayer(_netPlayer.teamId);
            }
        }

        /// <summary>
        /// With two layers, adding one to the team id selects the other team's layer. Team 0 is
        /// friends on Team1 and foes on Team2; team 1 is the reverse.
        /// </summary>
        public int foesLayer
        {
            get
            {
                return GetTeamLayer(_netPlayer.teamId + 1);
            }
        }

        public static NetActor GetByNetId(int netId)
        {
            return FindActor(a => a is NetActor && ((NetActor)a).netId == netId) as NetActor;
        }

        public static void ClearEvents()
        {
            onPlayerSpawned 		= null;
            onLocalPlayerSpawned 	= null;
            onPlayerDestroyed 		= null;
            onLocalPlayerDestroyed 	= null;
            onPlayerKilled			= null;
        }

        /// <summary>
        /// Negative ids are clamped to 0 and the rest wrap by modulo 2. For example, team 3 gives 3
        /// % 2 = 1, which is layer "Team2".
        /// </summary>
        private static int GetTeamLayer(int teamId)
        {
            if (teamId < 0)
                teamId = 0;

            teamId %= 2;

            return LayerMask.NameToLayer(layerNames[teamId]);
        }

        /// <summary>
        /// Runs before InitActor, so the movement controller and destructible hooks are ready when
        /// the config is applied.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _photonView 				= GetComponent<PhotonView>();
            _movementController 		= GetComponent<PlayerMovementController>();
            _destructible.externalMovementSpeedGetter = _movementController.GetCurrentSpeed;
            _destructible.onDie 		+= OnDied;
            _destructible.onCollectedDamage += OnCollectedDamage;
            // Captures netId at this point; hitInfoCustomData hands this object to hits this actor
            // causes, which is how OnDied later finds the killer.
            _hitCustomInfo 				= new HitCustomInfo(netId);

            _netPlayer = new NetPlayer(_photonView);
            // The layer is left unchanged when the player has no team (id below 0).
            if (_netPlayer.teamId >= 0)
                gameObject.layer = GetTeamLayer(_netPlayer.teamId);
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The local-destroyed event fires before _localPlayer is cleared, so handlers still
            // see localPlayer equal to this actor.
            if (_localPlayer == this)
            {
                if (onLocalPlayerDestroyed != null)
                    onLocalPlayerDestroyed(this);
                
                _localPlayer = null;
            }

            if (onPlayerDestroyed != null)
                onPlayerDestroyed(this);
        }

        /// <summary>
        /// Keeps the given config as the base and applies a clone as the current one, so changes to
        /// the current stats never alter the base. The destructible is reset after the new values
        /// are in place.
        /// </summary>
        protected void ResetConfig(PlayerCharCfg charCfg)
        {
            if(charCfg != null)
            {
                _baseCfg    = charCfg;
                SetCurConfig(_baseCfg.Clone() as PlayerCharCfg);
                _destructible.Reset(false);
            }
        }
        
        /// <summary>
        /// Pushes health, shield, defence, regeneration and movement values into the destructible
        /// and the movement controller. A null config is ignored.
        /// </summary>
        protected void SetCurConfig(PlayerCharCfg charCfg)
        {
            if(charCfg != null)
            {
                _cfg    = charCfg;
                _destructible.Setup(
                    charCfg.health, charCfg.shield, charCfg.defence,
                    charCfg.shieldRegenSpeed, charCfg.healthRegenSpeed);

                _movementController.speed               = charCfg.speed;
                _movementController.maxVertSpeed        = charCfg.maxVertSpeed;
                _movementController.airSpeed            = charCfg.airSpeed;
                _movementController.jumpSpeed           = charCfg.jumpSpeed;
                _movementController.maxJumpTime         = charCfg.maxJumpTime;
                _movementController.maxJumpsCount       = charCfg.maxJumpsCount;
            }
        }

        protected override void OnWeaponChanged(WeaponSlots slot, Weapon oldWeapon, Weapon newWeapon)
        {
            base.OnWeaponChanged(slot, oldWeapon, newWeapon);

            // Handlers are always removed from the old weapon. Only the local copy subscribes and
            // gets a hit filter that accepts every target, so remote copies never send RPCs back.
            if (oldWeapon != null)
            {
                oldWeapon.onProjectileLaunched -= OnWeaponProjectileLaunched;
                oldWeapon.onWeaponUsed -= OnWeaponUsed;
                oldWeapon.isHitAllowedFunc = null;
            }
            if (newWeapon != null && isLocal)
            {
                newWeapon.onProjectileLaunched += OnWeaponProjectileLaunched;
                newWeapon.onWeaponUsed			+= OnWeaponUsed;
                newWeapon.isHitAllowedFunc = (d => true);
            }
        }

        private void OnWeaponUsed(Weapon weapon)
        {
            if (!isLocal || _photonView == null)
                return;
            // The slot is sent as a byte, and the other clients replay the use in WeaponUsedRPC.
            _photonView.RPC("WeaponUsedRPC", PhotonTargets.Others, (byte)weapon.ownerSlot);
        }

        private void OnWeaponProjectileLaunched(Weapon weapon, Vector3 startPos, WeaponTarget target)
        {
            if (!isLocal || _photonView == null)
                return;
            // The network time is sent as a float so receivers can work out how long the message
            // took and advance the projectile by that much.
            _photonView.RPC("ProjectileLaunchedRPC", PhotonTargets.Others, (byte)weapon.ownerSlot,
                startPos, target.position, (float)PhotonNetwork.time);
        }

        /// <summary>
        /// Only the owner acts on death. The killer id comes from the HitCustomInfo carried by the
        /// hit, or is -1 when there is none.
        /// </summary>
        private void OnDied(Destructible d, AffectHitInfo hitInfo)
        {
            if (!isLocal || _photonView == null)
                return;

            int killerNetId = -1;
            if (hitInfo != null)
            {
                HitCustomInfo cInfo = hitInfo.hitCustomData as HitCustomInfo;
                if (cInfo != null)
                    killerNetId = cInfo.playerNetId;
            }

            // The kill RPC goes to all clients, including this one, before the drop and before
            // PhotonNetwork.Destroy removes the object on every client.
            _photonView.RPC("Killed", PhotonTargets.All, killerNetId);
            OnKillDrop();
            PhotonNetwork.Destroy(gameObject);
        }

        private void OnCollectedDamage(Destructible destr, float collectedDamage)
        {
            // Every collected amount is broadcast; receivers only react to positive values.
            _photonView.RPC("Damaged", PhotonTargets.All, collectedDamage);
        }

        /// <summary>
        /// The condition short-circuits, so no item is consumed while the ability is missing or on
        /// cooldown. For example, a use at time 10 with cooldown 5 blocks further uses until time
        /// 15. Returns true only when an item was consumed.
        /// </summary>
        public bool UseConsumableAbility()
        {
            if(_consumableAbilityCfg != null && 
                Time.time >= _nextAbilityActivationTime &&
                Env.localUser.inventory.ConsumeItem(_consumableAbilityCfg) == ErrorCode.OK)
            {
                _nextAbilityActivationTime = Time.time + _consumableAbilityCfg.cooldownTime;
                switch(_consumableAbilityCfg.abilityType)
                {
                        case ConsumeableAbilityCfg.AbilityType.DropItem:
                        {
                            DropItem();
                        }
                        break;
                        case ConsumeableAbilityCfg.AbilityType.SpecialAbility:
                        {
                            // Special abilities take effect through an RPC sent to all clients, so
                            // every copy shows the effects and applies them.
                            _photonView.RPC("UseConsumableAbilityRPC", PhotonTargets.All);
                        }
                        break;
                }

                if (onAbilityUsed != null)
                    onAbilityUsed(this);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Destroys any previous equipment object, then loads the prefab from Resources. If loading
        /// fails it logs and returns, leaving no equipment attached.
        /// </summary>
        private void ApplyCustomEquipment()
        {
            if(_customEquipmentObject != null)
            {
                Destroy(_customEquipmentObject);
                _customEquipmentObject = null;
            }
            if (_customEquipmentCfg != null)
            {
                string prefabPath = "CustomEquipments/" + _customEquipmentCfg.prefabName;
                GameObject prefObj = Resources.Load<GameObject>(prefabPath);
                if(prefObj == null)
                {
                    Debug.LogError("Can't load custom equipment prefab [" + prefabPath + "]");
                    return;
                }
                
                string transformName = string.Empty;
                // Only the Hat slot names a bone, "Head"; any other slot attaches to this
                // transform.
                switch(_customEquipmentCfg.slot)
                {
                     case CustomEquipmentCfg.Slots.Hat:
                     transformName = "Head";
                     break;
                }
                
                Transform[] objects = transform.root.GetComponentsInChildren<Transform>();
                Transform attachTo = transform;
                if (!string.IsNullOrEmpty(transformName))
                {
                    // Picks the first transform under the root with the matching name; if none
                    // matches, attachTo stays as this transform.
                    foreach (Transform obj in objects)
                    {
                        if(obj.name == transformName)
                        {
                            attachTo = obj;
                            break;
                        }
                    }
                }
                _customEquipmentObject = GameObject.Instantiate(prefObj) as GameObject;
                
                // Parented with zero local position and rotation, so the prefab sits exactly at
                // the attach point.
                _customEquipmentObject.transform.parent         = attachTo;
                _customEquipmentObject.transform.localPosition  = Vector3.zero;
                _customEquipmentObject.transform.localRotation  = Quaternion.identity;
            }
        }


        private void DropItem()
        {
            object[] instantiationData = PickUpItem.FillInstantiationData(-1, netId);
            // The pickup is spawned over the network at itemDropPos, with -1 and this actor's
            // netId as its instantiation data.
            PhotonNetwork.Instantiate("PickUpItems/" + _consumableAbilityCfg.prefabName, itemDropPos.position, itemDropPos.rotation, 0, instantiationData);
        }

        private void OnKillDrop()
        {
            if (isLocal && onDieDropItem != null)
            {
                object[] instantiationData = PickUpItem.FillInstantiationData(-1, -1);
                // The prefab path is built from the name of the onDieDropItem object.
                PhotonNetwork.Instantiate("PickUpItems/" + onDieDropItem.name, transform.position, transform.rotation, 0, instantiationData);
            }
        }

        /// <summary>
        /// Instantiation data layout: [0] weapon config, [1] character config, [2] skin prefab, [3]
        /// ability, [4] equipment. Each entry is used only if the array is long enough; for
        /// example, 3 entries set weapon, character config and skin. The weapon is created last,
        /// after the character config is applied.
        /// </summary>
        protected override void InitActor()
        {
            base.InitActor();

            object[] instantiationData = GetComponent<PhotonView>().instantiationData;
            if(instantiationData.Length > 1)
            {
                string configName = instantiationData[1] as string;
                PlayerCharCfg charCfg = Env.configs.GetConfig<PlayerCharCfg>(configName);
                ResetConfig(charCfg);    
            }
            if(instantiationData.Length > 2)
            {
                string visualPrefabName = instantiationData[2] as string;
                visualPrefabName = "CharSkins/" + visualPrefabName;
                GameObject visualPref =Resources.Load<GameObject>(visualPrefabName);
                VisualChanger.ApplyVisualFromPrefab(gameObject, visualPref);
            }
            if(instantiationData.Length > 3)
            {
                string abilityId = instantiationData[3] as string;
                _consumableAbilityCfg = Env.configs.GetConfig<ConsumeableAbilityCfg>(abilityId);
            }
            if(instantiationData.Length > 4)
            {
                string equipmentId = instantiationData[4] as string;
                _customEquipmentCfg = Env.configs.GetConfig<CustomEquipmentCfg>(equipmentId);
                ApplyCustomEquipment();
            }
            if(instantiationData.Length > 0)
            {
                string weaponName = instantiationData[0] as string;
                WeaponCfg wCfg = Env.configs.GetConfig<WeaponCfg>(weaponName);
                SetWeapon(WeaponSlots.PrimaryWeapon, WeaponConstructor.Create(wCfg));
            }

            // Spawn events fire only after all configuration, so handlers see a fully set-up
            // actor.
            if (isLocal)
            {
                _localPlayer = this;
                if (onLocalPlayerSpawned != null)
                    onLocalPlayerSpawned(this);
            }

            if (onPlayerSpawned != null)
                onPlayerSpawned(this);
        }

        #region RPC

        [RPC]
        private void WeaponUsedRPC(byte slotIdx)
        {
            // The owner has already played the use locally, so it ignores its own echo.
            if (isLocal)
                return;

            Weapon weapon = GetWeapon((WeaponSlots)slotIdx);
            if(weapon != null)
            {
                weapon.OnWeaponUsed();
            }
        }

        [RPC]
        private void ProjectileLaunchedRPC(byte slotIdx, Vector3 startPos, Vector3 targetPos, float launchTime)
        {
            if (isLocal)
                return;
            
            Weapon weapon = GetWeapon((WeaponSlots)slotIdx);
            if(weapon != null)
            {
                WeaponTarget target = new WeaponTarget(targetPos);
                // Example: launched at 100.00 and received at 100.12 gives a latency of 0.12
                // seconds.
                float latency = (float)PhotonNetwork.time - launchTime;
                weapon.LaunchProjectileToTarget(startPos, target, latency);
            }
        }

        /// <summary>
        /// Runs on every client, including the owner. When the killer is present in the scene, the
        /// hit info names that actor; otherwise only the killer's id is carried. onPlayerKilled
        /// then receives the victim id and the killer id.
        /// </summary>
        [RPC]
        private void Killed(int killerNetId)
        {
            Debug.Log("Player " + _photonView.owner.ID + " killed by "  + killerNetId);
            NetActor killer = NetActor.GetByNetId(killerNetId);
            if (killer != null)
            {
                _destructible.Die(new AffectHitInfo(null, killer, killer.hitInfoCustomData));
            }
            else
            {
                HitCustomInfo hitInfo = new HitCustomInfo(killerNetId);
                _destructible.Die(new AffectHitInfo(null, null, hitInfo));
            }
            
            if (onPlayerKilled != null)
                onPlayerKilled(this.netId, killerNetId);
        }
        
        [RPC]
        private void Damaged(float damage)
        {
            Debug.Log("Actor id=" + this.netId + " Damaged " + damage);
            if(damage > 0f)
            {
                // Notifies other components on this GameObject; having no receiver is not an
                // error.
                this.SendMessage("OnCollectedDamageRecieved", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Runs on all clients. The use effect is always shown on this actor.
        /// </summary>
        [RPC]
        private void UseConsumableAbilityRPC()
        {
            if(_consumableAbilityCfg == null)
            {
                Debug.LogError("UseConsumableAbilityRPC _consumableAbilityCfg == null");
                return;
            }
            GameObject use_fx = Resources.Load<GameObject>("FX/" + _consumableAbilityCfg.abilityUseFX);
            GameObject hit_fx = Resources.Load<GameObject>("FX/" + _consumableAbilityCfg.abilityHitFX);

            AttachFXToTarget(destructible.aimingTransform, use_fx);

            // A positive radius hits every target on the friend or foe layer within range. With no
            // radius, a friendly ability affects only this actor, and an unfriendly one only shows
            // the use effect.
            if (_consumableAbilityCfg.abilityRadius > 0f)
            {
                int layer = _consumableAbilityCfg.friendlyAbility ? friendsLayer : foesLayer;
                // Turns the layer index into a bitmask; for example, layer 9 becomes 1 << 9 = 512.
                int layerMask = 1 << layer;
                List<WeaponTarget> targets = WeaponTargetsDetector.GetTargets(layerMask, _transform.position, _consumableAbilityCfg.abilityRadius);
                foreach(WeaponTarget t in targets)
                {
                    ApplyAffectToTarget(t.targetDestructible, _consumableAbilityCfg.abilityAffect, hit_fx, _consumableAbilityCfg.affectMult);
                }
            }
            else if (_consumableAbilityCfg.friendlyAbility)
            {
                ApplyAffectToTarget(destructible, _consumableAbilityCfg.abilityAffect, hit_fx, _consumableAbilityCfg.affectMult);
            }
        }

        /// <summary>
        /// Shows the hit effect on the target and adds the effect, credited to this actor. A null
        /// target is skipped.
        /// </summary>
        private void ApplyAffectToTarget(Destructible targetDestr, ComplexWeaponAffectCfg abilityAffect, GameObject abilityHitFX, float mult)
        {
            if (targetDestr == null)
                return;
            GameObject fxGO = AttachFXToTarget(targetDestr.aimingTransform, abilityHitFX);
            if (abilityAffect != null)
            {
                Action onFinish = null;
                if (fxGO != null)
                {
                    // When the effect finishes, the cached FX is deactivated rather than
                    // destroyed. The Unity object check skips this step if the FX has already been
                    // destroyed.
                    onFinish = () => { if (fxGO)fxGO.SetActive(false); };
                }
                targetDestr.affectManager.AddAffect(abilityAffect, mult, 
                    new AffectHitInfo(null, this, hitInfoCustomData), onFinish);
            }
        }

        /// <summary>
        /// Takes an instance from LocalGOCache and parents it at the target's local origin. Returns
        /// null when there is no prefab.
        /// </summary>
        private GameObject AttachFXToTarget(Transform targetTransform, GameObject fxPrefab)
        {
            GameObject fxGO = null;
            if (fxPrefab != null)
            {
                fxGO = LocalGOCache.Get(fxPrefab).ActivateInstance();
                fxGO.transform.parent           = targetTransform;
                fxGO.transform.localPosition    = Vector3.zero;
            }
            return fxGO;
        }

        #endregion
        
        #region VersusHelper classes
        /// <summary>
        /// Carried with hits so a receiver can tell which player's net id dealt them.
        /// </summary>
        public class HitCustomInfo
        {
            public HitCustomInfo(int netId)
            {
                playerNetId = netId;
            }
            
            public int playerNetId
            {
                get; private set;
            }
        }
        #endregion
    }
}
