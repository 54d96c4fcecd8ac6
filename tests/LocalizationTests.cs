/*
 * Tests the Loc component: translations from en and de catalogs, switching languages, saving the
 * chosen one in PlayerPrefs, and bindings that show translated text, fonts and sprites. NewScene
 * makes an inactive root holding a Loc with en and de, where de adds a font and a size factor of
 * 1.2; Start activates it. OnRefresh hooks the static refresh event and records what hi translates
 * to each time it fires. PlayerPrefs and the static postTranslate hook are reset around each test
 * because they outlive an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Catalogs: tests/Resources/Localization/en.po and de.po ("hi", "bye").
public class LocalizationTests : SceneTest, IDisposable
{
    public class Model : MonoBehaviour
    {
        public Bindable<string> label = new Bindable<string>("hi");
        public Bindable<int> count = new Bindable<int>(3);
    }

    /// <summary>
    /// Fonts are compared by reference to see which one a text is using.
    /// </summary>
    readonly Font deFont = new Font("DeFont"), orig = new Font("Orig");
    readonly List<string> refreshed = new List<string>();
    // Raised while Loc starts too: it must be the live Loc, with its catalogs loaded.
    void OnRefresh() { refreshed.Add(Loc.instance ? Loc.GetTranslation("hi") : "no Loc"); }

    /// <summary>
    /// Prefs are cleared first so that Loc starts in its default language rather than a saved one.
    /// </summary>
    public LocalizationTests() { ClearPrefs(); Loc.onRefreshLanguageBindings += OnRefresh; }

    /// <summary>
    /// Unhooks the static event so that later tests' Loc instances no longer call into this one.
    /// </summary>
    public new void Dispose()
    {
        Loc.onRefreshLanguageBindings -= OnRefresh;
        Loc.postTranslate = null;
        ClearPrefs();
        base.Dispose();
    }

    /// <summary>
    /// Deletes the prefs and their file, so a saved language does not carry over to the next test.
    /// </summary>
    static void ClearPrefs() { PlayerPrefs.DeleteAll(); File.Delete("PlayerPrefs.json"); }

    /// <summary>An inactive scene root holding a Loc (en; de with a font and 1.2 size); activate it to start.</summary>
    Loc NewScene()
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        var loc = Child("Localization", root).AddComponent<Loc>();
        loc.languages.Add(new Loc.LocInfo { name = "en" });
        loc.languages.Add(new Loc.LocInfo { name = "de", replacementFont = deFont, fontSizeCorrection = 1.2f });
        return loc;
    }

    Text NewText(Loc loc, params Type[] components)
    {
        var text = Child("Text", loc.transform.parent.gameObject, typeof(Text)).GetComponent<Text>();
        text.font = orig;
        // Size 20 is the base; de's factor of 1.2 turns it into 24.
        text.fontSize = 20;
        foreach (var c in components) text.gameObject.AddComponent(c);
        return text;
    }

    static void Start(Loc loc) { loc.transform.parent.gameObject.SetActive(true); Frames(2); }

    static void AssertShows(Text text, string s, Font font, int size)
    {
        Assert.Equal(s, text.text);
        Assert.Same(font, text.font);
        Assert.Equal(size, text.fontSize);
    }

    [Fact]
    public void LocStartsInDefaultSwitchesAndNextStartBeginsInSavedLanguage()
    {
        var loc = NewScene();
        Start(loc);
        Assert.Equal("en", loc.currentLanguage);
        // Start raises the refresh once, with the catalogs already loaded.
        Assert.Equal(new[] { "Hello" }, refreshed);
        loc.currentLanguage = "de";
        Assert.Equal("Tschüss", Loc.GetTranslation("bye"));
        Assert.Equal(new[] { "Hello", "Hallo" }, refreshed);
        // Quitting and resetting the engine keeps the prefs, so the next Loc starts in the saved
        // language, de.
        Engine.Quit();

        Engine.Reset();
        refreshed.Clear();
        loc = NewScene();
        Start(loc);
        Assert.Equal("de", loc.currentLanguage);
        Assert.Equal(new[] { "Hallo" }, refreshed);
        Assert.Empty(errors);
    }

    [Fact]
    public void PostTranslateAppliesToFoundTranslationsOnlyAndMissingOnesAreLogged()
    {
        var loc = NewScene();
        Start(loc);
        Loc.postTranslate = (t, id, lang) => t + "|" + id + "|" + lang;
        // postTranslate receives the translation, the id and the language.
        Assert.Equal("Hello|hi|en", Loc.GetTranslation("hi"));
        // A missing id comes back unchanged, without postTranslate, and logs one error.
        Assert.Equal("nope", Loc.GetTranslation("nope"));
        Assert.Equal(new[] { "No translation for: nope" }, errors);
        loc.languages.Add(new Loc.LocInfo { name = "fr" });
        loc.currentLanguage = "fr";
        // A language without a catalog returns the id and logs an error.
        Assert.Equal("hi", Loc.GetTranslation("hi"));
        Assert.Equal("Current language not found: fr", errors[errors.Count - 1]);
    }

    [Fact]
    public void EveryFrameRefreshAndSaveOnPause()
    {
        var loc = NewScene();
        Start(loc);
        refreshed.Clear();
        Frames(3);
        Assert.Empty(refreshed);
        // With this flag set, the refresh event fires once per frame.
        loc.refreshBindingsInEveryFrame = true;
        Frames(3);
        Assert.Equal(3, refreshed.Count);

        loc.currentLanguage = "de";
        Engine.Pause(false);
        // Unpausing does not save; pausing stores the current language.
        Assert.False(PlayerPrefs.HasKey("language"));
        Engine.Pause(true);
        Assert.Equal("de", PlayerPrefs.GetString("language"));
    }

    [Fact]
    public void LocTextShowsTranslationWithLanguageFontAndSize()
    {
        var loc = NewScene();
        var text = NewText(loc, typeof(PSLocTextBinding));
        var binding = text.GetComponent<PSLocTextBinding>();
        binding.msgId = "hi";
        Start(loc);
        AssertShows(text, "Hello", orig, 20);
        loc.currentLanguage = "de";
        // 20 × 1.2 = 24, shown with the replacement font.
        AssertShows(text, "Hallo", deFont, 24);
        binding.SetMsgId("bye");
        AssertShows(text, "Tschüss", deFont, 24);
        // Setting the same language again does not scale the size a second time.
        loc.currentLanguage = "de";
        Assert.Equal(24, text.fontSize);
        loc.currentLanguage = "en";
        AssertShows(text, "Goodbye", orig, 20);
        Assert.Empty(errors);
    }

    [Fact]
    public void LocImageEditorResetAddsLanguagesAndShowsTheirSprites()
    {
        var loc = NewScene();
        Start(loc);
        Sprite original = new Sprite(), deSprite = new Sprite();
        var image = Child("Image", loc.transform.parent.gameObject, typeof(Image)).GetComponent<Image>();
        image.gameObject.SetActive(false);
        image.sprite = original;
        var binding = image.gameObject.AddComponent<PSLocImageBinding>();
        binding.languages.Add(new PSLocImageBinding.LocInfo { name = "de", replacementSprite = deSprite });
        // As the editor does on adding the component: Reset, before any Awake.
        typeof(PSLocImageBinding).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(binding, null);
        // Reset keeps the de entry with its sprite and adds the missing en from the Loc.
        Assert.Equal(new[] { "de", "en" }, binding.languages.ConvertAll(l => l.name));
        Assert.Same(deSprite, binding.languages[0].replacementSprite);

        image.gameObject.SetActive(true);
        Frames();
        // en has no replacement sprite, so the original stays, and leaving de brings it back.
        Assert.Same(original, image.sprite);
        loc.currentLanguage = "de";
        Assert.Same(deSprite, image.sprite);
        loc.currentLanguage = "en";
        Assert.Same(original, image.sprite);
        Assert.Empty(errors);
    }

    [Fact]
    public void LocalizedTextBindingFollowsValueAndLanguage()
    {
        var loc = NewScene();
        var model = loc.gameObject.AddComponent<Model>();
        var text = NewText(loc);
        // With useLocalization, the bound string is used as the message id.
        Bind<TextBinding>(text.gameObject, model, "label").useLocalization = true;
        var other = NewText(loc);
        // An int value cannot be translated and logs an error.
        Bind<TextBinding>(other.gameObject, model, "count").useLocalization = true;
        Start(loc);
        AssertShows(text, "Hello", orig, 20);
        loc.currentLanguage = "de";
        AssertShows(text, "Hallo", deFont, 24);
        model.label.value = "bye";
        Frames();
        AssertShows(text, "Tschüss", deFont, 24);
        Assert.StartsWith("Unexpected type: Int32", errors[0]);
    }
}
