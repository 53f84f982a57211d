/*
 * Holds a number plus a rule for applying it to a base value: replace the value, add to it, or
 * scale it by a fraction. InitByString parses config text in which a '%' or '@' marker selects the
 * rule, and GetModifiedValue applies the stored rule to an original value. Setting val or
 * converting from a number resets the rule to Set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZenriRo.MPShooter
{
    public class ModificationValue
    {
        public enum ModAction
        {
            Set,
            Add,
            Percent,
        }

        private float _value;
        private ModAction _modAction;

        public ModificationValue()
        {
        }

        public ModificationValue(float f, ModAction modAction)
        {
            _value = f;
            _modAction = modAction;
        }
        
        public ModificationValue(float f)
        {
            val = f;
        }
        
        public float val
        {
            get { return _value; }
            set 
            {
                _value = value;
                _modAction = ModAction.Set;
            }
        }
        
        public void InitByString(string cfgStr)
        {
            Debug.Log("ModificationValue.InitByString(" + cfgStr + ")");
            // Starts from Set with 0, so null or empty text yields a value that replaces the
            // original with 0.
            val = 0;
            if (string.IsNullOrEmpty(cfgStr))
                return;
            cfgStr = DetectAction(cfgStr);
            
            // Accepts a comma as decimal separator, so with invariant culture "@1,5" parses as
            // 1.5. A failed parse leaves the value at 0.
            cfgStr = cfgStr.Replace(",", ".");
            float.TryParse(cfgStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _value);
            if (_modAction == ModAction.Percent)
            {
                // Percent is stored as a fraction: "%50" becomes 0.5.
                _value /= 100;
            }
        }

        /// <summary>
        /// Everything up to and including the first marker found is dropped, so the number must
        /// follow the marker. "%50" yields "50", while "50%" leaves an empty string that parses to
        /// 0.
        /// </summary>
        string DetectAction(string cfgStr)
        {
            _modAction = ModAction.Set;
            var chToModActions = new Dictionary<char, ModAction>()
            {
                { '%', ModAction.Percent},
                { '@', ModAction.Add},
            };

            foreach (var kv in chToModActions)
            {
                int index = cfgStr.IndexOf(kv.Key);
                if (index >= 0)
                {
                    ++index;
                    cfgStr = cfgStr.Substring(index, cfgStr.Length - index);
                    _modAction = kv.Value;
                    break;
                }
            }
            
            return cfgStr;
        }
        
        /// <summary>
        /// Examples: Set 7 gives 7 for any input, Add 3.5 on 10 gives 13.5, and Percent 0.5 on 200
        /// gives 100.
        /// </summary>
        public float GetModifiedValue(float originalValue)
        {
            float ret = originalValue;
            switch (_modAction)
            {
                case ModAction.Set:
                    ret = _value;
                    break;
                
                case ModAction.Add:
                    ret = originalValue + _value;
                    break;
                
                case ModAction.Percent:
                    ret = originalValue * _value;
                    break;
            }
            
            return ret;
        }
        
        public override string ToString()
        {
            return string.Format("[ModVal: {0}]", val);
        }

        /// <summary>
        /// Returns the raw stored number whatever the rule, so a value read from "%50" converts to
        /// 0.5, not 50.
        /// </summary>
        public static implicit operator float(ModificationValue mv)
        {
            return mv.val;
        }
        
        public static implicit operator ModificationValue(float f)
        {
            return new ModificationValue(f);
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.9 becomes 2.
        /// </summary>
        public static explicit operator int(ModificationValue mv)
        {
            return (int)(mv.val);
        }

        public static explicit operator ModificationValue(int i)
        {
            return new ModificationValue((float)i);
        }
    }
}
