/*
 * Tests the view bindings, the components that copy a Bindable member of a model onto images,
 * sprites, active state, interactability, material properties and loaded pictures. Scene builds an
 * inactive root holding a Model plus a child, and Run activates it and runs two frames, so each
 * binding starts only after it has been configured. Once Run returns, setting a Bindable's value
 * updates the bound component at once, without another frame, which is why asserts follow the
 * assignments directly. Errors logged through SceneTest's hook are checked for content, including
 * the object name in parentheses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public enum Fruit { Apple, Pear }
/// <summary>
/// Closes EnumSprite over Fruit so it can be added as a component.
/// </summary>
public class FruitSprite : EnumSprite<Fruit> { }

public class VisualBindingTests : SceneTest
{
    public class Model : MonoBehaviour
    {
        public Bindable<Sprite> sprite = new Bindable<Sprite>();
        public Bindable<Texture> texture = new Bindable<Texture>();
        public Bindable<int> index = new Bindable<int>();
        /// <summary>
        /// fruit starts as Pear, so right after Run the binding shows the Pear sprite.
        /// </summary>
        public Bindable<Fruit> fruit = new Bindable<Fruit>(Fruit.Pear);
        public Bindable<bool> flag = new Bindable<bool>(true);
        /// <summary>
        /// maybe is nullable so the test can check how a SetActive binding treats null.
        /// </summary>
        public Bindable<bool?> maybe = new Bindable<bool?>(true);
        public Bindable<float> number = new Bindable<float>(0.5f);
        public Bindable<Vector2> vector = new Bindable<Vector2>(new Vector2(1, 2));
        public Bindable<Color32> color = new Bindable<Color32>(new Color32(255, 0, 0, 255));
        public Bindable<string> url = new Bindable<string>();
    }

    /// <summary>
    /// Scene sets these two fields; Run and the asserts read them.
    /// </summary>
    GameObject root;
    Model model;

    /// <summary>An inactive root holding the model, and a child with the given components.</summary>
    GameObject Scene(params Type[] components)
    {
        root = new GameObject("Root");
        // The root starts inactive, so no binding starts before the test finishes adding and
        // configuring them.
        root.SetActive(false);
        model = root.AddComponent<Model>();
        return Child("Item", root, components);
    }

    void Run() { root.SetActive(true); Frames(2); }

    static Sprite[] Sprites(int n) { var s = new Sprite[n]; for (int i = 0; i < n; i++) s[i] = new Sprite(); return s; }

    static void Until(Func<bool> done)
    {
        // Polls for up to 200 frames, sleeping 5 ms between them, for work that finishes
        // asynchronously; on timeout it returns quietly and leaves the assert after it to fail.
        for (int i = 0; i < 200 && !done(); i++) { Frames(); System.Threading.Thread.Sleep(5); }
    }

    [Fact]
    public void ImageBindingsShowSpriteTextureAndSelectedSprite()
    {
        var image = Scene(typeof(Image));
        Bind<ImageBinding>(image, model, "sprite");
        var raw = Child("Raw", root, typeof(RawImage));
        Bind<RawImageBinding>(raw, model, "texture");
        var select = Child("Select", root, typeof(Image));
        var sprites = Sprites(2);
        Bind<ImageSelectBinding>(select, model, "index").spriteList = sprites;
        Run();
        // index starts at 0, so the first sprite is shown as soon as the bindings start.
        Assert.Same(sprites[0], select.GetComponent<Image>().sprite);

        var sprite = new Sprite();
        var texture = new Texture2D(1, 1);
        model.sprite.value = sprite;
        model.texture.value = texture;
        model.index.value = 1;
        Assert.Same(sprite, image.GetComponent<Image>().sprite);
        Assert.Same(texture, raw.GetComponent<RawImage>().texture);
        Assert.Same(sprites[1], select.GetComponent<Image>().sprite);
        model.index.value = 2;
        // Index 2 is past the two sprites, so the image is cleared, and no error is logged.
        Assert.Null(select.GetComponent<Image>().sprite);
        Assert.Empty(errors);
    }

    [Fact]
    public void EnumSpriteShowsMappedSpriteAndBindingWithoutOneLogs()
    {
        var go = Scene(typeof(SpriteRenderer));
        var sprites = Sprites(2);
        go.AddComponent<FruitSprite>().sprites = new Dictionary<Fruit, Sprite> { { Fruit.Apple, sprites[0] }, { Fruit.Pear, sprites[1] } };
        Bind<EnumSpriteBinding>(go, model, "fruit");
        Bind<EnumSpriteBinding>(Child("Bare", root), model, "fruit");
        Run();
        Assert.Same(sprites[1], go.GetComponent<SpriteRenderer>().sprite);
        model.fruit.value = Fruit.Apple;
        Assert.Same(sprites[0], go.GetComponent<SpriteRenderer>().sprite);
        // Bare has no EnumSprite, so one error is logged, naming the object in parentheses.
        Assert.Equal(new[] { "Could not find an EnumSprite component! (Bare)" }, errors);
    }

    [Fact]
    public void SpriteAnimationPlaysByFpsAndLoopBegin()
    {
        var go = Scene();
        var anim = go.AddComponent<SpriteAnimation>();
        anim.frames = Sprites(4);
        anim.fps = 10;
        anim.loopBegin = 1;
        Run();
        var shown = go.GetComponent<SpriteRenderer>();
        Func<int> frame = () => Array.IndexOf(anim.frames, shown.sprite);

        anim.PlayAll();
        Assert.Equal(0, frame());
        // At 10 fps one frame lasts 0.1 s, and 3 steps of 0.11 s make 0.33 s, which is frame 3.
        Frames(3, 0.11f);
        Assert.Equal(3, frame());
        Frames(1, 0.11f);           // past the end: back to loopBegin
        // At 0.44 s the four frames are done, so playback wraps to loopBegin, frame 1.
        Assert.Equal(1, frame());

        anim.PlayRange(2, 3);       // loops to the later of loopBegin and the range's first frame
        Frames(2, 0.11f);
        // The range starts at 2, later than loopBegin 1. Frame 3 shows at 0.11 s, and at 0.22 s
        // playback wraps back to 2.
        Assert.Equal(2, frame());

        anim.loopBegin = -1;        // no loop: stops on the last frame
        anim.PlayAll();
        Frames(6, 0.11f);
        Assert.False(anim.isPlaying);
        // 0.66 s runs past all four frames, so playback stops on the last one, index 3.
        Assert.Equal(3, frame());
        Assert.Equal(3, anim.currentFrame);

        anim.Play();
        anim.Stop();
        Frames(3, 0.11f);
        // After Play then Stop the first frame stays shown through the following frames.
        Assert.Equal(0, frame());
        anim.SelectFrame(4);
        Assert.Equal(new[] { "Frame index out of range! (Item)" }, errors);
        // With four frames, index 4 is out of range, so an error is logged and the shown frame
        // does not change.
        Assert.Equal(0, frame());
    }

    [Fact]
    public void SpriteAnimationBindingSelectsFrame()
    {
        var go = Scene();
        var anim = go.AddComponent<SpriteAnimation>();
        anim.frames = Sprites(3);
        Bind<SpriteAnimationBinding>(go, model, "index");
        Run();
        anim.Play();
        model.index.value = 2;
        Assert.Same(anim.frames[2], go.GetComponent<SpriteRenderer>().sprite);
        // Selecting a frame through the binding also stops playback.
        Assert.False(anim.isPlaying);
        Assert.Empty(errors);
    }

    [Fact]
    public void InteractableAndSetActiveFollowBool()
    {
        var button = Scene(typeof(Button));
        Bind<InteractableBinding>(button, model, "flag");
        var shown = Child("Shown", root);
        Bind<SetActiveBinding>(shown, model, "flag");
        var hidden = Child("Hidden", root);
        // The inverse binding shows this object while flag is false.
        Bind<SetActiveBinding>(hidden, model, "flag").inverse = true;
        Run();
        Assert.True(button.GetComponent<Button>().interactable);
        Assert.True(shown.activeSelf);
        Assert.False(hidden.activeSelf);

        model.flag.value = false;
        Assert.False(button.GetComponent<Button>().interactable);
        Assert.False(shown.activeSelf);
        Assert.True(hidden.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void SetActiveBindingNullOrErrorLeavesInverse()
    {
        var go = Scene();
        Bind<SetActiveBinding>(go, model, "maybe");
        var broken = Child("Broken", root);
        Bind<SetActiveBinding>(broken, model, "missing").inverse = true;
        var other = Child("Other", root);
        Bind<SetActiveBinding>(other, model, "missing");
        Run();
        Assert.True(go.activeSelf);
        Assert.True(broken.activeSelf);
        // A member that cannot be found counts as false: the inverse binding shows its object, the
        // plain one hides it, and no error is logged.
        Assert.False(other.activeSelf);
        model.maybe.value = null;
        // A null bool? counts as false.
        Assert.False(go.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void SetActiveBindingShowsObjectStartingInactiveUnderFSM()
    {
        var menu = Node("Menu", true);
        var fsm = NewFSM("Scene", menu);
        root = fsm.gameObject;
        model = root.AddComponent<Model>();
        var go = Child("Badge", Page(fsm, menu));
        // The badge starts inactive under an active page, so the binding must still turn it on at
        // start.
        go.SetActive(false);
        Bind<SetActiveBinding>(go, model, "flag");
        Run();
        Assert.True(go.activeInHierarchy);
        model.flag.value = false;
        Assert.False(go.activeSelf);
        model.flag.value = true;
        Assert.True(go.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void HoldButtonPressWritesTrueReleaseFalse()
    {
        var go = Scene();
        model.flag.rawValue = false;
        Bind<HoldButtonBinding>(go, model, "flag");
        Run();
        // The test never adds a HoldButton itself, yet one is found after Run.
        var button = go.GetComponent<HoldButton>();
        button.OnPointerDown(new PointerEventData());
        Assert.True(model.flag.value);
        button.OnPointerUp(new PointerEventData());
        Assert.False(model.flag.value);
        Assert.Empty(errors);
    }

    [Fact]
    public void MaterialPropertyBindingSetsRendererAndGraphicMaterial()
    {
        var material = new Material();
        // The properties are declared on the materials up front; a binding to an undeclared name
        // such as _Missing logs an error instead.
        material.SetFloat("_Int", 0);
        material.SetFloat("_Float", 0);
        material.SetVector("_Vector", default);
        var uiMaterial = new Material();
        uiMaterial.SetColor("_Color", default);
        var go = Scene(typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().sharedMaterial = material;
        Bind<MaterialPropertyBinding>(go, model, "number").propertyName = "_Float";
        Bind<MaterialPropertyBinding>(go, model, "vector").propertyName = "_Vector";
        Bind<MaterialPropertyBinding>(go, model, "index").propertyName = "_Int";
        var ui = Child("UI", root, typeof(Image));
        ui.GetComponent<Image>().material = uiMaterial;
        Bind<MaterialPropertyBinding>(ui, model, "color").propertyName = "_Color";
        Bind<MaterialPropertyBinding>(ui, model, "number").propertyName = "_Missing";
        Bind<MaterialPropertyBinding>(Child("Plain", root), model, "number");
        Run();
        Assert.Equal(new[] { "The material has no property named _Missing (UI)", "No Renderer or Graphic component found, nothing to bind to! (Plain)" }, errors);
        model.index.value = 7;
        Assert.Equal(7, material.GetInt("_Int"));
        Assert.Equal(0.5f, material.GetFloat("_Float"));
        // The Vector2 (1,2) is widened to a Vector4 with zero z and w.
        Assert.Equal(new Vector4(1, 2, 0, 0), material.GetVector("_Vector"));
        // Color32 (255,0,0,255) arrives as the float color (1,0,0,1).
        Assert.Equal(new Color(1, 0, 0, 1), uiMaterial.GetColor("_Color"));
    }

    [Fact]
    public void RawPictureUrlBindingShowsHidesAndLoadsOnEnable()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Each picture file is a single byte whose value tells which file the shown texture came
        // from; the helper returns the file's URI.
        Func<string, byte, string> file = (name, b) => { var p = Path.Combine(dir, name); File.WriteAllBytes(p, new[] { b }); return new Uri(p).AbsoluteUri; };
        var go = Scene(typeof(RawImage));
        var image = go.GetComponent<RawImage>();
        Func<byte> shown = () => ((Texture2D)image.texture).bytes[0];
        model.url.rawValue = file("a.png", 1);
        Bind<RawPictureUrlBinding>(go, model, "url");
        Run();
        // Loading runs asynchronously, so the test polls until a texture appears.
        Until(() => image.texture != null);
        Assert.Equal(1, shown());

        model.url.value = new Uri(Path.Combine(dir, "none.png")).AbsoluteUri;
        // A URL with no file behind it hides the object and logs one error.
        Until(() => !go.activeSelf);
        Assert.False(go.activeSelf);
        Assert.Single(errors);

        model.url.value = file("b.png", 2);
        Until(() => shown() == 2);
        // A valid URL shows the object again.
        Assert.True(go.activeSelf);
        Assert.Equal(2, shown());

        root.SetActive(false);
        model.url.value = file("c.png", 3);
        Frames(3);
        // While the root is inactive the URL change loads nothing, even after three frames.
        Assert.Equal(2, shown());
        root.SetActive(true);
        // Reactivating the root loads the URL that was set while it was inactive.
        Until(() => shown() == 3);
        Assert.Equal(3, shown());
        // Only the single error from the missing file was logged.
        Assert.Single(errors);
        Directory.Delete(dir, true);
    }
}
