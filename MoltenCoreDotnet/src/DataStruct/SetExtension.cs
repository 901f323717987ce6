using System;
using System.Collections.Generic;


namespace MoltenCoreDotnet.DataStruct
{
    public static class SetExtension
    {
        /// <summary>
        /// Copies a set, converting items with Convert.ChangeType unless the types match or either
        /// side is object. A null source gives null.
        /// </summary>
        public static ISet<TTarget> ChangeType<TOrigin, TTarget>(this ISet<TOrigin> origin)
        {
            if (null == origin) {
                return null;
            }
            var tTargetType = typeof(TTarget);
            var tOriginType = typeof(TOrigin);
            var tObjectType = typeof(object);
            var isConverted = !(tTargetType == tOriginType || tTargetType == tObjectType || tOriginType == tObjectType);
            var target = new HashSet<TTarget>();
            foreach (var item in origin) {
                target.Add((TTarget)(isConverted ? Convert.ChangeType(item, tTargetType) : item));
            }
            return target;
        }
    }
}
