/*
 * Tests the RenraTo data-binding layer against the UI classes in the UnityEngine.UI namespace. The
 * Bindable, BindableList, DerivedBindable and AutoEvent primitives are checked directly; the other
 * tests build binding components under an inactive root, wire them to a Model component and start
 * them together. Most tests follow one order: Scene creates the inactive root and its Model, Add
 * places each binding on its own child, fields on each binding are set, and Run activates the root
 * and advances frames so the bindings enable and read their sources. Changes made on the widgets
 * or on the model are then checked on the other side. The errors gathered by the SceneTest base
 * are expected to be empty unless a test provokes one.
 */
using System;
using System.Collections.Generic;
using RenraTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataBindingTests : SceneTest
{
    /// <summary>
    /// Three values, so dropdowns filled from Enum.GetNames have indices 0 to 2; the model starts
    /// at B, which is index 1.
    /// </summary>
    public enum Kind { A, B, C }

    /// <summary>
    /// List element for the object dropdown; its name becomes the option text asserted in the
    /// dropdown test, and it has no icon.
    /// </summary>
    public class Item : DropdownBinding.IItem
    {
        public string name;
        public string GetName() { return name; }
        public Sprite GetIcon() { return null; }
    }

    /// <summary>
    /// Data source for every Scene-based test: the bindings' member names refer to these fields,
    /// and calls records each invoked method argument in order so tests can compare the whole
    /// sequence.
    /// </summary>
    public class Model : MonoBehaviour, DropdownBinding.IFilter
    {
        public Bindable<string> title = new Bindable<string>("Hi");
        public Bindable<int> count = new Bindable<int>(3);
        public Bindable<float> ratio = new Bindable<float>(0.25f);
        public Bindable<bool> on = new Bindable<bool>(false);
        public Bindable<Kind> kind = new Bindable<Kind>(Kind.B);
        public Bindable<Item> item = new Bindable<Item>();
        public BindableList<Item> items = new BindableList<Item>();
        public List<object> calls = new List<object>();
        public Bindable<object> target = new Bindable<object>();

        public void Hit() { calls.Add("hit"); }
        public void Pick(object data) { calls.Add(data); }
        public void Toggled(bool value) { calls.Add(value); }
        /// <summary>
        /// Filter used by the object dropdown: a null item passes and an item named "skip" is
        /// dropped, so of four list entries only three become options.
        /// </summary>
        public bool ShouldInclude(object item, System.Collections.IList list) { return item == null || ((Item)item).name != "skip"; }
    }

    /// <summary>
    /// Node data for the page test: ShopData has a title member and OtherData has none, so a title
    /// lookup can only succeed on the Shop node's data.
    /// </summary>
    public class ShopData : PSData { public Bindable<string> title = new Bindable<string>("Shop"); }
    public class OtherData : PSData { }
    public class ShopPage : FSMPage { public Bindable<string> title = new Bindable<string>("Page"); }

    /// <summary>A binding of the user's own that records what reaches it.</summary>
    public class Probe : DataBindingBase
    {
        public object value;
        public BindingError error;
        /// <summary>
        /// Accepting every type lets any resolved value or error reach the probe unfiltered.
        /// </summary>
        public override bool AcceptsType(Type type) { return true; }
        /// <summary>
        /// Pulls the source once on first enable, so by the end of Run either value or error has
        /// been set.
        /// </summary>
        protected override void OnFirstEnable() { UpdateBindingSource(); }
        /// <summary>
        /// A successful update clears an earlier error, so error reflects only the latest attempt.
        /// </summary>
        protected override void UpdateBinding(object value) { this.value = value; error = null; }
        protected override void OnBindingError(BindingError error) { this.error = error; }
    }

    GameObject root;
    Model model;

    /// <summary>
    /// The root starts inactive so bindings and their settings can all be added before any of them
    /// enables; Run is what switches it on.
    /// </summary>
    Model Scene()
    {
        root = new GameObject("Root");
        root.SetActive(false);
        return model = root.AddComponent<Model>();
    }

    /// <summary>
    /// Puts a binding of type T on a new child named after T (or after name) and hands model and
    /// member to Bind; member may be empty or null to reach the error paths.
    /// </summary>
    T Add<T>(string member, string name = null) where T : DataBindingBase
    {
        return Bind<T>(Child(name ?? typeof(T).Name, root), model, member);
    }

    void Run()
    {
        root.SetActive(true);
        Frames();
    }

    [Fact]
    public void BindablesNotifyOnChangeAndAutoEventReplays()
    {
        var b = new Bindable<string>("a");
        int n = 0;
        b.onValueChanged += () => n++;
        // Only "a" to "b" and "b" to null are changes; setting an equal value, null included, does
        // not notify, so n ends at 2.
        b.value = "a"; b.value = "b"; b.value = null; b.value = null;
        Assert.Equal(2, n);

        var list = new BindableList<int>();
        int ln = 0;
        list.onValueChanged += () => ln++;
        // Each of the six mutations notifies once, Sort included: [3], [5,3], [5,3,1], [1,3,5],
        // [1,5], then [5].
        list.Add(3); list.Insert(0, 5); list.Add(1); list.Sort(); list.Remove(3); list.RemoveAt(0);
        Assert.Equal(6, ln);
        Assert.Equal(new[] { 5 }, list.value);

        var a = new Bindable<int>(2);
        var d = new DerivedBindable<int>();
        // The getter reads a times ten and the setter writes back a tenth; passing a as a
        // dependency makes d follow a's changes, so 2 gives 20, 3 gives 30, and setting 50 sets a
        // to 5.
        d.Initialize(() => a.value * 10, v => a.value = v / 10, a);
        Assert.Equal(20, d.value);
        a.value = 3;
        Assert.Equal(30, d.value);
        d.value = 50;
        Assert.Equal(5, a.value);
        var readOnly = new DerivedBindable<int>();
        readOnly.Initialize(() => 1);
        // Without a setter the derived value is read-only; Assert.Throws expects exactly the type
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => readOnly.value = 2);

        var e = new AutoEvent<int, string>();
        e.Invoke(1, "x");
        string got = null;
        // The invoke happened before anyone subscribed; subscribing replays the last arguments at
        // once, giving "x" + 1.
        e.value += (i, s) => got = s + i;
        Assert.Equal("x1", got);
    }

    [Fact]
    public void PagesResolveByTypeNameAndFirstThatFits()
    {
        var inner = Node("Inner", true);
        inner.data = new OtherData();
        var shop = Node("Shop", true, Container("", inner));
        shop.data = new ShopData();
        var fsm = NewFSM("Scene", shop);
        Page(fsm, shop).AddComponent<ShopPage>();
        var innerPage = Child("Inner", fsm.transform.GetChild(0).gameObject);
        innerPage.AddComponent<FSMSetActiveNodeBinding>().source = inner;
        innerPage.AddComponent<ShopPage>().title.value = "Inner";
        var nodeText = Child("NodeTitle", innerPage).AddComponent<TextBinding>();
        // PageNodeDataBindingStep reads title from the page's node data: the expected "Shop" comes
        // from ShopData, since the inner node's OtherData has no title.
        nodeText.dataContext = new PageDataContext { pageName = "ShopPage" };
        nodeText.bindingSteps.Add(new PageNodeDataBindingStep());
        nodeText.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "title" });
        var pageText = Child("PageTitle", innerPage).AddComponent<TextBinding>();
        // Without the node step, title is read from a ShopPage itself, and the expected "Inner" is
        // the inner page's value, not the outer "Page".
        pageText.dataContext = new PageDataContext { pageName = "ShopPage" };
        pageText.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "title" });

        // Activating the FSM and running three frames lets the pages and their bindings resolve.
        fsm.gameObject.SetActive(true);
        Frames(3);
        Assert.Equal("Shop", nodeText.GetComponent<Text>().text);
        Assert.Equal("Inner", pageText.GetComponent<Text>().text);
        ((ShopData)shop.data).title.value = "Sale";
        Assert.Equal("Sale", nodeText.GetComponent<Text>().text);
        Assert.Empty(errors);
    }

    [Fact]
    public void BindingErrorsEndTheChainAndReachOnBindingError()
    {
        Scene();
        // An empty member name fails at once; the error is expected to mention it and the added
        // title step not to run.
        var chain = Add<Probe>("");
        chain.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "title" });
        var unknown = Add<Probe>("nope");
        var none = Add<Probe>(null);
        // A ReferenceContext with no target leaves the null-member binding nothing to resolve,
        // which is expected to give an error.
        none.dataContext = new ReferenceContext();
        var ok = Add<Probe>("title");
        Run();
        Assert.Contains("empty", chain.error.ToString());
        Assert.NotNull(unknown.error);
        Assert.NotNull(none.error);
        Assert.Equal("Hi", ok.value);
        Assert.Null(ok.error);
    }

    [Fact]
    public void BindingSourceSuppliesAList()
    {
        Scene();
        model.items.Add(new Item { name = "x" });
        var source = Add<BindingSource>("items");
        Run();
        // Assert.Same checks that the binding source hands out the list's value itself, not a
        // copy.
        Assert.Same(model.items.value, source.GetBindingSource());
    }

    [Fact]
    public void TextShowsFormattedValuesAndFollowsChanges()
    {
        Scene();
        var title = Add<TextBinding>("title").GetComponent<Text>();
        var count = Add<TextBinding>("count");
        count.numberFormat = "000";
        var ratio = Add<TextBinding>("ratio");
        // Custom number formats: 3 with "000" gives "003", 0.25 with "0.0" rounds up to "0.3", and
        // later 42 gives "042".
        ratio.numberFormat = "0.0";
        Run();
        Assert.Equal("Hi", title.text);
        Assert.Equal("003", count.GetComponent<Text>().text);
        Assert.Equal("0.3", ratio.GetComponent<Text>().text);
        model.title.value = "Bye";
        model.count.value = 42;
        Assert.Equal("Bye", title.text);
        Assert.Equal("042", count.GetComponent<Text>().text);
        Assert.Empty(errors);
    }

    [Fact]
    public void ButtonCallsMethodWithItemDataAndGuardsRepeats()
    {
        Scene();
        var button = Add<ButtonBinding>(null);
        button.methodBinding.methodName = "Hit";
        var itemObject = Child("Item", root);
        // The Pick button sits under a ListBoxItem whose dataSource is "data", and that value is
        // what Pick receives.
        itemObject.AddComponent<ListBoxItem>().dataSource = "data";
        var pick = Bind<ButtonBinding>(Child("Pick", itemObject), model, null);
        pick.methodBinding.methodName = "Pick";
        pick.noRepeatGuard = true;
        Run();
        var click = button.GetComponent<Button>().onClick;
        click.Invoke();
        // The second click follows the first at once and is dropped by the default repeat guard.
        // After 60 frames the third click passes, giving two "hit" entries. Pick, with
        // noRepeatGuard, records both of its clicks.
        click.Invoke();
        Frames(60);
        click.Invoke();
        pick.GetComponent<Button>().onClick.Invoke();
        pick.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(new object[] { "hit", "hit", "data", "data" }, model.calls);
        Assert.Empty(errors);
    }

    public class Counter { public int hits; public void Hit() { hits++; } }

    [Fact]
    public void ButtonCallsTheMethodOfANewSourceOfAnotherType()
    {
        Scene();
        model.target.value = model;
        var button = Add<ButtonBinding>("target");
        button.methodBinding.methodName = "Hit";
        button.noRepeatGuard = true;
        Run();
        var counter = new Counter();
        // The source becomes a Counter after binding, so "Hit" must be found on the new type;
        // model.calls staying empty shows the old target is not called.
        model.target.value = counter;
        button.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, counter.hits);
        Assert.Empty(model.calls);
        Assert.Empty(errors);
    }

    [Theory]
    [InlineData(TwoWayBinding.InitializeMode.UpdateBinding)]
    [InlineData(TwoWayBinding.InitializeMode.SetSource)]
    public void ToggleBindsBothWays(TwoWayBinding.InitializeMode mode)
    {
        Scene();
        var binding = Add<ToggleBinding>("on");
        binding.initializeMode = mode;
        var toggle = binding.GetComponent<Toggle>();
        // The toggle is on before Run. With UpdateBinding the model's false wins and turns the
        // toggle off; with SetSource the toggle's true is written to model.on.
        toggle.isOn = true;
        Run();
        Assert.Equal(mode == TwoWayBinding.InitializeMode.SetSource, model.on.value);
        Assert.Equal(model.on.value, toggle.isOn);
        toggle.isOn = !toggle.isOn;
        Assert.Equal(toggle.isOn, model.on.value);
        model.on.value = !model.on.value;
        Assert.Equal(model.on.value, toggle.isOn);
        Assert.Empty(errors);
    }

    [Fact]
    public void ToggleEventModeCallsMethod()
    {
        Scene();
        var binding = Add<ToggleBinding>(null);
        // In Event mode no member is bound, and each change of isOn calls Toggled with the new
        // value.
        binding.mode = ToggleBinding.Mode.Event;
        binding.methodBinding.methodName = "Toggled";
        Run();
        binding.GetComponent<Toggle>().isOn = true;
        binding.GetComponent<Toggle>().isOn = false;
        Assert.Equal(new object[] { true, false }, model.calls);
        Assert.Empty(errors);
    }

    [Fact]
    public void SliderBindsFloatAndInt()
    {
        Scene();
        var ratio = Add<SliderBinding>("ratio").GetComponent<Slider>();
        var countBinding = Add<SliderBinding>("count");
        // SetSource makes the slider's 8 overwrite the model's 3 at start.
        countBinding.initializeMode = TwoWayBinding.InitializeMode.SetSource;
        var count = countBinding.GetComponent<Slider>();
        // maxValue and wholeNumbers are set before value because the slider clamps at once: with
        // the default maximum of 1, the 8 would become 1.
        count.maxValue = 10;
        count.wholeNumbers = true;
        count.value = 8;
        Run();
        Assert.Equal(0.25f, ratio.value);
        Assert.Equal(8f, count.value);
        Assert.Equal(8, model.count.value);
        ratio.value = 0.5f;
        count.value = 7;
        Assert.Equal(0.5f, model.ratio.value);
        Assert.Equal(7, model.count.value);
        // The model's int 2 comes back to the slider as 2f, just as the slider's 7 went into the
        // int member as 7.
        model.count.value = 2;
        Assert.Equal(2f, count.value);
        Assert.Empty(errors);
    }

    [Fact]
    public void InputFieldWritesBackWhenEditingEnds()
    {
        Scene();
        model.title.value = null;
        var count = Add<InputFieldBinding>("count").GetComponent<InputField>();
        var ratio = Add<InputFieldBinding>("ratio").GetComponent<InputField>();
        var title = Add<InputFieldBinding>("title").GetComponent<InputField>();
        Run();
        Assert.Equal("3", count.text);
        Edit(count, "12");
        Edit(ratio, "1.5");
        Edit(title, "New");
        Assert.Equal(12, model.count.value);
        Assert.Equal(1.5f, model.ratio.value);
        Assert.Equal("New", model.title.value);
        Assert.Empty(errors);
        // Text that does not parse as an int leaves the model at 12 and logs exactly one error.
        Edit(count, "x");
        Assert.Equal(12, model.count.value);
        Assert.Single(errors);
    }

    /// <summary>
    /// Sets the text and then fires onEndEdit, because the bindings write to the model only when
    /// editing ends.
    /// </summary>
    static void Edit(InputField field, string text)
    {
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    [Fact]
    public void DropdownBindsEnumIntAndObjects()
    {
        Scene();
        var kind = Add<DropdownBinding>("kind").GetComponent<Dropdown>();
        var count = Add<DropdownBinding>("count").GetComponent<Dropdown>();
        foreach (var d in new[] { kind, count })
            foreach (var name in Enum.GetNames(typeof(Kind)))
                d.options.Add(new Dropdown.OptionData(name));
        var x = new Item { name = "x" };
        var y = new Item { name = "y" };
        // Four items: x, skip (dropped by the Model filter), y, and null (shown as
        // captionForNull), giving the options x, y, none.
        model.items.Add(x); model.items.Add(new Item { name = "skip" }); model.items.Add(y); model.items.Add(null);
        model.item.value = y;
        var obj = Add<DropdownBinding>("item");
        obj.filterContainer = model;
        obj.captionForNull = "none";
        // The object dropdown gets its item list from a BindingSource on the same object, which
        // reads model.items.
        var source = obj.gameObject.AddComponent<BindingSource>();
        source.dataContext = new ReferenceContext { targetContext = model };
        source.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "items" });
        var objects = obj.GetComponent<Dropdown>();
        Run();

        Assert.Equal(1, kind.value);
        // count starts at 3, but only indices 0 to 2 exist, so the dropdown's clamp makes it 2.
        Assert.Equal(2, count.value);
        Assert.Equal(new[] { "x", "y", "none" }, objects.options.ConvertAll(o => o.text));
        // y is the second option shown, so its index is 1.
        Assert.Equal(1, objects.value);
        kind.value = 2;
        count.value = 0;
        objects.value = 0;
        Assert.Equal(Kind.C, model.kind.value);
        Assert.Equal(0, model.count.value);
        Assert.Same(x, model.item.value);
        model.kind.value = Kind.A;
        objects.value = 1;
        Assert.Same(y, model.item.value);
        model.item.value = x;
        // The earlier change of model.kind to A has moved the kind dropdown to 0 without running
        // any frames.
        Assert.Equal(0, kind.value);
        Assert.Equal(0, objects.value);
        Assert.Empty(errors);
    }

    [Fact]
    public void DropdownObjectModeWithoutBindingSourceOnlyLogs()
    {
        Scene();
        model.item.value = new Item { name = "x" };
        // There is no BindingSource beside the binding, so object mode has no item list; changing
        // the item is expected only to log errors, each naming the missing FSMBindingSource.
        Add<DropdownBinding>("item");
        Run();
        model.item.value = new Item { name = "y" };
        Assert.NotEmpty(errors);
        Assert.All(errors, e => Assert.Contains("requires an FSMBindingSource", e));
    }
}
