/*
 * Exercises the state-machine runtime on one tree made by Build: root nodes A, B and P, where A
 * holds A1 and A2 and P holds the parallel containers L and R. Each root node gets a page. Each
 * nested node gets a child object with a set-active binding under its parent's page. Every node
 * gets an event binding that appends its name to entered when it is entered. Shown reads which
 * set-active bindings are visible, so assertions compare visible node names after some frames.
 * Some tests add Animators so that enter or exit animations hold traversals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenraTo;
using UnityEngine;
using Xunit;

public class FSMTests : SceneTest
{
    /// <summary>
    /// Empty subclasses, so that the base behaviours can be added as components in these tests.
    /// </summary>
    public class Bound : FSMBoundScriptBase { }
    public class Attach : FSMNodeBindingAttach
    {
        public string log = "";
        /// <summary>
        /// Appends + on enter and - on exit, so one string records the order of both calls; neither
        /// call waits, since each yields break at once.
        /// </summary>
        public override IEnumerator OnEnter(bool noAnimations) { log += "+"; yield break; }
        public override IEnumerator OnExit(bool noAnimations) { log += "-"; yield break; }
    }
    public class Hierarchy : FSMHierarchy { }
    /// <summary>
    /// Exposes fsmHierarchy as h, so a test can check which hierarchy the page was given.
    /// </summary>
    public class Page : FSMPage<Hierarchy> { public Hierarchy h => fsmHierarchy; }
    public class Model : MonoBehaviour { public Bindable<bool> on = new Bindable<bool>(false); }

    // Root: A (default; A1 default, A2), B, P (parallel: L1 default, L2 | R1 default, R2).
    FSMNode a, a1, a2, b, p, l1, l2, r1, r2;
    FSM fsm;
    /// <summary>
    /// Page objects of the root nodes, keyed by node name; the binding objects of nested nodes hang
    /// under their parent's entry.
    /// </summary>
    Dictionary<string, GameObject> pages = new Dictionary<string, GameObject>();
    /// <summary>
    /// Names in the order their event bindings raise onEnterEvent; a node entered twice appears
    /// twice.
    /// </summary>
    List<string> entered = new List<string>();

    /// <summary>
    /// Pass false to change nodes or bindings before the FSM object is activated and started.
    /// </summary>
    void Build(bool start = true)
    {
        a1 = Node("A1", true); a2 = Node("A2");
        a = Node("A", true, Container("AC", a1, a2));
        b = Node("B");
        l1 = Node("L1", true); l2 = Node("L2"); r1 = Node("R1", true); r2 = Node("R2");
        p = Node("P", false, Container("L", l1, l2), Container("R", r1, r2));
        fsm = NewFSM("Root", a, b, p);
        foreach (var n in new[] { a, b, p })
            pages[n.name] = Page(fsm, n);
        // Each nested node gets a child under its root's page with a set-active binding, which Obj
        // and Shown later look up.
        foreach (var (n, parent) in new[] { (a1, a), (a2, a), (l1, p), (l2, p), (r1, p), (r2, p) })
            Child(n.name, pages[parent.name]).AddComponent<FSMSetActiveNodeBinding>().source = n;
        // Obj needs every node, root nodes included through their pages, to have a set-active
        // binding, because First throws otherwise.
        foreach (var n in new[] { a, a1, a2, b, p, l1, l2, r1, r2 })
        {
            var ev = Obj(n).AddComponent<FSMEventNodeBinding>();
            ev.source = n;
            ev.onEnterEvent.AddListener(() => entered.Add(n.name));
        }
        // Three frames let start-up enter the defaults, A and then A1.
        if (start) { fsm.gameObject.SetActive(true); Frames(3); }
    }

    /// <summary>
    /// Searches inactive children too, so nodes that are not shown can still be found.
    /// </summary>
    GameObject Obj(FSMNode n) => fsm.GetComponentsInChildren<FSMSetActiveNodeBinding>(true).First(x => x.source == n).gameObject;
    /// <summary>
    /// Joins the sources of visible, non-inverse set-active bindings in hierarchy order. After
    /// start only A and A1 are visible, giving "A,A1". Inverse bindings are skipped because they
    /// are visible while their node is inactive.
    /// </summary>
    string Shown() => string.Join(",", fsm.GetComponentsInChildren<FSMSetActiveNodeBinding>(true).Where(x => x.gameObject.activeSelf && !x.inverse).Select(x => x.source.name));
    /// <summary>
    /// With one frame, blocking animations are still running, which lets a test queue several
    /// traverses.
    /// </summary>
    void Go(FSMNode n, int frames) { n.TraverseHereNonPersistent(fsm); Frames(frames); }

    /// <summary>
    /// The Animator makes the node's animations take frames; the two flags choose whether enter,
    /// exit or both hold the traverse until they finish.
    /// </summary>
    FSMSetActiveNodeBinding Animated(FSMNode n, bool blockEnter, bool blockExit)
    {
        var binding = Obj(n).GetComponent<FSMSetActiveNodeBinding>();
        binding.gameObject.AddComponent<Animator>();
        binding.isBlockingEnter = blockEnter;
        binding.isBlockingExit = blockExit;
        return binding;
    }

    [Fact]
    public void StartEntersDefaultsOfNestedAndParallelContainers()
    {
        Build(false);
        // The default root is swapped before start, so P is entered together with its parallel
        // defaults L1 and R1.
        a.isDefault = false; p.isDefault = true;
        fsm.gameObject.SetActive(true);
        Frames(3);
        Assert.Equal("P,L1,R1", Shown());
        Assert.True(fsm.GetState(r1).isActive);
        Assert.False(fsm.GetState(a).isActive);
        // The entry order across the parallel branches is not asserted, so the names are sorted
        // first.
        Assert.Equal(new[] { "L1", "P", "R1" }, entered.OrderBy(x => x));
        Assert.Empty(errors);
    }

    [Fact]
    public void TraverseToSiblingOtherBranchAndActiveTarget()
    {
        Build();
        Assert.Equal("A,A1", Shown());
        Go(a2, 3);
        Assert.Equal("A,A2", Shown());
        // Going to R2 in another branch exits A and enters P, bringing L's default L1 in beside
        // R2.
        Go(r2, 3);
        Assert.Equal("P,L1,R2", Shown());
        Assert.False(fsm.GetState(a).isActive || fsm.GetState(a2).isActive);
        fsm.GetState(a2).TraverseHereNonPersistentNoAnimations();
        Frames(3);
        Assert.Equal("A,A2", Shown());
        entered.Clear();
        // A traverse to a state that is already active changes nothing and raises no enter events.
        fsm.traverse.TraverseTo(fsm.GetState(a2));
        Frames(3);
        Assert.Equal("A,A2", Shown());
        Assert.Empty(entered);
        // Set inactive and active again while its container still points at it.
        var state = fsm.GetState(a2);
        state.isActive = false;
        state.isActive = true;
        Assert.True(state.isActive);
        Assert.Empty(errors);
    }

    [Fact]
    public void PersistentTraverseAndToggles()
    {
        Build();
        // The persistent traverse keeps R2 as R's entry once P is entered again later, as the
        // check after Go(p) shows.
        r2.TraverseHerePersistent(fsm); Frames(3);
        // MakeDefault gives L the same result for L2 without traversing.
        l2.MakeDefault(fsm);
        Go(a, 3);
        Go(p, 3);
        Assert.Equal("P,L2,R2", Shown());
        // The toggle enters a unless a is active, in which case it enters b: P is active here, so
        // A opens, and the second call goes to B.
        a.ToggleStateNonPersistent(fsm, b); Frames(3);
        Assert.Equal("A,A1", Shown());
        a.ToggleStateNonPersistent(fsm, b); Frames(3);
        Assert.Equal("B", Shown());
        // From B, A1 is entered first; toggling again moves to A2, and being persistent it also
        // makes A2 the default.
        a1.ToggleStatePersistent(fsm, a2); Frames(3);
        Assert.Equal("A,A1", Shown());
        a1.ToggleStatePersistent(fsm, a2); Frames(3);
        Assert.Equal("A,A2", Shown());
        Assert.True(fsm.GetState(a2).isDefault);
        Assert.False(fsm.GetState(a1).isDefault);
        Assert.Empty(errors);
    }

    [Fact]
    public void FallbackGoesToMostRecentHistoryEntry()
    {
        Build();
        // Only B and A2 record visits in history.
        b.saveToHistory = a2.saveToHistory = true;
        // With no history yet, fallback leaves the start state A,A1 as it was.
        fsm.Fallback(); Frames(3);
        Assert.Equal("A,A1", Shown());
        Go(a2, 3);
        Go(b, 3);
        Go(r2, 3);
        // History holds A2 and then B, and R2 is not saved, so fallback goes to the latest entry,
        // B.
        fsm.FallBackVoid(); Frames(3);
        Assert.Equal("B", Shown());
        Go(l2, 3);
        // L2 is not saved either, so fallback lands on B again.
        fsm.Fallback(); Frames(3);
        Assert.Equal("B", Shown());
        Assert.Empty(errors);
    }

    [Fact]
    public void PathsHashesReferencesAndPages()
    {
        Build(false);
        var page = pages["B"].AddComponent<Page>();
        fsm.generatedHierarchy = ScriptableObject.CreateInstance<Hierarchy>();
        var wrong = Child("Wrong", pages["B"]);
        wrong.SetActive(false);
        wrong.AddComponent<Page>();
        fsm.gameObject.SetActive(true);
        Frames(3);
        // The expected paths leave A's single container out of A.A1 but keep the parallel
        // container R in P.R.R2.
        Assert.Equal("A.A1", FSM.GeneratePathTo(a1));
        Assert.Equal("P.R.R2", FSM.GeneratePathTo(r2));
        Assert.Equal("My_Big_Page", FSM.PurifyName("My Big Page"));
        int hash = fsm.GetPSHash();
        r2.name = "R3";
        // The arguments are evaluated left to right, so the old hash is compared and the new one
        // is stored for the next check.
        Assert.NotEqual(hash, hash = fsm.GetPSHash());
        fsm.gameObject.name = "Other";
        Assert.NotEqual(hash, fsm.GetPSHash());
        Assert.True(r2.IsNodeChildOf(p));
        // A node is never its own child, and only nodes under p count as p's children.
        Assert.False(r2.IsNodeChildOf(a) || a.IsNodeChildOf(a) || a.IsNodeChildOf(p));
        Assert.Same(fsm.GetState(b), new FSMNodeReference { node = b, fsm = fsm }.state);
        // Without an fsm the reference resolves to no state.
        Assert.Null(new FSMNodeReference { node = b }.state);

        Go(b, 3);
        // Entering B gives the page its node and the FSM's generated hierarchy.
        Assert.Same(b, page.node);
        Assert.Same(fsm.generatedHierarchy, page.h);
        // A plain FSMHierarchy does not match Page's Hierarchy type. When the wrong page activates
        // it logs one mismatch error and gets no hierarchy.
        fsm.generatedHierarchy = ScriptableObject.CreateInstance<FSMHierarchy>();
        wrong.SetActive(true);
        Assert.Null(wrong.GetComponent<Page>().h);
        Assert.Single(errors, e => e.Contains("does not match"));
        // A page outside any FSM only logs a warning.
        new GameObject("Lone").AddComponent<Page>();
        Assert.Single(warnings, w => w.Contains("without an FSM"));
    }

    [Fact]
    public void PrefabRegistersAndDropsItsBindings()
    {
        Build();
        var model = fsm.gameObject.AddComponent<Model>();
        var prefab = new GameObject("Item");
        // The prefab stays inactive so that its copy's bindings act only once the instance is
        // activated under page A.
        prefab.SetActive(false);
        prefab.AddComponent<FSMPrefab>();
        Child("Sub", prefab).AddComponent<FSMSetActiveNodeBinding>().source = a2;
        prefab.AddComponent<FSMEventNodeBinding>().source = b;
        // The bound script is enabled only while its source A is active, as the checks below show.
        prefab.AddComponent<Bound>().source = a;
        var flag = Child("Flag", prefab);
        flag.SetActive(false);
        Bind<SetActiveBinding>(flag, model, "on");

        var item = Object.Instantiate(prefab, pages["A"].transform);
        int count = 0;
        // The listener is added to the instance before it is activated, so count sees B being
        // entered.
        item.GetComponent<FSMEventNodeBinding>().onEnterEvent.AddListener(() => count++);
        item.SetActive(true);
        Frames(2);
        Assert.True(item.GetComponent<Bound>().enabled);
        var sub = item.transform.Find("Sub").gameObject;
        Assert.False(sub.activeSelf);
        Go(a2, 3);
        Assert.True(sub.activeSelf);
        // The model binding inside the prefab works as well: setting on shows Flag at once, with
        // no frames run.
        model.on.value = true;
        Assert.True(item.transform.Find("Flag").gameObject.activeSelf);
        Go(b, 3);
        Assert.Equal(1, count);
        Assert.False(item.GetComponent<Bound>().enabled);

        Go(a, 3);
        // Once the instance is destroyed, entering B no longer reaches its event binding, so count
        // stays 1.
        Object.Destroy(item);
        Frames(1);
        Go(b, 3);
        Assert.Equal(1, count);
        Assert.Empty(errors);
    }

    [Fact]
    public void NodeBindingWithoutNodeOrOfNestedFSMLeavesTheOthersWorking()
    {
        Build(false);
        // A set-active binding without a source logs one null-target error, but the FSM keeps
        // running.
        Child("NoNode", fsm.gameObject).AddComponent<FSMSetActiveNodeBinding>();
        var x = Node("X", true);
        // A nested FSM inside page B: the outer traverses still work, and the inner default page
        // shows once B opens.
        var inner = NewFSM("Inner", x, Node("Y"));
        inner.transform.SetParent(pages["B"].transform, false);
        inner.gameObject.SetActive(true);
        var innerPage = Page(inner, x);
        fsm.gameObject.SetActive(true);
        Frames(3);
        Assert.True(pages["A"].activeSelf);
        Assert.False(pages["B"].activeSelf || pages["P"].activeSelf);
        Go(b, 3);
        Assert.True(pages["B"].activeSelf && innerPage.activeSelf);
        Assert.False(pages["A"].activeSelf);
        Assert.Single(errors, e => e.StartsWith("UI Binding target cannot be null"));
    }

    [Fact]
    public void TraverseCoroutineEndsWhenItsTraverseIsDone()
    {
        Build(false);
        // B's enter blocks, so the later traverse to A2 waits until B's enter animation is done.
        Animated(b, true, false);
        fsm.gameObject.SetActive(true);
        Frames(3);
        Go(b, 1);
        var done = new List<int>();
        IEnumerator Wait(int id)
        {
            // Yielding the traverse object makes each coroutine wait until that traverse is done.
            yield return fsm.traverse.TraverseTo(fsm.GetState(a2));
            done.Add(id);
        }
        fsm.StartCoroutine(Wait(1));
        fsm.StartCoroutine(Wait(2));
        Frames(5);
        // Five frames in, B's animation is still blocking, so neither waiter has finished.
        Assert.Empty(done);
        Frames(100);
        Assert.Equal("A,A2", Shown());
        // Both waiters finish on the same traverse, in the order they were started.
        Assert.Equal(new[] { 1, 2 }, done);
        Assert.Empty(errors);
    }

    [Fact]
    public void EditorHelpers()
    {
        Build(false);
        fsm.InitializeFSM();
        // Only the target and its ancestors are shown: P and R2, without L1.
        fsm.SetActiveInEditor(r2);
        Assert.Equal("P,R2", Shown());
        r2.MakeDefaultInEditor();
        Assert.True(r2.isDefault);
        Assert.False(r1.isDefault);
        var obj = Child("FSM_Shop", fsm.gameObject);
        b.InitializeBinding(obj, fsm);
        // A second call adds no second binding. An FSM_ prefix is stripped from the object name
        // given to the node, and a plain name is copied whole.
        b.InitializeBinding(obj, fsm);
        Assert.Same(b, obj.GetComponent<FSMSetActiveNodeBinding>().source);
        Assert.Single(obj.GetComponents<FSMSetActiveNodeBinding>());
        Assert.Equal("Shop", b.name);
        b.InitializeBinding(Child("Plain", fsm.gameObject), fsm);
        Assert.Equal("Plain", b.name);
    }

    [Fact]
    public void SetActiveBindingAnimatorInverseAndBlocking()
    {
        Build(false);
        // B blocks on both enter and exit; the inverse object for B is visible while B is
        // inactive.
        var bb = Animated(b, true, true);
        var inv = Child("Inverse", fsm.gameObject);
        var ib = inv.AddComponent<FSMSetActiveNodeBinding>();
        ib.source = b; ib.inverse = true;
        var invAnim = inv.AddComponent<Animator>();
        fsm.gameObject.SetActive(true);
        Frames(3);
        Assert.True(inv.activeSelf);

        Go(b, 10);
        // Entering B plays Enter on B's animator and Exit on the inverse one.
        Assert.Equal("Enter", bb.GetComponent<Animator>().currentStateName);
        Assert.Equal("Exit", invAnim.currentStateName);
        // B's exit holds the move to A: B is still shown after 30 and then 90 frames, and A
        // appears only after 30 more.
        Go(a, 30);
        Assert.Equal("B", Shown());
        Frames(60);
        Assert.Equal("Exit", bb.GetComponent<Animator>().currentStateName);
        Assert.Equal("B", Shown());
        Frames(30);
        Assert.Equal("A,A1", Shown());
        Assert.True(inv.activeSelf);

        // The no-animations traverse switches within one frame.
        b.TraverseHereNonPersistentNoAnimations(fsm);
        Frames(1);
        Assert.Equal("B", Shown());
        Assert.False(inv.activeSelf);
        Assert.Equal("Enter", bb.GetComponent<Animator>().currentStateName);
        Assert.Empty(errors);
    }

    [Fact]
    public void QueuedTraversesRunInOrderOnceLocksAreReleased()
    {
        Build(false);
        Animated(a, true, true);
        Animated(b, true, true);
        fsm.gameObject.SetActive(true);
        Frames(3);
        entered.Clear();
        // Each Go runs only one frame, so with A and B blocking, later requests queue behind the
        // running one.
        Go(b, 1);
        Go(a, 1);
        Go(a2, 1);
        Go(p, 1);
        // The repeated request for P does not enter P, L1 or R1 a second time.
        Go(p, 1);
        Assert.Equal("A", Shown());
        Frames(400);
        // The queued traverses run in the order they were requested.
        Assert.Equal(new[] { "B", "A", "A2", "P", "L1", "R1" }, entered);
        Assert.Equal("P,L1,R1", Shown());
        Assert.Empty(errors);
    }

    [Fact]
    public void ParallelContainersLockApartAndExitFlagsPickTheirCase()
    {
        Build(false);
        // R2 blocks on enter; L1 gets an Animator but holds nothing until its flags are set.
        Animated(r2, true, false);
        var lb = Animated(l1, false, false);
        fsm.gameObject.SetActive(true);
        Go(p, 3);
        Go(r2, 5);
        // L2 switches while R2's enter is still running, because containers L and R lock
        // separately.
        Go(l2, 3);
        Assert.Equal("P,L2,R2", Shown());
        // Leaving P waits for R2's enter, and B shows only after 60 more frames.
        Go(b, 10);
        Assert.Equal("P,L2,R2", Shown());
        Frames(60);
        Assert.Equal("B", Shown());

        // Leaving P exits L1 "to parent": only isBlockingExitToParent holds it.
        Go(p, 3);
        lb.isBlockingExit = true;
        Go(b, 5);
        Assert.Equal("B", Shown());
        Go(p, 3);
        lb.isBlockingExitToParent = true;
        Go(b, 30);
        // L1's exit to parent holds P while R1 is already hidden.
        Assert.Equal("P,L1", Shown());
        Frames(40);
        Assert.Equal("B", Shown());
        Go(p, 3);
        // Going to the sibling L2 is an ordinary exit, so isBlockingExit holds L1 for a while.
        Go(l2, 30);
        Assert.Equal("P,L1,R1", Shown());
        Frames(40);
        Assert.Equal("P,L2,R1", Shown());
        Assert.Empty(errors);
    }

    [Fact]
    public void EventsRefreshBoundScriptsAndAttachedBindings()
    {
        Build(false);
        var exits = new List<string>();
        var ev = Obj(a2).GetComponent<FSMEventNodeBinding>();
        ev.onExitEvent.AddListener(() => exits.Add("A2"));
        int refreshed = 0;
        ev.onRefreshEvent.AddListener(() => refreshed++);
        var bound = Obj(a2).AddComponent<Bound>();
        bound.source = a2;
        var attach = Child("Attached", Obj(a2)).AddComponent<Attach>();
        int attachRefreshed = 0;
        attach.onRefreshEvent.AddListener(() => attachRefreshed++);
        fsm.gameObject.SetActive(true);
        Frames(3);
        // The bound script starts disabled because A2 is not active at start.
        Assert.False(bound.enabled);

        a2.TraverseHereNonPersistent(fsm);
        // Refresh events come in later frames, not during the traverse request.
        Assert.Equal(0, refreshed);
        Frames(3);
        Assert.True(bound.enabled);
        Assert.Contains("A2", entered);
        Assert.True(refreshed > 0);
        Assert.True(attachRefreshed > 0);
        Go(b, 3);
        Assert.False(bound.enabled);
        Assert.Equal(new[] { "A2" }, exits);
        // The attached binding saw exactly one enter followed by one exit.
        Assert.Equal("+-", attach.log);
        Assert.Empty(errors);
    }
}
