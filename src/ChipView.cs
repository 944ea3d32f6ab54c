using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A chip on the board. Its cell sets anchoredPosition, the slot the chip eases to, hopping along a
/// curve when useParabolaCurve is set; a borne-off chip flies to its tray and hides.
/// </summary>
public class ChipView : MonoBehaviour
{
	public int index;
	public int localIndex;
	public Vector2 anchoredPosition;
	public bool useParabolaCurve;
	public bool playSoundOnMoveComplete;
	public bool discardInProcess;

	[SerializeField]
	Image image;
	[SerializeField]
	GameObject selection;
	[SerializeField]
	Sprite whiteChip;
	[SerializeField]
	Sprite blackChip;
	[SerializeField]
	Sprite whiteChipNew;
	[SerializeField]
	Sprite blackChipNew;
	[SerializeField]
	float moveTime = 0.25f;
	[SerializeField]
	float parabolaHeight = 100f;

	ChipColor currentChipColor;
	bool newDesign;
	Vector2 moveStart;
	Vector2 moveTarget;
	float moveProgress;

	public CellView Cell { get; set; }

	public RectTransform rectTransform
	{
		get
		{
			return GetComponent<RectTransform>();
		}
	}

	public ChipColor CurrentChipColor
	{
		get
		{
			return currentChipColor;
		}
		set
		{
			currentChipColor = value;
			UpdateSprite();
		}
	}

	public bool Selected
	{
		set
		{
			selection.SetActive(value);
		}
	}

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Sends the chip back to its slot in its cell, after a drag that made no move.
	/// </summary>
	public void BackToCell()
	{
		if (Cell != null)
		{
			Cell.UpdateChipsPositions();
		}
	}

	/// <summary>
	/// Flies the chip to the tray, then hides it and calls onComplete; discardInProcess is set
	/// meanwhile.
	/// </summary>
	public void Discard(RectTransform target, Action onComplete)
	{
		discardInProcess = true;
		StartCoroutine(DiscardRoutine(target, onComplete));
	}

	public void SetNewDesign()
	{
		newDesign = true;
		UpdateSprite();
	}

	public void SetOldDesign()
	{
		newDesign = false;
		UpdateSprite();
	}

	void UpdateSprite()
	{
		if (currentChipColor == ChipColor.White)
		{
			image.sprite = newDesign ? whiteChipNew : whiteChip;
		}
		else
		{
			image.sprite = newDesign ? blackChipNew : blackChip;
		}
	}

	IEnumerator DiscardRoutine(RectTransform target, Action onComplete)
	{
		Vector3 start = transform.position;
		for (float progress = 0f; progress < 1f; progress += Time.deltaTime / moveTime)
		{
			transform.position = Vector3.Lerp(start, target.position, progress);
			yield return null;
		}
		transform.position = target.position;
		FindObjectOfType<SoundSheduler>().PlayChipDiscardSound();
		discardInProcess = false;
		if (onComplete != null)
		{
			onComplete();
		}
		gameObject.SetActive(false);
	}

	void Update()
	{
		if (discardInProcess)
		{
			return;
		}

		Vector2 position = rectTransform.anchoredPosition;
		// At rest the chip follows whatever holds it, so a move starts from where a drag left it.
		if (position == anchoredPosition)
		{
			moveTarget = anchoredPosition;
			return;
		}

		if (anchoredPosition != moveTarget)
		{
			moveStart = position;
			moveTarget = anchoredPosition;
			moveProgress = 0f;
		}

		moveProgress = Mathf.Min(1f, moveProgress + Time.deltaTime / moveTime);
		Vector2 newPosition = Vector2.Lerp(moveStart, moveTarget, moveProgress);
		if (useParabolaCurve)
		{
			newPosition.y += parabolaHeight * 4f * moveProgress * (1f - moveProgress);
		}
		rectTransform.anchoredPosition = newPosition;

		if (moveProgress >= 1f)
		{
			useParabolaCurve = false;
			if (playSoundOnMoveComplete)
			{
				playSoundOnMoveComplete = false;
				FindObjectOfType<SoundSheduler>().PlayChipDiscardSound();
			}
		}
	}
}
