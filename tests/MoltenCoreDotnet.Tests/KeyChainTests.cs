/*
 * Exercises KeyChain, which stores values under key paths (sequences of keys), together with the
 * Range and ChangeType extension helpers. Each test builds a fresh chain with Set and then checks
 * lookups, prefix and child queries, counts and deletions. The assertions fix the rules. Get
 * returns the value at the deepest matched key and reports that depth through its out parameter.
 * Delete removes the deepest matched value. A value stored at several paths is counted once per
 * path, while Length counts distinct values.
 */
using MoltenCoreDotnet.DataStruct;
using System.Linq;
using Xunit;

namespace MoltenCoreDotnet.Tests
{
    public class KeyChainTests
    {
        [Fact]
        public void StoresValuesByKeyPath()
        {
            var chain = new KeyChain<string>();
            chain.Set("root", "a");
            chain.Set("ab", "a", "b");
            chain.Set("ac", "a", "c");
            chain.Set("ab", "x");

            // The path a→b→z has no node for z, so the lookup falls back to the deepest set value
            // on the way, "ab" at depth 2.
            Assert.Equal("ab", chain.Get(out int depth, "a", "b", "z"));
            Assert.Equal(2, depth);
            // GetPrefixValues("a") gathers the value at a itself and every value below it, but not
            // the "ab" stored at x; no order is promised, hence the sort.
            Assert.Equal(new[] { "ab", "ac", "root" }, chain.GetPrefixValues("a").OrderBy(v => v));
            // Child keys come back as objects, so the expected array is object[] rather than
            // string[].
            Assert.Equal(new object[] { "b", "c" }, chain.GetDirectChildrenKeys("a").OrderBy(k => k));
            Assert.Equal("ac", chain.GetDirectChildrenMap("a")["c"]);
            // A path that does not exist yields null, not an empty collection.
            Assert.Null(chain.GetDirectChildrenValues("a", "q"));
            // Count reports how many paths hold the value: "ab" sits at both a→b and x.
            Assert.Equal(2, chain.Count("ab"));
            // Four Set calls with "ab" used twice give 3, so Length counts distinct values rather
            // than paths.
            Assert.Equal(3, chain.Length());

            // Deleting x removes one of the two paths holding "ab", so its count drops from 2 to
            // 1.
            Assert.Equal("ab", chain.Delete(out depth, "x"));
            Assert.Equal(1, chain.Count("ab"));
            // DeletePrefix removes a→b and anything under it, and leaves the sibling a→c
            // untouched.
            chain.DeletePrefix("a", "b");
            Assert.False(chain.Contains("a", "b"));
            Assert.True(chain.Contains("a", "c"));
            Assert.Equal(new[] { "ac", "root" }, chain.Values().OrderBy(v => v));
        }

        [Fact]
        public void DeletingADeeperPathKeepsTheShorterOne()
        {
            var chain = new KeyChain<string>();
            chain.Set("v1", "a", "b");
            chain.Set("v2", "a", "b", "c");

            // Removing the value at a→b→c must not disturb the shorter path a→b or its value.
            Assert.Equal("v2", chain.Delete(out int _, "a", "b", "c"));
            Assert.True(chain.Contains("a", "b"));
            Assert.Equal("v1", chain.Get(out int depth, "a", "b"));
            Assert.Equal(2, depth);
            Assert.Equal(new[] { "v1" }, chain.Values());
        }

        [Fact]
        public void DeletingAPartialPathDeletesTheDeepestMatchedValue()
        {
            var chain = new KeyChain<string>();
            chain.Set("v1", "a");
            chain.Set("v2", "a", "b");

            // There is no node x under a, so Delete falls back to a's own value v1 at depth 1 and
            // removes it, while the deeper a→b value survives.
            Assert.Equal("v1", chain.Delete(out int depth, "a", "x"));
            Assert.Equal(1, depth);
            Assert.Equal(0, chain.Count("v1"));
            Assert.Null(chain.Get(out depth, "a"));
            Assert.Equal("v2", chain.Get(out depth, "a", "b"));
        }

        [Fact]
        public void SettingTheSameValueAgainCountsItOnce()
        {
            var chain = new KeyChain<string>();
            var value = "v";
            // Storing the same value at the same path twice still reports a count of 1, so a
            // single Delete afterwards empties the chain.
            Assert.Equal(1, chain.Set(value, "a"));
            Assert.Equal(1, chain.Set(value, "a"));

            chain.Delete(out int _, "a");
            Assert.Equal(0, chain.Length());
            Assert.Empty(chain.Values());
        }

        [Fact]
        public void AValueTypeChainGivesDefaultWhereNoValueIs()
        {
            // With int values, places without a value give default(int), 0, where a reference-type
            // chain would give null.
            var chain = new KeyChain<int>();
            chain.Set(7, "a", "b");

            Assert.Equal(0, chain.Get(out int depth, "a"));
            Assert.Equal(0, chain.Delete(out depth, "x"));
            // The root's only child, a, holds no value of its own, so its entry is 0.
            Assert.Equal(new[] { 0 }, chain.GetDirectChildrenValues());
            Assert.Equal(0, chain.GetDirectChildrenMap()["a"]);
            Assert.Equal(7, chain.Delete(out depth, "a", "b"));
        }

        [Fact]
        public void RangeAndChangeTypeFollowTheirRules()
        {
            // Range(1) skips the first element; on a one-element array it leaves nothing, and
            // Range(1, 1) throws ArgumentException.
            Assert.Equal(new[] { 2, 3 }, new[] { 1, 2, 3 }.Range(1));
            Assert.Empty(new[] { 1 }.Range(1));
            Assert.Throws<System.ArgumentException>(() => new[] { 1, 2, 3 }.Range(1, 1));

            // ChangeType converts keys and values by its type arguments: the key "7" becomes int 7
            // and the value 1 becomes "1"; a null dictionary or set gives null.
            var converted = new System.Collections.Generic.Dictionary<string, int> { ["7"] = 1 }.ChangeType<string, int, int, string>();
            Assert.Equal("1", converted[7]);
            Assert.Null(((System.Collections.Generic.IDictionary<int, int>)null).ChangeType<int, int, int, int>());
            Assert.Equal(new long[] { 5 }, new System.Collections.Generic.HashSet<int> { 5 }.ChangeType<int, long>());
            Assert.Null(((System.Collections.Generic.ISet<int>)null).ChangeType<int, long>());
        }
    }
}
