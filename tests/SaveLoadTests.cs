/*
 * Exercises three serializers on object graphs and scene objects. fsSerializerHelper round-trips
 * plain objects with their shared references, cycles, subclasses and Bindable values, and it can
 * also fill an existing instance. psMarkedSerializer reads and writes only the members marked
 * PSSerialize. PSRuntimeSerializerHelper saves components relative to a root transform. On load it
 * reuses Singleton components and recreates Instantiate ones at their saved path, from a
 * registered prefab when there is one. The Scene helper builds the hierarchy that both runtime
 * tests start from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SaveLoadTests : SceneTest
{
    public enum Kind { Cat, Dog }
    public class Animal { public string name; public Animal friend; }
    public class Dog : Animal { public int bones; }
    public class Save
    {
        public List<int> scores = new List<int>();
        public Dictionary<string, Kind> kinds = new Dictionary<string, Kind>();
        /// <summary>
        /// The round-trip test points pet and other at the same Dog, so the loaded object must keep
        /// one shared instance for them.
        /// </summary>
        public Animal pet, other;
        public Bindable<int> coins = new Bindable<int>(0);
        public DerivedBindable<int> doubled = new DerivedBindable<int>();
        public int kept;
        /// <summary>
        /// doubled is wired to coins in the constructor. After a load that sets coins to 5, the
        /// test therefore expects doubled to read 10.
        /// </summary>
        public Save() { doubled.Initialize(() => coins.value * 2, coins); }
    }

    [Fact]
    public void FsHelperRoundTripsAnObjectGraph()
    {
        var cat = new Animal { name = "Tom" };
        var dog = new Dog { name = "Rex", bones = 3, friend = cat };
        // The friend links now form a cycle, Rex to Tom and back to Rex, which the serializer has
        // to write and read without looping.
        cat.friend = dog;
        var save = new Save { pet = dog, other = dog, kept = 4 };
        save.scores.AddRange(new[] { 1, 2 });
        save.kinds["a"] = Kind.Dog;
        save.coins.value = 5;
        foreach (var pretty in new[] { false, true })
        {
            var json = fsSerializerHelper.Serialize(save, pretty);
            // Pretty output is expected to contain a newline and compact output to contain none.
            Assert.Equal(pretty, json.Contains("\n"));
            var back = fsSerializerHelper.Deserialize<Save>(json);
            Assert.Equal(new[] { 1, 2 }, back.scores);
            Assert.Equal(Kind.Dog, back.kinds["a"]);
            // pet is declared as Animal, so this checks that the runtime type Dog comes back.
            var rex = Assert.IsType<Dog>(back.pet);
            Assert.Same(rex, back.other);
            // Following the cycle from Rex through Tom must land on the same Rex instance.
            Assert.Same(rex, rex.friend.friend);
            Assert.Equal(3, rex.bones);
            Assert.Equal(5, back.coins.value);
            // No doubled value is set here: the 10 comes from the derivation, 5 coins times 2.
            Assert.Equal(10, back.doubled.value);
        }
    }

    [Fact]
    public void FsHelperFillsAnExistingObjectAndTellsBindableListeners()
    {
        var save = new Save { kept = 4 };
        int heard = 0, seen = 0;
        save.coins.onValueChanged += () => { heard++; seen = save.doubled.value; };
        // The JSON gives coins as an object with rawValue, the shape a Bindable is written in.
        // kept is absent, so it must keep its earlier value of 4.
        fsSerializerHelper.Deserialize("{\"coins\":{\"rawValue\":7},\"scores\":[3]}", ref save);
        Assert.Equal(4, save.kept);
        Assert.Equal(new[] { 3 }, save.scores);
        Assert.Equal(7, save.coins.value);
        // The listener must run exactly once, and when it runs doubled must already read 14, that
        // is 7 times 2.
        Assert.Equal(1, heard);
        Assert.Equal(14, seen);
    }

    /// <summary>
    /// Only a and s are marked, so b is neither written nor read.
    /// </summary>
    public class Marked { [PSSerialize] public int a; public int b; [PSSerialize] public Bindable<string> s = new Bindable<string>("x"); }

    [Fact]
    public void MarkedSerializerWritesAndReadsOnlyMarkedMembers()
    {
        var json = psMarkedSerializer.Serialize(new Marked { a = 1, b = 2 });
        // The output holds only the marked members, in declaration order, and the Bindable is
        // nested under rawValue.
        Assert.Equal("{\"a\":1,\"s\":{\"rawValue\":\"x\"}}", json);
        var back = psMarkedSerializer.Deserialize<Marked>("{\"a\":5,\"b\":6,\"s\":{\"rawValue\":\"y\"}}");
        // The JSON carries b as 6, but b stays 0 because it is unmarked.
        Assert.Equal(5, back.a); Assert.Equal(0, back.b); Assert.Equal("y", back.s.value);
    }

    public class Stats { [PSSerialize] public int hp; public int mp; }
    [PSSerializable(PSSerializationMode.Singleton)]
    public class Player : MonoBehaviour { [PSSerialize] public int level; [PSSerialize] public Stats stats = new Stats(); [PSSerialize] public Bindable<int> gold = new Bindable<int>(0); public int notSaved; }
    [PSSerializable(PSSerializationMode.Instantiate)]
    public class Box : MonoBehaviour
    {
        [PSSerialize] public string label;
        public string labelAtAwake;
        public int loaded;
        void Awake() { labelAtAwake = label; }
        [PSOnSerialized] void Loaded() { loaded++; }
        [PSOnSerialized] void WithArgs(int n) { loaded += 10; }
    }
    [PSSerializable(PSSerializationMode.Instantiate)]
    public class Crate : MonoBehaviour { [PSSerialize] public int weight; public int weightAtAwake; void Awake() { weightAtAwake = weight; } }
    public class Plain : MonoBehaviour { }
    /// <summary>
    /// Game holds references to scene components, which the runtime helper has to resolve to
    /// objects in the hierarchy.
    /// </summary>
    public class Game { [PSSerialize] public Player player; [PSSerialize] public List<Box> boxes = new List<Box>(); [PSSerialize] public List<Crate> crates = new List<Crate>(); }

    /// <summary>World/Level (the root, offset) with Hero (Player), Props/Shelf/B1 (Box) and C1 (Crate).</summary>
    static Game Scene(string name)
    {
        var level = Child(name, new GameObject("World"));
        // Moving the root off the origin shows that the later checks compare local transforms, not
        // world positions.
        level.transform.position = new Vector3(10, 0, 0);
        var shelf = Child("Shelf", Child("Props", level));
        var game = new Game { player = Child("Hero", level, typeof(Player)).GetComponent<Player>() };
        // notSaved is set to 1 here so the test can show later that it is never restored.
        game.player.level = 3; game.player.stats.hp = 10; game.player.stats.mp = 20; game.player.gold.value = 7; game.player.notSaved = 1;
        var box = Child("B1", shelf, typeof(Box)).GetComponent<Box>();
        box.label = "gold";
        box.transform.localPosition = new Vector3(1, 2, 3);
        box.transform.localRotation = Quaternion.Euler(0, 90, 0);
        box.transform.localScale = new Vector3(2, 2, 2);
        var crate = Child("C1", level, typeof(Crate)).GetComponent<Crate>();
        crate.weight = 9;
        game.boxes.Add(box); game.crates.Add(crate);
        return game;
    }

    [Fact]
    public void RuntimeHelperRestoresSceneObjects()
    {
        // An active prefab: the clone's Awake still sees the loaded fields.
        var prefab = new GameObject("CratePrefab", typeof(Crate));
        Child("Lid", prefab);
        PSRuntimeSerializerHelper.RegisterPrefab(typeof(Crate), prefab);
        foreach (var marked in new[] { false, true })
        {
            // Each pass builds its own hierarchy, named LevelFalse or LevelTrue after the loop
            // value.
            var game = Scene("Level" + marked);
            var player = game.player;
            var root = player.transform.parent;
            var json = PSRuntimeSerializerHelper.Serialize(game, root, marked);
            // Every field is cleared after saving, so any value seen after the load must come from
            // the JSON.
            player.level = 0; player.stats.hp = 0; player.stats.mp = 0; player.notSaved = 0; player.gold.value = 0;
            int heard = 0;
            player.gold.onValueChanged += () => heard++;
            UnityEngine.Object.Destroy(game.boxes[0].gameObject);
            UnityEngine.Object.Destroy(game.crates[0].gameObject);
            // Advancing a frame lets the Destroy calls take effect before loading, so the box and
            // crate really have to be recreated.
            Frames();

            var back = PSRuntimeSerializerHelper.Deserialize<Game>(json, root, marked);
            // Player is a Singleton, so the existing component is filled in place rather than
            // replaced.
            Assert.Same(player, back.player);
            // notSaved stays 0 in both modes, while stats.mp (next line) comes back as 20 only
            // when marked is false.
            Assert.Equal(3, player.level); Assert.Equal(10, player.stats.hp); Assert.Equal(0, player.notSaved);
            Assert.Equal(marked ? 0 : 20, player.stats.mp);
            // heard is 1: loading gold raises its change event once.
            Assert.Equal(7, player.gold.value); Assert.Equal(1, heard);
            var box = back.boxes[0];
            Assert.Equal("B1", box.name);
            // labelAtAwake is "gold", so the loaded label is already in place when the recreated
            // box runs Awake. loaded is 1, so the callback that takes an argument is not counted.
            Assert.Equal("gold", box.labelAtAwake);
            Assert.Equal(1, box.loaded);
            // The box is put back under the same relative path, Props/Shelf below root.
            Assert.Same(root.Find("Props/Shelf"), box.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), box.transform.localPosition);
            Assert.True(box.transform.localRotation == Quaternion.Euler(0, 90, 0));
            Assert.Equal(new Vector3(2, 2, 2), box.transform.localScale);
            Assert.True(box.gameObject.activeInHierarchy);
            var crate = back.crates[0];
            Assert.Equal(9, crate.weight);
            Assert.Equal(9, crate.weightAtAwake);
            Assert.Equal("C1", crate.name);
            Assert.Same(root, crate.transform.parent);
            Assert.NotNull(crate.transform.Find("Lid"));
            Assert.True(crate.gameObject.activeInHierarchy);
        }
        // Both passes, marked and unmarked, must finish without logging an error.
        Assert.Empty(errors);
    }

    public class Bad { public Plain plain; }

    [Fact]
    public void RuntimeHelperRejectsWhatItCannotRestore()
    {
        var game = Scene("Level");
        var root = game.player.transform.parent;
        var plain = Child("P", root.gameObject, typeof(Plain)).GetComponent<Plain>();
        // Plain has no PSSerializable attribute, so saving a reference to it throws, and the
        // message names that attribute.
        var ex = Assert.Throws<Exception>(() => PSRuntimeSerializerHelper.Serialize(new Bad { plain = plain }, root));
        Assert.Contains("PSSerializable", ex.Message);
        // A box outside the root, under a sibling whose name starts with the root's.
        game.boxes[0].transform.SetParent(Child("Props", Child("Level2", root.parent.gameObject)).transform, false);
        ex = Assert.Throws<Exception>(() => PSRuntimeSerializerHelper.Serialize(game, root));
        Assert.Contains("not relative", ex.Message);
        // With no root, a box comes back under the parent of the same whole path, a top-level box
        // without a parent.
        var props = game.boxes[0].transform.parent;
        // Without a root the whole path is saved, and loading finds the box's parent by that full
        // path.
        var json = PSRuntimeSerializerHelper.Serialize(new Game { boxes = game.boxes });
        Assert.Same(props, PSRuntimeSerializerHelper.Deserialize<Game>(json).boxes[0].transform.parent);
        game.boxes[0].transform.SetParent(null, false);
        json = PSRuntimeSerializerHelper.Serialize(new Game { boxes = game.boxes });
        Assert.Null(PSRuntimeSerializerHelper.Deserialize<Game>(json).boxes[0].transform.parent);
    }
}
