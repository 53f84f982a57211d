/*
 * Chooses weapon targets in the XY plane, ignoring z, with all angles in degrees. GetTargets first
 * gathers every hitable Destructible within shot distance. With zero or fewer projectiles it keeps
 * all targets inside the shot cone. Otherwise it splits the cone into one sector per projectile
 * and gives each sector its nearest remaining target, removing that target so no two projectiles
 * share one. Each result either follows the target's aiming transform or holds a predicted
 * intercept point, and an empty sector gets a miss point at full shot distance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZenriRo.LeanUnity;

namespace ZenriRo.MPShooter
{
    public static class WeaponTargetsDetector
    {
        public static Vector3 defaultDirection
        {
            get { return Vector3.right; }
        }

        /// <summary>
        /// Rotates about the z axis; positive angles turn counterclockwise, so 90 turns (1,0,0)
        /// into (0,1,0).
        /// </summary>
        public static Vector3 RotateVectorIn2D(Vector3 v, float angle)
        {
            return Quaternion.Euler(0, 0, angle) * v;
        }

        public static Vector3 Get2DVector(Vector3 v)
        {
            v.z = 0;
            return v;
        }

        public static Vector3 GetNormalized2DVector(Vector3 v)
        {
            v.z = 0;
            // A zero vector stays zero after Normalize, so a target exactly at the muzzle gets a
            // dot product of 0.
            v.Normalize();
            return v;
        }

        public static List<Destructible> GetHitableDestructiblesInRange2D(Vector3 muzzlePos, float distance, int hitLayerMask)
        {
            // Compares squared distances to avoid square roots. The bound is inclusive: with
            // distance 10, a target at offset (6,8) has squared distance 100 and is kept.
            float sqDist = distance * distance;
            return Destructible.FindDamageables((Destructible a) => 
            {
                if (a.IsHitable(hitLayerMask))
                {
                    float targetSqDist = Get2DVector(a.aimingTransform.position - muzzlePos).sqrMagnitude;
                    return targetSqDist <= sqDist;
                }
                return false;
            });
        }

        public static List<Destructible> RemoveDestructiblesOutOfCone2D(Vector3 muzzlePos, Vector3 dir, float coneAngle, List<Destructible> destructibles)
        {
            dir = GetNormalized2DVector(dir);

            // For a 90° cone the limit is cos 45° ≈ 0.707, so a target 60° off, with cos 0.5, is
            // removed. A 360° cone gives cos 180° = -1 and keeps every target.
            float minConeAngleCos = Mathf.Cos(coneAngle / 2 * Mathf.Deg2Rad);

            // Filters the passed list in place and returns that same list.
            destructibles.RemoveAll(d =>
            {
                Vector3 attackVector = GetNormalized2DVector(d.aimingTransform.position - muzzlePos);
                var dot = Vector3.Dot(dir, attackVector);
                bool isOutOfCone = dot < minConeAngleCos; // dot of normalized vectors == cos between it
                return isOutOfCone;
            });

            return destructibles;
        }

        public static Destructible GetBestTargetInCone2D(Vector3 muzzlePos, Vector3 dir, float coneAngle, List<Destructible> destructibles, bool removeFromList)
        {
            if (destructibles == null || destructibles.Count <= 0)
                return null;

            dir = GetNormalized2DVector(dir);

            Destructible target = null;
            float minDistance = float.MaxValue;

            float minConeAngleCos = Mathf.Cos(coneAngle / 2 * Mathf.Deg2Rad);
            
            foreach (var d in destructibles)
            {
                var attackVector = Get2DVector(d.aimingTransform.position - muzzlePos);
                var distance = attackVector.magnitude;
                // Checking distance before normalising skips the cone test for anything not nearer
                // than the current best. With equal distances the earlier list entry wins.
                if (distance >= minDistance)
                    continue; // enemy further then last best one

                attackVector.Normalize();
                float dot = Vector3.Dot(dir, attackVector);
                if (dot < minConeAngleCos)
                    continue;// enemy out of cone

                // okay, its our best target for now
                minDistance = distance;
                target = d;
            }

            // Removing the chosen target lets repeated calls over the same list pick distinct
            // targets.
            if (target != null && removeFromList)
                destructibles.Remove(target);

            return target;
        }

        public static List<WeaponTarget> GetTargets(int hitMask, Vector3 muzzlePos, Vector3 direction, int projectilesCount, float shotConeAngle, float shotDistance, float projectilesSpeed, bool projectileFollowTarget)
        {
            var result = new List<WeaponTarget>();

            var enemyDestructibles = GetHitableDestructiblesInRange2D(muzzlePos, shotDistance, hitMask);
            if (projectilesCount <= 0)
            {
                // curve all to one direction
                // remove all destructibles out of cone
                RemoveDestructiblesOutOfCone2D(muzzlePos, direction, shotConeAngle, enemyDestructibles);

                foreach (var d in enemyDestructibles)
                {
                    // Follow mode aims at the moving aiming transform. Otherwise the target's
                    // aiming point and velocity give a fixed intercept position for the projectile
                    // speed.
                    if (projectileFollowTarget)
                    {
                        result.Add(new WeaponTarget(d, d.aimingTransform));
                    }
                    else
                    {
                        var target = ProjectileMathUtils.CalcInterceptPosition(d.aimingPoint.position, d.movementVelocity, muzzlePos, projectilesSpeed);
                        result.Add(new WeaponTarget(d, target));
                    }
                }
            }
            else
            {
                // A 60° cone with 3 projectiles gives 20° sectors and an offset of (20 - 60) / 2 =
                // -20, so the sector centres lie at -20°, 0° and 20° around direction.
                float anglePerTarget = shotConeAngle / projectilesCount;
                float angleOffset = (anglePerTarget - shotConeAngle) / 2;

                for (int i = 0; i < projectilesCount; i++)
                {
                    var targetDir = RotateVectorIn2D(direction, angleOffset + anglePerTarget * i); 
                    // Each sector takes the nearest remaining target inside its own width, and the
                    // true flag removes that target from the shared list.
                    var target = GetBestTargetInCone2D(muzzlePos, targetDir, anglePerTarget, enemyDestructibles, true);
                    if (target != null)
                    {
                        if (projectileFollowTarget)
                        {
                            result.Add(new WeaponTarget(target, target.aimingTransform));
                        }
                        else
                        {
                            var ip = ProjectileMathUtils.CalcInterceptPosition(target.aimingPoint.position, target.movementVelocity, muzzlePos, projectilesSpeed);
                            result.Add(new WeaponTarget(target, ip));
                        }
                    }
                    else
                    {
                        // With no target in this sector, it aims at the point shotDistance along
                        // the sector direction; that point is exactly that far away only when
                        // direction has unit length.
                        result.Add(new WeaponTarget(null, muzzlePos + shotDistance * targetDir));
                    }
                }
            }

            return result;
        }

        public static List<WeaponTarget> GetTargets(int hitMask, Vector3 muzzlePos, Vector3 direction, int projectilesCount, float shotConeAngle, float shotDistance, float projectilesSpeed)
        {
            return GetTargets(hitMask, muzzlePos, direction, projectilesCount, shotConeAngle, shotDistance, projectilesSpeed, false);
        }

        public static List<WeaponTarget> GetTargets(int hitMask, Vector3 muzzlePos, Vector3 direction, int projectilesCount, float shotConeAngle, float shotDistance)
        {
            return GetTargets(hitMask, muzzlePos, direction, projectilesCount, shotConeAngle, shotDistance, 0, false);
        }

        public static List<WeaponTarget> GetTargets(int hitMask, Vector3 muzzlePos, float shotDistance)
        {
            // Targets every hitable destructible in range all round: zero projectiles means one
            // result per target, and the 360° cone excludes none.
            return GetTargets(hitMask, muzzlePos, defaultDirection, 0, 360, shotDistance, 0, false);
        }
    }
}
