/*
 * Tests list bindings that fill a ListBox or existing children from a collection on a model. Each
 * test gets an inactive root with a Model. Box adds a list child bound to a model member, with a
 * Content transform and an inactive template whose label reads each item's name. Shown lists
 * visible children by label text, or by object name when there is no label, so header and trailer
 * clones appear by name. Tests activate the root and run frames before reading what was built.
 */
using System.Collections.Generic;
using System.Linq;
using RenraTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ListBoxTests : SceneTest
{
    public enum Size { S, M, L }
    public class Entry { public Bindable<string> name; public Entry(string n) { name = new Bindable<string>(n); } }
    public class Special : Entry { public Bindable<Size> size = new Bindable<Size>(Size.M); public Special(string n) : base(n) { } }
    public class Fancy : Special { public Fancy(string n) : base(n) { } }
    /// <summary>
    /// Page node data whose rows start with one Special named p.
    /// </summary>
    public class PageData : PSData { public Bindable<List<Special>> rows = new Bindable<List<Special>>(new List<Special> { new Special("p") }); }

    public class Model : MonoBehaviour
    {
        public BindableList<Entry> items = new BindableList<Entry>();
        public Bindable<int> count = new Bindable<int>(3);
        /// <summary>
        /// Holds the helper that drives an infinite list; assigning a new helper restarts the list.
        /// </summary>
        public Bindable<InfiniteListBoxBindingHelper<Entry>> pages = new Bindable<InfiniteListBoxBindingHelper<Entry>>();
        public List<Entry> picked = new List<Entry>();
        public void Pick(Entry e) { picked.Add(e); }
    }

    /// <summary>
    /// Filter that drops entries named x.
    /// </summary>
    public class NoX : MonoBehaviour, ListBoxBinding.IFilter
    {
        public bool ShouldInclude(object item, System.Collections.IEnumerable list) { return ((Entry)item).name.value != "x"; }
    }

    Model model;
    GameObject root;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test has its own root and model.
    /// </summary>
    public ListBoxTests()
    {
        root = new GameObject("Scene");
        root.SetActive(false);
        model = root.AddComponent<Model>();
    }

    /// <summary>An inactive item template whose label shows the item's name.</summary>
    static GameObject Item(string name, GameObject parent)
    {
        // The ListBoxItem component marks the object as an item, and the label's steps read that
        // item and then its name member.
        var item = Child(name, parent, typeof(ListBoxItem));
        var label = Child("Label", item).AddComponent<TextBinding>();
        label.dataContext = new ListBoxItemDataContext();
        label.bindingSteps.Add(new ListBoxItemBindingStep());
        label.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "name" });
        // Left inactive so that it serves as a template or is activated by the test.
        item.SetActive(false);
        return item;
    }

    /// <summary>A dropdown in the item bound two-way to the item's size.</summary>
    static Dropdown Drop(GameObject item)
    {
        var go = Child("Size", item, typeof(Dropdown));
        // The options follow the enum order, so the dropdown index equals the Size value: S 0, M
        // 1, L 2.
        go.GetComponent<Dropdown>().options = new[] { "S", "M", "L" }.Select(s => new Dropdown.OptionData(s)).ToList();
        var binding = go.AddComponent<DropdownBinding>();
        binding.dataContext = new ListBoxItemDataContext();
        binding.bindingSteps.Add(new ListBoxItemBindingStep());
        binding.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "size" });
        return go.GetComponent<Dropdown>();
    }

    /// <summary>A list box under the root, its binding reading the model's member.</summary>
    T Box<T>(string member) where T : DataBindingBase
    {
        var list = Child("List", root);
        var binding = Bind<T>(list, model, member);
        var box = list.GetComponent<ListBox>();
        box.content = Child("Content", list).transform;
        box.template = Item("Template", box.content.gameObject).transform;
        return binding;
    }

    static string[] Shown(ListBox box) =>
        Enumerable.Range(0, box.content.childCount).Select(i => box.content.GetChild(i)).Where(t => t.gameObject.activeSelf)
            .Select(t => t.GetComponentInChildren<Text>() is Text text ? text.text : t.name).ToArray();

    [Fact]
    public void ListBoxShowsOneItemPerEntryAndRebuildsOnChange()
    {
        model.items.Add(new Entry("a"));
        // The null entry gets no visible item.
        model.items.Add(null);
        model.items.Add(new Entry("b"));
        var binding = Box<ListBoxBinding>("items");
        var box = binding.GetComponent<ListBox>();
        box.header = Child("Header", box.content.gameObject).transform;
        box.header.gameObject.SetActive(false);
        // The header shows while fewer than three non-null items remain: a and b make 2 < 3, but
        // after c is added 3 does not.
        binding.showHeaderIfItemCountLessThan = 3;
        root.SetActive(true);
        Frames(2);
        Assert.Equal(new[] { "Header(Clone)", "a", "b" }, Shown(box));

        // The changed name reaches the label on the next frame.
        model.items[0].name.value = "A";
        Frames(1);
        Assert.Equal(new[] { "Header(Clone)", "A", "b" }, Shown(box));

        model.items.Add(new Entry("c"));
        Frames(1);
        Assert.Equal(new[] { "A", "b", "c" }, Shown(box));
        // The five children are the template, the original header and the three items; the header
        // clone is gone and the null entry has no child.
        Assert.Equal(5, box.content.childCount);
        Assert.Empty(errors);
    }

    [Fact]
    public void ButtonInItemCallsModelWithItemData()
    {
        model.items.Add(new Entry("a"));
        model.items.Add(new Entry("b"));
        // The first entry appears twice in the list.
        model.items.Add(model.items[0]);
        var box = Box<ListBoxBinding>("items").GetComponent<ListBox>();
        Bind<ButtonBinding>(Child("Pick", box.template.gameObject), model, null).methodBinding.methodName = "Pick";
        root.SetActive(true);
        Frames(2);
        // dataToTransformDict maps each entry to its item, so clicking in b's item passes b to
        // Pick.
        box.dataToTransformDict[model.items[1]].GetComponentInChildren<Button>().onClick.Invoke();
        Assert.Equal(new[] { model.items[1] }, model.picked);
        Assert.Empty(errors);
    }

    [Fact]
    public void GenericListFillsExistingChildrenFromStartingIndex()
    {
        model.items.Add(new Entry("a"));
        model.items.Add(null);
        foreach (var n in new[] { "b", "c", "d", "e" }) model.items.Add(new Entry(n));
        // The list becomes a, null, b, b, c, d, e.
        model.items.Insert(3, model.items[2]);
        var list = Child("List", root);
        // Starting at index 1 skips a, and the null is passed over, so the three children show b,
        // b and c.
        Bind<GenericListBinding>(list, model, "items").startingIndex = 1;
        var items = new[] { Item("I0", list), Item("I1", list), Item("I2", list) };
        foreach (var item in items) item.SetActive(true);
        root.SetActive(true);
        Frames(2);
        Assert.Equal(new[] { "b", "b", "c" }, items.Select(i => i.GetComponentInChildren<Text>().text));
        Assert.Empty(errors);
    }

    [Fact]
    public void InfiniteListLoadsPagesUntilAnEmptyOne()
    {
        var asked = new List<int>();
        InfiniteListBox.LoadPageDelegate load = p =>
        {
            asked.Add(p);
            // Pages 0 and 1 hold two entries each; page 2 and every later page are empty.
            return p < 2 ? new List<Entry> { new Entry(p + "a"), new Entry(p + "b") } : new List<Entry>();
        };
        model.pages.value = new InfiniteListBoxBindingHelper<Entry>(load);
        var box = Box<InfiniteListBoxBinding>("pages").GetComponent<InfiniteListBox>();
        root.SetActive(true);
        Frames(2);
        Assert.Equal(new[] { "0a", "0b" }, Shown(box));

        // Three requests ask only for pages 1 and 2, because the empty page 2 ends loading and
        // page 3 is never requested.
        for (int i = 0; i < 3; i++) box.LoadNextPage();
        Frames(2);
        Assert.Equal(new[] { "0a", "0b", "1a", "1b" }, Shown(box));
        Assert.Equal(new[] { 0, 1, 2 }, asked);

        // A new helper starts the list over.
        model.pages.value = new InfiniteListBoxBindingHelper<Entry>(load);
        Frames(2);
        Assert.Equal(new[] { "0a", "0b" }, Shown(box));
        Assert.Empty(errors);
    }

    [Fact]
    public void ItemWithoutDataTakesItsTypeFromTheList()
    {
        // A generic list on a page, read through the page's node data; the second child has no
        // data when its dropdown starts.
        var node = Node("Main", true);
        var data = new PageData();
        node.data = data;
        var fsm = NewFSM("Fsm", node);
        fsm.transform.SetParent(root.transform, false);
        var page = Page(fsm, node);
        page.AddComponent<FSMPage>();
        var list = Child("List", page);
        var generic = list.AddComponent<GenericListBinding>();
        // The context finds the FSMPage; the steps then read the node's data and its rows.
        generic.dataContext = new PageDataContext { pageName = "FSMPage" };
        generic.bindingSteps.Add(new PageNodeDataBindingStep());
        generic.bindingSteps.Add(new MemberReflectionBindingStep { memberName = "rows" });
        var items = new[] { Item("I0", list), Item("I1", list) };
        var drops = items.Select(Drop).ToArray();
        foreach (var item in items) item.SetActive(true);
        // In a list box: the template of a type in typeTemplates, or else the list's element type.
        var binding = Box<ListBoxBinding>("items");
        var infinite = Box<InfiniteListBoxBinding>("pages");
        var special = Item("Special", binding.GetComponent<ListBox>().content.gameObject);
        Drop(special);
        // Special rows use this template instead of the default one.
        binding.typeTemplates[typeof(Special)] = special.transform;
        fsm.gameObject.SetActive(true);
        root.SetActive(true);
        Frames(2);
        // The new rows p (M) and q (L) set the dropdowns to 1 and 2.
        data.rows.value = new List<Special> { data.rows.value[0], new Special("q") { size = new Bindable<Size>(Size.L) } };
        Frames(1);
        Assert.Equal(new[] { 1, 2 }, drops.Select(d => d.value));
        // The binding writes back: index 0 gives Size.S on q.
        drops[1].value = 0;
        Assert.Equal(Size.S, data.rows.value[1].size.value);

        var dropBinding = special.GetComponentInChildren<DropdownBinding>(true);
        dropBinding.InitBinding();
        Assert.Equal(typeof(Size), dropBinding.GetBindingSourceOrType());
        // The default templates resolve name as string from the element type, both for ListBox and
        // for InfiniteListBox.
        var label = binding.GetComponent<ListBox>().template.GetComponentInChildren<TextBinding>(true);
        label.InitBinding();
        Assert.Equal(typeof(string), label.GetBindingSourceOrType());
        label = infinite.GetComponent<ListBox>().template.GetComponentInChildren<TextBinding>(true);
        label.InitBinding();
        Assert.Equal(typeof(string), label.GetBindingSourceOrType());
        Assert.Empty(errors);
    }

    [Fact]
    public void ListBoxTemplatesByExactTypeFilterAndTrailer()
    {
        foreach (var n in new[] { "a", "x", "b" }) model.items.Add(new Entry(n));
        model.items.Add(new Special("s"));
        model.items.Add(new Fancy("f"));
        var binding = Box<ListBoxBinding>("items");
        var box = binding.GetComponent<ListBox>();
        var special = Child("Special", box.content.gameObject, typeof(ListBoxItem));
        special.SetActive(false);
        binding.typeTemplates[typeof(Special)] = special.transform;
        // NoX drops x from the shown items.
        binding.filterContainer = root.AddComponent<NoX>();
        box.header = Child("Header", box.content.gameObject).transform;
        box.trailer = Child("Trailer", box.content.gameObject).transform;
        box.header.gameObject.SetActive(false);
        box.trailer.gameObject.SetActive(false);
        // Four items pass the filter (a, b, s, f), and 4 < 5 shows the trailer.
        binding.showTrailerIfItemCountLessThan = 5;
        root.SetActive(true);
        Frames(2);
        // Special gets its own template, while its subclass Fancy falls back to the default, so
        // only the exact type matches.
        Assert.Equal(new[] { "a", "b", "Special(Clone)", "f", "Trailer(Clone)" }, Shown(box));

        // A new threshold rebuilds the list at once.
        binding.showHeaderIfItemCountLessThan = 5;
        Frames(1);
        Assert.Equal(new[] { "Header(Clone)", "a", "b", "Special(Clone)", "f", "Trailer(Clone)" }, Shown(box));
        Assert.Empty(errors);
    }

    [Fact]
    public void TypeResolutionLogsWrongLayoutAndNonListSource()
    {
        var plain = Child("Plain", root);
        // The item's parent's parent is not a list box, so it logs an error that names the item.
        var lone = Item("Lone", plain);
        Drop(lone);
        lone.SetActive(true);
        var list = Child("List", root);
        // Binding to an int makes the list binding and the item's dropdown each log an error.
        Bind<GenericListBinding>(list, model, "count");
        var item = Item("I0", list);
        Drop(item);
        item.SetActive(true);
        root.SetActive(true);
        Frames(2);
        Assert.Contains(errors, e => e.StartsWith("The parent of the parent of a ListBoxItem must be a ListBox") && e.EndsWith("(Lone)"));
        Assert.Contains(errors, e => e.StartsWith("The parent ListBoxBinding is not bound to a list") && e.EndsWith("(I0)"));
        Assert.Contains(errors, e => e.StartsWith("Only IEnumerable can be bound to a ListBox"));
    }
}
