/*
 * Builds a new Dictionary from any IDictionary, turning each key and value into the target types;
 * a null source gives null.
 */
using System;
using System.Collections.Generic;


namespace MoltenCoreDotnet.DataStruct
{
    public static class DictionaryExtension
    {
        public static Dictionary<TTargetKey, TTargetValue> ChangeType<TOriginKey, TOriginValue, TTargetKey, TTargetValue>(
            this IDictionary<TOriginKey, TOriginValue> origin)
        {
            if (null == origin) {
                return null;
            }
            var tTargetKeyType = typeof(TTargetKey);
            var tTargetValueType = typeof(TTargetValue);
            var tOriginKeyType = typeof(TOriginKey);
            var tOriginValueType = typeof(TOriginValue);
            var tObjectType = typeof(object);
            Dictionary<TTargetKey, TTargetValue> target = new Dictionary<TTargetKey, TTargetValue>();
            foreach (var kv in origin) {
                object k, v;
                // A key passes through untouched when the types agree or either side is object,
                // and is then only cast. Otherwise Convert.ChangeType converts it, so the string
                // "7" becomes 7 for an int target.
                if (tTargetKeyType == tOriginKeyType || tTargetKeyType == tObjectType || tOriginKeyType == tObjectType) {
                    k = kv.Key;
                } else {
                    k = Convert.ChangeType(kv.Key, typeof(TTargetKey));
                }
                if (tTargetValueType == tOriginValueType || tTargetValueType == tObjectType || tOriginValueType == tObjectType) {
                    v = kv.Value;
                } else {
                    v = Convert.ChangeType(kv.Value, typeof(TTargetValue));
                }
                // Keys that convert to the same target key overwrite each other, and the later
                // entry wins; a null value becomes default(TTargetValue).
                target[(TTargetKey)k] = null == v ? default(TTargetValue) : (TTargetValue)v;
            }
            return target;
        }
    }
}
