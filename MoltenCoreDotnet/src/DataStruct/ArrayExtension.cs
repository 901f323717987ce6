/*
 * Copies the slice from start up to but not including end into a new array; an end of zero or
 * less, or past the length, means the array's end, so Range(1) on [a,b,c] gives [b,c].
 */
using System;


namespace MoltenCoreDotnet.DataStruct
{
    public static class ArrayExtension
    {
        public static T[] Range<T>(this T[] source, int start, int end=0)
        {
            if (end <= 0 || source.Length < end) {
                end = source.Length;
            }
            // Range(1) on a one-element array lands here and gives an empty array.
            if (start == source.Length) {
                return new T[0];
            }
            if (start >= end) {
                throw new System.ArgumentException(string.Format("[MoltenCore.Dotnet.Array] invalid start index [{0}]", start));
            }
            var targetLength = end - start;
            var target = new T[targetLength];
            Array.Copy(source, start, target, 0, targetLength);
            return target;
        }
    }
}
