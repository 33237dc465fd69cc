/*
 * Renders one portrait: a sprite inside either a normal frame or, for image ids containing
 * "_gold", a gold frame with golden material and shine effects. Initialize picks the frame set and
 * material. SetActive tints locked portraits gray and toggles the shine. PlayAnimation waits
 * through UpdateMgr for the animator. DownloadImage and Clear switch between the photo and default
 * frames. Sprites and materials come from PortraitCollectionData.Inst.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PortraitIcon : MonoBehaviour
{
	public Image normalFrame;
	public Image goldFrame;
	public Image portraitImage;

	public GameObject shineEffects;
	public BetterProjectorSimulation shineProjector;

	public Animator anim;
	public UrlToUIImage imageDownloader;

	public bool shouldAnimate = false;

	public GameObject masterStroke;	// for meme member
	public GameObject normalStroke;	// for meme member

	string imageId;

	void OnEnable()
	{
		// Non-animated icons are put back in the idle state each time they are enabled.
		if (!shouldAnimate && anim != null)
			anim.Play("userPortrait_idle");
	}

	public void Initialize(string imageId, Sprite sprite, bool shouldAnimate, bool isRaycast = true, bool addStroke = false)
	{
		this.shouldAnimate = shouldAnimate;
		this.imageId = imageId;
		portraitImage.sprite = sprite;
		portraitImage.raycastTarget = isRaycast;

		// PortraitItem appends "_gold" for gold goals; in that case addStroke shows the master
		// stroke instead of the normal one.
		if (imageId != null && imageId.Contains("_gold"))
		{
			normalFrame.gameObject.SetActive(false);
			normalStroke.SetActive(false);
			goldFrame.gameObject.SetActive(true);
			masterStroke.SetActive(addStroke);
			portraitImage.material = PortraitCollectionData.Inst.goldenMaterial;
			shineProjector.Initialize(sprite);
			shineEffects.SetActive(true);
		}
		else
		{
			// Sprites known to PortraitCollectionData get the standard frame; any other sprite
			// gets the photo frame.
			if (PortraitCollectionData.Inst.HasSprite(sprite))
				normalFrame.sprite = PortraitCollectionData.Inst.frameSprite;
			else
				normalFrame.sprite = PortraitCollectionData.Inst.framePhotoSprite;

			normalFrame.gameObject.SetActive(true);
			normalStroke.SetActive(addStroke);
			goldFrame.gameObject.SetActive(false);
			masterStroke.SetActive(false);
			shineEffects.SetActive(false);
			portraitImage.material = PortraitCollectionData.Inst.defaultMaterial;
		}
	}

	public Sprite Sprite
	{
		get { return portraitImage.sprite; }
		set { portraitImage.sprite = value; }
	}

	public Material Material
	{
		get { return portraitImage.material; }
		set { portraitImage.material = value; }
	}

	public string ImageId
	{
		get { return imageId; }
	}

	#region active
	public void SetActive(bool isActive)
	{
		if (isActive)
		{
			SetColor(Color.white);
			// Shine is re-initialized with the current sprite because deactivating turned the
			// effects off.
			if (imageId != null && imageId.Contains("_gold"))
			{
				shineProjector.Initialize(Sprite);
				shineEffects.SetActive(true);
			}
		}
		else
		{
			SetColor(Color.gray);
			shineEffects.SetActive(false);
		}
	}

	void SetColor(Color c)
	{
		portraitImage.color = c;
		normalFrame.color = c;
		goldFrame.color = c;
	}
	#endregion

	// if animation componenet still not initialized (">>Call StartOutro() before object becomes invisible<<"),
	// it will still try to play!
	public void PlayAnimation(string animState)
	{
		UpdateMgr.Inst.StartSequence(this.gameObject, DoPlayAnimation(animState));
	}

	IEnumerator DoPlayAnimation(string animState)
	{
		// Polls once per frame; playing on layer -1 at normalized time 0 restarts the state from
		// its beginning.
		while (anim != null && anim.gameObject.activeInHierarchy && !anim.isInitialized)
		{
			yield return null;
		}

		anim.Play(animState, -1, 0f);
	}


	public void DownloadImage(string url)
	{
		imageDownloader.DownloadImage(url);
		normalFrame.sprite = PortraitCollectionData.Inst.framePhotoSprite;
	}

	public void Clear()
	{
		// Restores the default sprite, material and standard frame and the non-gold look; stroke
		// objects keep their current state.
		Sprite = PortraitCollectionData.Inst.defaultSprite;
		Material = PortraitCollectionData.Inst.defaultMaterial;
		normalFrame.sprite = PortraitCollectionData.Inst.frameSprite;

		// for meme share
		this.imageDownloader.url = string.Empty;
		this.goldFrame.gameObject.SetActive(false);
		this.shineEffects.SetActive(false);
		this.normalFrame.gameObject.SetActive(true);
	}
}
