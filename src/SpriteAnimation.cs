/*
 * Plays a Sprite array as a frame animation on the SpriteRenderer, advancing a frame each time the
 * time gathered in Update passes 1/fps seconds. Playback is limited to the range firstFrame to
 * lastFrame. At the end of that range it loops back to loopBegin or stops.
 */
using FullInspector;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteAnimation : PSMonoBehaviour
{
	public int fps = 12;
	public int loopBegin = 0;

	private int firstFrame = 0;
	/// <summary>
	/// 99999 means "up to the last frame".
	/// </summary>
	private int lastFrame = 99999;

	private float timer;

	public bool isPlaying { get; private set; }

	private float frameTime
	{
		get { return 1f / fps; }
	}	

	public Sprite[] frames;

	[InspectorButton]
	public void Play()
	{
		timer = 0f;
		isPlaying = true;
		SetFrame(firstFrame);
	}

	public void PlayRange(int firstFrame, int lastFrame)
	{
		this.firstFrame = firstFrame;
		this.lastFrame = lastFrame;
		Play();
	}

	public void PlayAll()
	{
		firstFrame = 0;
		lastFrame = 99999;
		Play();
	}

	public int currentFrame { get; private set; }

	private SpriteRenderer spriteRenderer;

	public int length
	{
		get
		{
			return frames.Length;
		}
	}

	public void SelectFrame(int frame)
	{
		if (frame < 0 || frame >= frames.Length)
		{
			Debug.LogError("Frame index out of range!", gameObject);
			return;
		}
		SetFrame(frame);
		isPlaying = false;
	}


	void Update()
    {
        if (isPlaying)
		{
			timer += Time.deltaTime;
			// Advances at most one frame per Update. At 12 fps a frame lasts about 0.083 s.
			if (timer > frameTime)
			{
				GetNextFrame();
				timer -= frameTime;
			}
		}
    }

	protected override void Awake()
	{
		base.Awake();
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	void GetNextFrame()
	{
		int next = currentFrame + 1;
		if (next < frames.Length && next <= lastFrame)
		{
			SetFrame(next);
		}
		else if (loopBegin >= 0 && loopBegin < length && loopBegin <= lastFrame)
		{
			SetFrame(Mathf.Max(loopBegin, firstFrame));
		}
		else
			isPlaying = false;
	}

	void SetFrame(int frame)
	{
		currentFrame = frame;
		spriteRenderer.sprite = frames[frame];
	}

	public void Stop()
	{
		isPlaying = false;
	}
}
