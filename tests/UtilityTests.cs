/*
 * Tests utility code: A* and BFS over a small string-keyed graph, min and max heaps, PSMath
 * distance and projection helpers, vector and type extensions, material lookup from a raycast hit,
 * HSV colors, small collection helpers and reflection calls. Graph builds nodes lazily from edge
 * tuples, and Route turns a node list into a string of node names, so each expected route can be
 * written as text like "SABG". Near and Same compare floats within 1e-4, so rounding in the math
 * helpers does not fail the asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilityTests : SceneTest
{
    /// <summary>
    /// Each node keeps its outgoing edges in insertion order; BFS visits neighbours in that same
    /// order.
    /// </summary>
    class N { public string name; public List<(N to, float cost)> edges = new List<(N, float)>(); }

    static Dictionary<string, N> Graph(params (string from, string to, float cost)[] edges)
    {
        var nodes = new Dictionary<string, N>();
        // A node is created the first time its name appears, either as a source or as a target.
        N Get(string n) => nodes.TryGetValue(n, out var x) ? x : nodes[n] = new N { name = n };
        foreach (var e in edges) Get(e.from).edges.Add((Get(e.to), e.cost));
        return nodes;
    }

    /// <summary>
    /// A null route (unreachable target) stays null, so tests can assert on it with Assert.Null.
    /// </summary>
    static string Route(List<N> route) => route == null ? null : string.Join("", route.Select(n => n.name));
    static IEnumerable<N> Next(N n) => n.edges.Select(e => e.to);
    /// <summary>
    /// The heuristic is always 0, which makes A* expand nodes in order of path cost like Dijkstra.
    /// The cost of a step is read from the first edge a-&gt;b.
    /// </summary>
    static string AStarRoute(Dictionary<string, N> g, string from, string to) =>
        Route(AStar<N>.ShortestRoute(g[from], g[to], Next, (a, b) => a.edges.First(e => e.to == b).cost, (a, b) => 0));

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

    [Fact]
    public void AStarTakesCheapestRouteEvenWhenFoundLaterAndNullWhenUnreachable()
    {
        // B (queued at 4) and G (at 2.8) get cheaper while queued; the fillers bury B in the heap.
        var g = Graph(("S", "A", 1), ("S", "X", 2.5f), ("S", "Y", 3), ("S", "F", 5), ("S", "H", 5), ("S", "B", 4), ("S", "K", 6),
            ("A", "B", 1), ("A", "G", 1.8f), ("B", "G", 0.5f), ("U", "S", 1));
        // Costs: S-A-B-G is 1+1+0.5 = 2.5, S-A-G is 1+1.8 = 2.8 and S-B-G is 4+0.5 = 4.5, so the
        // cheapest route wins even though it settles G last.
        Assert.Equal("SABG", AStarRoute(g, "S", "G"));
        // U only has an edge out to S, and nothing leads into it, so no route exists.
        Assert.Null(AStarRoute(g, "S", "U"));
    }

    [Fact]
    public void BFSFindsFewestEdgesAndTraversesEachNodeOnceWithItsParent()
    {
        var g = Graph(("S", "A", 1), ("A", "B", 1), ("B", "G", 1), ("S", "C", 1), ("C", "G", 1), ("G", "S", 1), ("X", "S", 1));
        // S-C-G has 2 edges against 3 for S-A-B-G; edge count decides here, and all costs are 1
        // anyway.
        Assert.Equal("SCG", Route(BFS.ShortestRoute(g["S"], g["G"], Next)));
        Assert.Null(BFS.ShortestRoute(g["S"], g["X"], Next));

        var visits = new List<string>();
        BFS.Traverse(g["S"], Next, (n, from) => visits.Add(n.name + "<" + from?.name));
        // A and C come in edge order from S, then B from A and G from C. G->S is skipped because S
        // was already seen, and X is never reached.
        Assert.Equal(new[] { "S<", "A<S", "C<S", "B<A", "G<C" }, visits);
    }

    static List<T> Drain<T>(Heap<T> heap)
    {
        var items = new List<T>();
        while (heap.Count > 0) items.Add(heap.ExtractDominating());
        return items;
    }

    [Fact]
    public void HeapsGiveTheirItemsInOrder()
    {
        // The values include a duplicate 3, which has to come out twice.
        var values = new[] { 5, 3, 9, 1, 7, 3, 8, 2 };
        var min = new MinHeap<int>();
        var max = new MaxHeap<int>();
        foreach (var v in values) { min.Add(v); max.Add(v); }
        Assert.Equal(values.OrderBy(v => v), Drain(min));
        Assert.Equal(values.OrderByDescending(v => v), Drain(max));
        // Building a heap from a sequence must give the same order as adding the items one at a
        // time.
        Assert.Equal(values.OrderBy(v => v), Drain(new MinHeap<int>(values)));
        Assert.Equal(values.OrderByDescending(v => v), Drain(new MaxHeap<int>(values)));
        var reversed = Comparer<int>.Create((a, b) => b.CompareTo(a));
        // A MinHeap with a reversed comparer yields the items largest first.
        Assert.Equal(values.OrderByDescending(v => v), Drain(new MinHeap<int>(values, reversed)));
        // min was emptied by the Drain above, so extracting again throws.
        Assert.Throws<InvalidOperationException>(() => min.ExtractDominating());
        Assert.Throws<ArgumentNullException>(() => new MaxHeap<int>((IEnumerable<int>)null));
    }

    [Fact]
    public void PSMathMeasuresLinesPolylinesArcsAndDiscs()
    {
        Vector3 a = Vector3.zero, b = new Vector3(4, 0, 0);
        // The point projects to x = 6 on a segment of length 2, giving 3. The parameter is
        // measured in segment lengths and is not clamped to 1.
        Assert.Equal(3f, PSMath.PointOnLineParameter(new Vector3(6, 5, 0), a, b * 0.5f), 5);
        // (1,5,0) projects to x = 1 on a segment of length 4, so p = 0.25.
        Near(new Vector3(1, 0, 0), PSMath.ProjectPointLine(new Vector3(1, 5, 0), a, b, out float p));
        Assert.Equal(0.25f, p, 5);
        // A point beyond b is clamped to b, with p = 1, unlike PointOnLineParameter.
        Near(b, PSMath.ProjectPointLine(new Vector3(9, 1, 0), a, b, out p));
        Assert.Equal(1f, p, 5);
        Assert.Equal(5f, PSMath.DistancePointToLine(new Vector3(2, 5, 0), a, b), 4);
        // Inside this scope y is ignored, so (2,5,3) is only z = 3 away from the x-axis. After the
        // scope the full distance is sqrt(25+9) = sqrt(34).
        using (PSMath.IgnoreY)
        {
            Assert.Equal(3f, PSMath.DistancePointToLine(new Vector3(2, 5, 3), a, b), 4);
            Assert.Equal(3f, PSMath.DistancePointToLine(new Vector3(2, 5, 3), a, b, out p), 4);
        }
        Assert.Equal(Mathf.Sqrt(34), PSMath.DistancePointToLine(new Vector3(2, 5, 3), a, b), 4);

        var poly = new[] { a, b, new Vector3(4, 4, 0), new Vector3(0, 4, 0) };
        // The nearest segment runs from b (4,0,0) to (4,4,0) at distance 1, and lastPolyPointIndex
        // gives that segment's starting index.
        Assert.Equal(1f, PSMath.DistancePointToPolyLine(new Vector3(5, 1, 0), poly), 4);
        Assert.Equal(1, PSMath.lastPolyPointIndex);
        // (2,6,0) is nearest to the top segment from (4,4,0) to (0,4,0), at (2,4,0), and that
        // segment starts at index 2.
        Near(new Vector3(2, 4, 0), PSMath.ClosestPointToPolyLine(new Vector3(2, 6, 0), poly));
        Assert.Equal(2, PSMath.lastPolyPointIndex);

        // A quarter arc turning x towards -z about up, radius 1.
        Vector3 up = Vector3.up, x = new Vector3(1, 0, 0);
        // The arc ends at (0,0,-1), so a point at z = -3 lies 2 away from it.
        Assert.Equal(2f, PSMath.DistancePointToArc(new Vector3(0, 0, -3), a, up, x, 90, 1), 4);
        // (-3,0,0) lies outside the arc's sweep. The arc's end (0,0,-1) is sqrt(9+1) = sqrt(10)
        // away, nearer than the start (1,0,0) at 4.
        Assert.Equal(Mathf.Sqrt(10), PSMath.DistancePointToArc(new Vector3(-3, 0, 0), a, up, x, 90, 1), 4);
        Near(new Vector3(0, 0, -1), PSMath.ClosestPointToArc(new Vector3(0, 0, -3), a, up, x, 90, 1));
        // A disc facing up starts its rim at -z.
        Assert.Equal(3f, PSMath.DistancePointToDisc(new Vector3(0, 0, -5), a, up, 2), 4);
        Near(new Vector3(0, 0, -2), PSMath.ClosestPointToDisc(new Vector3(0, 0, -5), a, up, 2));
        // The disc faces +z, so (-5,0,0) lies in its plane, 3 past the rim at radius 2.
        Assert.Equal(3f, PSMath.DistancePointToDisc(new Vector3(-5, 0, 0), a, new Vector3(0, 0, 1), 2), 4);
    }

    [Fact]
    public void ExtensionsScaleClampHashNameAndPrint()
    {
        Assert.Equal(new Vector2(3, 8), new Vector2(1, 2).Scaled(3, 4));
        Assert.Equal(new Vector2(3, 8), new Vector2(1, 2).Scaled(new Vector2(3, 4)));
        Assert.Equal(new Vector3(3, 8, -5), new Vector3(1, 2, 5).Scaled(3, 4, -1));
        Assert.Equal(new Vector3(3, 8, -5), new Vector3(1, 2, 5).Scaled(new Vector3(3, 4, -1)));
        // The rect's position and size are both multiplied: (2,4,10,20) times 0.5 gives
        // (1,2,5,10).
        Assert.Equal(new Rect(1, 2, 5, 10), new Rect(2, 4, 10, 20).Scaled(0.5f));
        Assert.Equal(new Vector2(0, 5), new Vector2(-1, 9).Clamp(Vector2.zero, new Vector2(5, 5)));
        Assert.Equal(new Vector3(0, 5, 2), new Vector3(-1, 9, 2).Clamp(Vector3.zero, new Vector3(5, 5, 5)));
        Assert.Equal(35, 1.CombineHash(2));
        Assert.Equal("Int32", typeof(int).GetFullName());
        // Types are named by their short names, with generic arguments written in angle brackets.
        Assert.Equal("Dictionary<String, List<Int32>>", typeof(Dictionary<string, List<int>>).GetFullName());
        new Vector3(1, 2, -3).print("pos");
        // The print output is caught by SceneTest's log hook: the label, then the components in
        // braces.
        Assert.Equal(new[] { "pos {1 2 -3}" }, logs);
    }

    [Fact]
    public void RaycastFindsSubmeshAndMaterialOfHitTriangle()
    {
        var go = new GameObject("Mesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(Collider));
        var mesh = new Mesh();
        mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
        // Submesh 0 holds triangle 0, and submesh 1 holds triangles 1 and 2, six indices in all.
        mesh.SetTriangles(new[] { 1, 2, 3, 2, 3, 4 }, 1);
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        Material m0 = new Material(), m1 = new Material();
        go.GetComponent<Renderer>().materials = new[] { m0, m1 };
        var hit = new RaycastHit { collider = go.GetComponent<Collider>(), triangleIndex = 2 };
        // Triangle 2 falls in submesh 1, so material m1 is used.
        Assert.Equal(1, PSRaycast.GetMaterialIndexFromHit(hit));
        Assert.Same(m1, PSRaycast.GetMaterialFromHit(hit));
        hit.triangleIndex = 0;
        Assert.Equal(0, PSRaycast.GetMaterialIndexFromHit(hit));
        Assert.Same(m0, PSRaycast.GetMaterialFromHit(hit));
        // A box or sphere collider on the same object hits no triangle.
        hit.triangleIndex = -1;
        Assert.Equal(-1, PSRaycast.GetMaterialIndexFromHit(hit));
        Assert.Null(PSRaycast.GetMaterialFromHit(hit));

        go.GetComponent<MeshFilter>().sharedMesh = null;
        // Without a mesh no submesh can be found, so the index is -1 and the material null.
        Assert.Equal(-1, PSRaycast.GetMaterialIndexFromHit(hit));
        Assert.Null(PSRaycast.GetMaterialFromHit(hit));
        hit.collider = new GameObject("Plain", typeof(Collider)).GetComponent<Collider>();
        Assert.Equal(-1, PSRaycast.GetMaterialIndexFromHit(hit));
        Assert.Null(PSRaycast.GetMaterialFromHit(hit));
    }

    /// <summary>
    /// Lists are compared element by element with a 1e-4 tolerance.
    /// </summary>
    static void Same(float[] expected, params float[] actual) => Assert.Equal(expected, actual, (x, y) => Mathf.Abs(x - y) < 1e-4f);
    static void Rgb(float r, float g, float b, ColorHSV c) => Same(new[] { r, g, b }, c.r, c.g, c.b);
    static void Hsv(float h, float s, float v, ColorHSV c) => Same(new[] { h, s, v }, c.h, c.s, c.v);

    [Fact]
    public void ColorHSVConvertsEachSideFromTheOther()
    {
        // Pure orange: max 1 and min 0 give s 1 and v 1, and a hue of 30 degrees, which is 1/12.
        Hsv(1 / 12f, 1, 1, ColorHSV.FromRGB(1, 0.5f, 0));
        // Max 0.8 and min 0.4 give v 0.8 and s 0.5; equal green and blue make the hue cyan, 0.5.
        Hsv(0.5f, 0.5f, 0.8f, ColorHSV.FromRGB(0.4f, 0.8f, 0.8f));
        Hsv(0, 0, 0, ColorHSV.FromRGB(0, 0, 0));
        Rgb(1, 0.5f, 0, ColorHSV.FromHSV(1 / 12f, 1, 1));
        Rgb(0.4f, 0.8f, 0.8f, ColorHSV.FromHSV(0.5f, 0.5f, 0.8f));
        Rgb(1, 0, 0.5f, ColorHSV.FromHSV(11 / 12f, 1, 1));
        // A hue of 1 wraps round to red, the same as 0.
        Rgb(1, 0, 0, ColorHSV.FromHSV(1, 1, 1));
        // With s 0 the hue has no effect and the result is gray at v.
        Rgb(0.3f, 0.3f, 0.3f, ColorHSV.FromHSV(0.7f, 0, 0.3f));

        var c = ColorHSV.FromRGB(1, 0, 0);
        // Setting h on red recomputes the RGB side: hue 2/3 is blue.
        c.h = 2 / 3f;
        Rgb(0, 0, 1, c);
        c.g = 2;
        // Green is set to 2, yet the expected v is 1, so the stored channel is held at 1 and the
        // color reads as cyan.
        Hsv(0.5f, 1, 1, c);
        c.v = 0.5f;
        c.r = 7;
        // Halving v gives (0, 0.5, 0.5). Setting r to 7 then gives (1, 0.5, 0.5), so r too is held
        // at 1.
        Rgb(1, 0.5f, 0.5f, c);

        Color color = ColorHSV.FromHSV(1 / 3f, 1, 1);
        // The conversion to Color gives alpha 1.
        Assert.Equal(new Color(0, 1, 0, 1), color);
        ColorHSV back = new Color(0, 0, 1, 0.5f);
        // Only hue, saturation and value are checked; the 0.5 alpha plays no part.
        Hsv(2 / 3f, 1, 1, back);
    }

    class Hidden
    {
        public int field = 1;
        public string Prop { get; set; } = "p";
        int Twice(int x) => x * 2;
        void Set(int x) { field = x; }
        static string Greet(string name) => "hi " + name;
        static void Reset(Hidden h) { h.field = 0; }
    }

    [Fact]
    public void SmallHelpersWorkAsCallersUseThem()
    {
        var md = new MultiDictionary<string, int>();
        md.Add("a", 1); md.Add("a", 2); md.Add("a", 1); md.Add("b", 3);
        // Values keep their insertion order, duplicates included.
        Assert.Equal(new[] { 1, 2, 1 }, md["a"]);
        // A key that was never added gives an empty list, not an exception.
        Assert.Empty(md["c"]);
        Assert.True(md.Remove("a", 1));
        // Remove takes out only the first matching value.
        Assert.Equal(new[] { 2, 1 }, md["a"]);
        Assert.False(md.Remove("c", 1));
        Assert.True(md.RemoveAllWithKey("b"));
        Assert.Empty(md["b"]);

        var words = new[] { "ccc", "b", "dd", "e" };
        // "b" and "e" tie at length 1, and the first one found is kept.
        Assert.Equal("b", PSHelper.GetWithSmallestValue(words, w => w.Length, out float best));
        Assert.Equal(1f, best);
        Assert.Equal("ccc", PSHelper.GetWithBiggestValue(words, w => w.Length));
        Assert.Equal("b", PSHelper.GetWithBiggestValue(words, w => -w.Length));
        Assert.Null(PSHelper.GetWithSmallestValue(new string[0], w => 0, out best));
        // With no items the result is null and best stays at float.MaxValue.
        Assert.Equal(float.MaxValue, best);

        Assert.Equal(3, new[] { 3, 4 }.PSFirst());
        Assert.Equal(3, new[] { 3, 4 }.PSFirstOrDefault());
        Assert.Null(new string[0].PSFirstOrDefault());
        // A fixed seed makes the shuffle the same on every run, so the NotEqual check cannot fail
        // by chance.
        UnityEngine.Random.InitState(7);
        var list = Enumerable.Range(0, 50).ToList();
        list.Shuffle();
        Assert.NotEqual(Enumerable.Range(0, 50), list);
        Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(i => i));

        var shared = new GenericContainer<int>();
        var holders = new[] { shared, shared };
        holders[0].item = 5;
        // This holds only if GenericContainer is a reference type, since a struct would be copied
        // into each array slot.
        Assert.Equal(5, holders[1].item);

        Assert.Equal("01:15", DateTimeExtensions.ToString(TimeSpan.FromSeconds(75), "mm:ss"));
        // A negative span is shown with a leading minus followed by its magnitude.
        Assert.Equal("-01:15", DateTimeExtensions.ToString(TimeSpan.FromSeconds(-75), "mm:ss"));
        Assert.Empty(PSEncoding.utf8WithoutBom.GetPreamble());
    }

    [Fact]
    public void ReflectionCallsHiddenMethodsAndFindsMembers()
    {
        var h = new Hidden();
        // Twice is private, so it is found and called by name.
        Assert.Equal(6, PSReflection.CallInstanceMethod<int>(h, "Twice", 3));
        PSReflection.CallInstanceMethod(h, "Set", 9);
        Assert.Equal(9, h.field);
        Assert.Equal("hi bo", PSReflection.CallStaticMethod<Hidden, string>("Greet", "bo"));
        PSReflection.CallStaticMethod<Hidden>("Reset", h);
        Assert.Equal(0, h.field);

        // The returned member can set and get a value on an instance of Hidden.
        var field = typeof(Hidden).GetPSMember("field");
        field.SetValue(h, 4);
        Assert.Equal(4, field.GetValue(h));
        var prop = typeof(Hidden).GetPSMember("Prop");
        prop.SetValue(h, "q");
        Assert.Equal("q", h.Prop);
        Assert.Null(typeof(Hidden).GetPSMember("Missing"));
        var names = typeof(Hidden).GetPSMembers().Select(m => m.Name).ToList();
        // The property comes before the field in the listed members.
        Assert.Equal("Prop", names[0]);
        Assert.Contains("field", names);
    }
}
