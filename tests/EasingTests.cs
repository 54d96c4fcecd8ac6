/*
 * Runs PSEaser components through FSM page transitions and checks the panel's pose after set
 * numbers of frames. Scene builds an FSM with a default Menu node and an Options node, each with a
 * page, and places a RectTransform panel at (10, 20) with a PSEaser on the Options page. Each test
 * then adds eases, calls Start to activate the FSM, and traverses between the nodes. Linear makes
 * every ease linear and 0.2 s long, unless a test changes it, so the asserted values five frames
 * after a traverse are the halfway pose.
 */
using DG.Tweening;
using RenraTo;
using UnityEngine;
using Xunit;

public class EasingTests : SceneTest
{
    /// <summary>
    /// Scene sets these, and the tests and the X, Angle, Scale and Alpha helpers read them; every
    /// test calls Scene first.
    /// </summary>
    FSMNode menu, options;
    FSM fsm;
    GameObject menuPage, page, panel;
    PSEaser easer;

    /// <summary>Menu (default) and Options; the Options page holds a panel at (10, 20) with an easer.</summary>
    PSEaser Scene(bool blocking = false)
    {
        menu = Node("Menu", true);
        options = Node("Options");
        fsm = NewFSM("Scene", menu, options);
        menuPage = Page(fsm, menu);
        page = Page(fsm, options);
        var binding = page.GetComponent<FSMSetActiveNodeBinding>();
        // blocking makes entering and leaving Options wait for the page's eases before the FSM
        // switches pages.
        binding.isBlockingEnter = binding.isBlockingExit = blocking;
        panel = Child("Panel", page, typeof(RectTransform));
        panel.transform.localPosition = new Vector3(10, 20, 0);
        return easer = panel.AddComponent<PSEaser>();
    }

    static T Linear<T>(T ease, float delay = 0f) where T : PSEaseBase
    {
        ease.easeDuration = 0.2f;
        ease.easeType = Ease.Linear;
        ease.delay = delay;
        return ease;
    }

    /// <summary>
    /// Two frames after activation the default Menu page is shown and Options stays hidden, as the
    /// first test asserts.
    /// </summary>
    void Start()
    {
        fsm.gameObject.SetActive(true);
        Frames(2);
    }

    /// <summary>
    /// Accepts values within 0.01 of the expected one, since eased values part way through are not
    /// exact.
    /// </summary>
    static void Near(float expected, float actual) { Assert.InRange(actual, expected - 0.01f, expected + 0.01f); }

    float X { get { return panel.transform.localPosition.x; } }
    float Angle { get { return panel.transform.localRotation.eulerAngles.z; } }
    float Scale { get { return panel.transform.localScale.x; } }
    float Alpha { get { return panel.GetComponent<CanvasGroup>().alpha; } }

    [Fact]
    public void EnteringRunsEaseInsSideBySide()
    {
        Scene().easeIns.AddRange(new PSEaseBase[] {
            Linear(new PSEasePosition { relativePosition = new Vector2(100, 0) }),
            Linear(new PSEaseRotation { relativeRotation = 90 }),
            Linear(new PSEaseScale { absoluteScale = new Vector3(2, 2, 2) }),
            Linear(new PSEaseAlpha { inAlpha = 0.8f, outAlpha = 0.2f }) });
        // At the halfway point InQuad gives 0.5 squared, which is 0.25, so alpha is 0.2 + 0.6 ×
        // 0.25 = 0.35 between outAlpha 0.2 and inAlpha 0.8.
        easer.easeIns[3].easeType = Ease.InQuad;
        Start();
        Assert.False(page.activeSelf);

        options.TraverseHereNonPersistent(fsm);
        Frames(5);
        Assert.True(page.activeSelf);
        // Ease-ins run from the offset pose back to the original: position 110 to 10, rotation 90
        // to 0, scale 2 to 1, so halfway gives 60, 45 and 1.5.
        Near(60, X);
        Near(45, Angle);
        Near(1.5f, Scale);
        Near(0.2f + 0.6f * 0.25f, Alpha);

        Frames(10);
        Assert.Equal(new Vector3(10, 20, 0), panel.transform.localPosition);
        Near(0, Angle);
        Near(1, Scale);
        Near(0.8f, Alpha);
        Assert.Empty(errors);
    }

    [Fact]
    public void ExitingRunsEaseOutsFromTheOriginal()
    {
        Scene().easeOuts.AddRange(new PSEaseBase[] {
            Linear(new PSEasePosition { relativePosition = new Vector2(100, 0) }),
            Linear(new PSEaseRotation { relativeRotation = 90 }),
            Linear(new PSEaseScale { absoluteScale = Vector3.zero }),
            Linear(new PSEaseAlpha()) });
        Start();
        options.TraverseHereNonPersistent(fsm);
        Frames(5);
        // With no ease-ins, entering leaves the panel at its original pose.
        Assert.Equal(new Vector3(10, 20, 0), panel.transform.localPosition);

        menu.TraverseHereNonPersistent(fsm);
        Frames(5);
        // Not blocking: the page is hidden at once and the eases go on.
        Assert.False(page.activeSelf);
        Assert.True(menuPage.activeSelf);
        // Ease-outs start from the original pose: 10 to 110, 0 to 90, 1 to 0, and a default alpha
        // of 1 to 0, so halfway gives 60, 45, 0.5 and 0.5.
        Near(60, X);
        Near(45, Angle);
        Near(0.5f, Scale);
        Near(0.5f, Alpha);

        Frames(10);
        Near(110, X);
        Near(90, Angle);
        Near(0, Scale);
        Near(0, Alpha);
        Assert.Empty(errors);
    }

    [Fact]
    public void BlockingTraverseWaitsForTheEases()
    {
        var e = Scene(true);
        e.easeIns.Add(Linear(new PSEaseAlpha()));
        e.easeOuts.Add(Linear(new PSEaseAlpha()));
        Start();
        options.TraverseHereNonPersistent(fsm);
        Frames(2);
        // Asked while the node is still entering: the traverse waits for the ease-in.
        menu.TraverseHereNonPersistent(fsm);
        Frames(5);
        Assert.True(page.activeSelf);
        Assert.False(menuPage.activeSelf);
        // Alpha between 0.3 and 0.9 shows the ease-in still running seven frames after entry.
        Assert.InRange(Alpha, 0.3f, 0.9f);

        // Then the page stays while easing out, and goes when it has finished.
        Frames(9);
        Assert.True(page.activeSelf);
        Assert.False(menuPage.activeSelf);
        Assert.InRange(Alpha, 0.1f, 0.9f);

        Frames(15);
        Assert.Equal(0f, Alpha);
        Assert.False(page.activeSelf);
        Assert.True(menuPage.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void DelaysHoldTheStartPoseInRealOrScaledTime()
    {
        Scene().easeIns.AddRange(new PSEaseBase[] {
            Linear(new PSEasePosition { relativePosition = new Vector2(100, 0) }, 0.1f),
            Linear(new PSEaseRotation { relativeRotation = 90 }, 0.1f),
            Linear(new PSEaseScale { absoluteScale = new Vector3(2, 2, 2) }, 0.1f),
            Linear(new PSEaseAlpha(), 0.1f) });
        Start();

        // Real time: runs while the game is paused.
        Time.timeScale = 0;
        options.TraverseHereNonPersistent(fsm);
        Frames(4);
        // Four frames in, the 0.1 s delay still holds the start pose even though timeScale is 0: X
        // is 110, scale 2, alpha 0.
        Assert.Equal(110f, X);
        Near(90, Angle);
        Assert.Equal(2f, Scale);
        Assert.Equal(0f, Alpha);
        Frames(13);
        // Thirteen frames later both the delay and the ease have finished, still with timeScale 0.
        Near(10, X);
        Near(0, Angle);
        Near(1, Scale);
        Near(1, Alpha);

        menu.TraverseHereNonPersistent(fsm);
        Frames(2);
        // Scaled time: at half speed, 0.3 s hold the delay and a quarter of the ease.
        easer.useTimeScale = true;
        Time.timeScale = 0.5f;
        options.TraverseHereNonPersistent(fsm);
        Frames(9);
        Assert.Equal(110f, X);
        Frames(6);
        Assert.InRange(X, 70, 99);
        Assert.InRange(Alpha, 0.1f, 0.4f);
        Frames(15);
        Near(10, X);
        Assert.Empty(errors);
    }

    [Fact]
    public void UseEaseInsForOutsPlaysEaseInsBackwards()
    {
        // With useEaseInsForOuts the easeOuts list is not used: the position ease never moves X
        // from 10, and leaving plays the rotation ease-in backwards, 0 to 90.
        Scene().useEaseInsForOuts = true;
        easer.easeIns.Add(Linear(new PSEaseRotation { relativeRotation = 90 }));
        easer.easeOuts.Add(Linear(new PSEasePosition { relativePosition = new Vector2(100, 0) }));
        Start();
        options.TraverseHereNonPersistent(fsm);
        Frames(15);
        Near(0, Angle);

        menu.TraverseHereNonPersistent(fsm);
        Frames(5);
        Near(45, Angle);
        Frames(10);
        Near(90, Angle);
        Assert.Equal(10f, X);
        Assert.Empty(errors);
    }
}
