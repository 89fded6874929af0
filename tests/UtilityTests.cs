/*
 * Each test resets the engine and checks one helper through its return values or, for
 * DeepObjectCompare, through the log lines the engine records. The nested classes give the
 * comparer fixed field shapes: value types, lists, dictionaries, Hashtables, arrays, strings, a
 * nested object and a field of the class's own type. Config and OtherConfig are public
 * ScriptableObject types, so GlobalScripts can be checked by name and by type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DLC;
using UnityCommon;
using UnityEngine;
using Xunit;

// The small helpers of part 002: word filter, list helpers, deep compare, global scripts, collider
// rects, object references and alpha sprites.
[Collection("Engine")]
public class UtilityTests
{
    public UtilityTests()
    {
        Engine.Reset();
        TestPaths.Ensure();
    }

    public class Config : ScriptableObject { }
    public class OtherConfig : ScriptableObject { }

    private class Inner { public int x; public float f; public bool b; }
    private class Sample
    {
        public int value;
        public List<int> list;
        public Dictionary<string, int> table;
        public Sample next;
        public string text;
        public Inner inner;
    }
    private class Bag { public List<string> words; public Hashtable table; public Bag next; public int[] values; public IList<int> items; }

    [Fact]
    public void WordFilterFlagsAListedLineCaseInsensitively()
    {
        WordFilter filter = new GameObject("filter").AddComponent<WordFilter>();
        // The words file holds a plain word, an empty line and a wildcard pattern.
        filter.wordsFile = new TextAsset("darn\n\nfoo.*bar");
        // Before the first frame the filter has not read its words, so even a listed word passes.
        Assert.False(filter.IsBadString("darn"));
        Engine.Frame();
        Assert.Same(filter, WordFilter.Instance);
        // Matching ignores case and finds a listed word inside a longer line.
        Assert.True(filter.IsBadString("Oh DARN it"));
        // foo.*bar matches as a pattern across the text between the two words.
        Assert.True(filter.IsBadString("FOO and bar"));
        Assert.False(filter.IsBadString("a fine picture"));
        // A null line is not flagged.
        Assert.False(filter.IsBadString(null));
    }

    [Fact]
    public void ListExtensionsAndEventHandlerHelper()
    {
        List<int> list = new List<int> { 1, 2, 2 };
        // AddUnique returns false and adds nothing when the value is already present; after 3 is
        // added the list is 1, 2, 2, 3.
        Assert.False(list.AddUnique(2));
        Assert.True(list.AddUnique(3));
        Assert.Equal(2, list.CountItems(2));
        Assert.True(list.ContainsAll(new List<int> { 3, 1 }));
        Assert.False(list.ContainsAll(new List<int> { 1, 4 }));
        IEnumerator<int> items = list.GetEnumerator();
        // Contains with false moves the same enumerator forward: 2 is found, then 3 after it, but
        // 1, already passed, is not found again.
        Assert.True(items.Contains(2, false));
        Assert.True(items.Contains(3, false));
        Assert.False(items.Contains(1, false));

        EventHandlerHelper<string> handlers = new EventHandlerHelper<string>();
        handlers += "a";
        handlers += "b";
        handlers -= "a";
        // Removing a handler leaves only the other in the enumeration.
        Assert.Equal(new[] { "b" }, handlers);
    }

    [Fact]
    public void DeepObjectCompareCountsMismatches()
    {
        Sample a = new Sample { value = 1, list = new List<int> { 1, 2, 3 }, table = new Dictionary<string, int> { { "k", 1 } } };
        Sample b = new Sample { value = 2, list = new List<int> { 1, 2, 3, 4, 5 }, table = new Dictionary<string, int> { { "k", 2 } } };
        a.next = a;
        b.next = b;
        // Both objects point to themselves through next, so the compare has to stop on cycles. The
        // value, the list and the table's entry differ, which gives three mismatches.
        new DeepObjectCompare().compare("samples", a, b);
        Assert.Contains("Log: samples error: 3 mismatches of 6", Engine.Logs);
        Engine.Logs.Clear();
        // Once b matches a in value, list and table, no mismatch line is logged.
        b.value = 1; b.list.RemoveRange(3, 2); b.table["k"] = 1;
        new DeepObjectCompare().compare("samples", a, b);
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("mismatches"));
    }

    [Fact]
    public void DeepObjectCompareRandomizeFillsAFreshObject()
    {
        Inner inner = new Inner();
        new DeepObjectCompare().randomize(inner);
        // The randomized fields differ from a fresh Inner, so the compare logs an error.
        new DeepObjectCompare().compare("fresh", new Inner(), inner);
        Assert.Contains(Engine.Logs, l => l.StartsWith("Log: fresh error: "));
        Sample sample = new Sample();
        // Randomizing fills the string, the collections and the nested Inner, but leaves next, of
        // Sample's own type, null.
        new DeepObjectCompare().randomize(sample, typeof(Sample), typeof(Sample));
        Assert.NotNull(sample.text);
        Assert.NotNull(sample.list);
        Assert.NotNull(sample.table);
        Assert.NotNull(sample.inner);
        Assert.Null(sample.next);
    }

    [Fact]
    public void DeepObjectCompareReadsStringsByValueAndPlainDictionaries_RandomizeStopsAtItsOwnType()
    {
        Bag a = new Bag { words = new List<string> { "ab" }, table = new Hashtable { { "k", "x" } } };
        Bag b = new Bag { words = new List<string> { "ac" }, table = new Hashtable { { "k", "y" } } };
        new DeepObjectCompare().compare("bags", a, b);
        // Strings in a list and Hashtable values are compared by value, so "ab" against "ac" and
        // "x" against "y" give two mismatches.
        Assert.Contains("Log: bags error: 2 mismatches of 5", Engine.Logs);
        Bag filled = new Bag();
        new DeepObjectCompare().randomize(filled);
        // The array is filled as empty, and next, of Bag's own type, stays null.
        Assert.Equal((0, null), (filled.values.Length, filled.next));
        Assert.NotNull(filled.words);
    }

    [Fact]
    public void GlobalScriptsGetsByNameAndByType()
    {
        Config config = ScriptableObject.CreateInstance<Config>();
        OtherConfig other = ScriptableObject.CreateInstance<OtherConfig>();
        GlobalScripts scripts = GlobalScripts.Instance;
        // Before any references are set, a lookup by type finds nothing.
        Assert.Null(scripts.Get<Config>());
        scripts.references = new GlobalScripts.ScriptableDictionary { { "config", config }, { "other", other } };
        Assert.Same(config, scripts.GetAs<Config>("config"));
        // GetAs returns null when the named object is not of the asked type, and also for a
        // missing name.
        Assert.Null(scripts.GetAs<OtherConfig>("config"));
        Assert.Null(scripts.GetAs<Config>("missing"));
        Assert.Same(other, scripts.Get<OtherConfig>());
        // Instance returns the same object on every call.
        Assert.Same(scripts, GlobalScripts.Instance);
    }

    [Fact]
    public void ColliderToScreenSpaceFlipsYToTheTop()
    {
        GameObject box = new GameObject("box");
        box.transform.position = new Vector3(100, 200, 5);
        box.transform.localScale = new Vector3(20, 40, 2);
        Collider collider = box.AddComponent<Collider>();
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        Rect rect = collider.ToScreenSpace(camera);
        // A box centred at (100, 200) with scale 20 by 40 spans x 90 to 110 and y 180 to 220. The
        // rect's y counts from the top, so it is Screen.height minus 220.
        Assert.Equal(new Rect(90, Screen.height - 220, 20, 40), rect);
    }

    [Fact]
    public void ObjectRefsCompareByGuidAndTestAsBool()
    {
        ObjectRefBase a = new ObjectRefBase { guid = "g1" }, same = new SpriteRef { guid = "g1" };
        ObjectRefBase other = new ObjectRefBase { guid = "g2" }, empty = new ObjectRefBase();
        // References compare by guid across types: a SpriteRef with g1 equals an ObjectRefBase
        // with g1.
        Assert.True(a == same);
        Assert.False(a != same);
        Assert.True(a != other);
        // A reference with no guid equals null from either side and converts to false.
        Assert.True(empty == null);
        Assert.True(null == empty);
        Assert.False(a == null);
        Assert.True(null != a);
        Assert.True((bool)a);
        Assert.False((bool)empty);
        Assert.False((bool)(ObjectRefBase)null);
    }

    [Fact]
    public void AlphaSpriteEqualsNullOnlyWhenEmpty()
    {
        AlphaSprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        // A sprite with a texture does not equal null until clear empties it; a new AlphaSprite is
        // already empty.
        Assert.False(sprite.Equals(null));
        sprite.clear();
        Assert.True(sprite.Equals(null));
        Assert.True(new AlphaSprite().Equals(null));
    }
}
