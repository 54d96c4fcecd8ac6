/*
 * Loads a picture from a bound URL string into this object's RawImage. A URL that arrives while
 * the object is inactive is kept and loaded on the next enable. A coroutine downloads the texture,
 * and only the newest load applies its result. A successful load destroys the previously loaded
 * texture, shows the new one and activates the object. A failed load hides the object and marks
 * it, so the next URL shows it again.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

[AddComponentMenu("RenraTo/FSM/Raw picture url data binding")]
[RequireComponent(typeof(RawImage))]
public class RawPictureUrlBinding : DataBindingBase
{

	/// <summary>
	/// Box through which GetSpriteFromUrl hands its texture back out of a coroutine, which cannot
	/// return a value.
	/// </summary>
	public class SpriteHolder
	{
        public Texture sprite;

	}

    /// <summary>
    /// A URL waiting for the object to be enabled; null when none is pending.
    /// </summary>
    string urlToLoad = null;
    /// <summary>
    /// True only while a failed load is what hid the object.
    /// </summary>
    bool hiddenByFailedLoad;
    // The newest load, which alone may set the image, and the texture it loaded last.
    string loadingUrl;
    Texture loadedTexture;

#pragma warning disable 0414
    private RawImage image;
#pragma warning restore 0414

    public override bool AcceptsType(System.Type type)
    {
        return type == typeof(string);
    }

    protected override void OnFirstEnable()
    {
        image = GetComponent<RawImage>();

        UpdateBindingSource();
    }

    protected override void OnAnyEnable()
    {
        if(urlToLoad != null)
        {
            // Cleared after starting, so the pending URL is loaded once.
            StartCoroutine(LoadImageFromUrl(image, urlToLoad));
            urlToLoad = null;
        }
    }

	protected override void UpdateBinding(object value)
	{
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

		if (value is string)
		{
			string url = (string)value;

            // A coroutine cannot be started on an inactive object, so the URL is kept for
            // OnAnyEnable instead.
            if (isActiveAndEnabled)
                StartCoroutine(LoadImageFromUrl(image, url));
            else
            {
                urlToLoad = url;
                // Showing an object hidden by a failed load starts the load from OnAnyEnable.
                if (hiddenByFailedLoad)
                {
                    hiddenByFailedLoad = false;
                    gameObject.SetActive(true);
                }
            }
		}
		else
		{
			Debug.LogError("Unexpected type: " + value.GetType().GetFullName(), gameObject);
		}
	}

	IEnumerator LoadImageFromUrl(RawImage image, string url)
	{
        loadingUrl = url;
        SpriteHolder spriteHolder = new SpriteHolder();
        yield return StartCoroutine(GetSpriteFromUrl(url, spriteHolder, gameObject));
        // Example: load A starts, then load B; when A finishes loadingUrl is B, so A's result is
        // dropped.
        if (url != loadingUrl)
            yield break;
        if (spriteHolder.sprite != null)          
		{
            // Each download creates a new texture, so the one this component set last is destroyed
            // before it is replaced.
            if (loadedTexture != null)
                Destroy(loadedTexture);
            loadedTexture = spriteHolder.sprite;
            image.texture = spriteHolder.sprite;
			image.gameObject.SetActive(true);
		}
		else
		{
			hiddenByFailedLoad = true;
			image.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// On an error the holder's sprite stays null, which the caller treats as a failed load.
    /// </summary>
    public static IEnumerator GetSpriteFromUrl(string url, SpriteHolder spriteHolder, GameObject context)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error != null && www.error != string.Empty)
        {
            Debug.LogError("Server error: url: " + url + " error: " + www.error, context);
            yield break;
        }

        // textureNonReadable gives a texture whose pixels cannot be read from script.
        spriteHolder.sprite = www.textureNonReadable;
    }
}
