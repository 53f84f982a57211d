/*
 * Level config entry that counts as valid only with a positive level and a non-negative xp.
 */
using UnityEngine;

namespace ZenriRo.MPShooter
{
    public class UserLevelCfg : IValidateCfg
    {
        public int level = 0;
        public int xp = 0;
        
        public bool isValid
        {
            get { return level > 0 && xp >= 0; }
        }
    }
}
