/*
 * Represents one board point that owns an ordered list of chip views, stacks them vertically,
 * lights a move-available circle in one of two board skins, and shows a count badge once more than
 * three chips are stacked. AddChip moves a chip out of its previous cell, reparents it here, and
 * recomputes stack positions in both cells. UpdateChipsPositions sets each chip's target position.
 * Update polls the chip count every frame, refreshes the badge when the count changes, and keeps
 * the badge on the top chip. The badge container is cached in Start, and Update relies on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CellView : MonoBehaviour
{
	public int Index;
	public GameObject triangle;
	public bool boardBarView;
	bool withNumber;
	[SerializeField]
	Image circle;
	[SerializeField]
	Image circle2;
	[SerializeField]
	Text cellNubmer;
	[SerializeField]
	Text cellNubmer2;
	[SerializeField]
	bool topCell;
	[SerializeField]
	float chipSize = 120f;
	[SerializeField]
	Text chipsCountText;
	[SerializeField]
	Color whiteColor;
	[SerializeField]
	Color blackColor;
	GameObject chipsCountContainer;
	int chipsCount;
	Transform lastChipTransform;
    [SerializeField]
    Image frameImage;
    BoardType boardType;
    /// <summary>
    /// Picks the circle image that matches the current skin. For any other board type it returns
    /// null, and MoveAvailable then only stores the flag.
    /// </summary>
    Image Circle
    {
            get
        {
            switch (boardType)
            {
                case BoardType.OldBoard:
                    return circle;
                case BoardType.WoodenBoard:
                    return circle2;
                default:
                    return null;
            }
        }
    }
    
	public List<ChipMove> availableMovesList = new List<ChipMove>();
	List<ChipView> chips = new List<ChipView>();

	public List<ChipView> Chips
	{
		get
		{
			return chips;
		}
	}

	public bool IsEpmty
	{
		get
		{
			return chips.Count == 0;
		}
	}

	/// <summary>
	/// Toggles the triangle image and its animator together. Rebind restarts the animation from its
	/// default pose each time highlighting is turned on.
	/// </summary>
	public bool Highlighted
	{
		set
		{
			triangle.GetComponent<Image>().enabled = value;
			Animator animation = triangle.GetComponent<Animator>();
			animation.enabled = value;
			if(value)
			{
				animation.Rebind();
			}
		}
	}

	bool moveAvailable;

	public bool MoveAvailable
	{
		get
		{
			return moveAvailable;
		}
		set
		{
			moveAvailable = value;
			if(Circle != null)
			{
				// The number text turns black while the circle is lit and white otherwise, but
				// only after SetNumber has been called.
				if (withNumber)
				{
					cellNubmer.color = moveAvailable ? Color.black : Color.white;
					cellNubmer2.color = moveAvailable ? Color.black : Color.white;
				}
				Circle.enabled = moveAvailable;
			}
		}
	}

	void Start()
	{
		// Update reads this container on every frame.
		chipsCountContainer = chipsCountText.transform.parent.gameObject;
	}

	public void SetNumber(int number)
    {
		withNumber = true;
        this.cellNubmer.text = number.ToString();
        this.cellNubmer2.text = number.ToString();
    }

    public void CalculateSize()
    {
        UpdateChipsPositions();
	}

    public void AddChip(ChipView chip, bool movedByClick = true, bool sortChips = false)
    {                
        var prevCell = chip.Cell;
		float prevCellYPosition = 0f;
		if (prevCell != null)
		{
			// A chip that is already in this cell is left alone, so the list never gets a
			// duplicate entry.
			if (prevCell == this)
			{
				return;
			}

			// Only a chip arriving from another cell is flagged to play a sound when its move
			// completes.
			chip.playSoundOnMoveComplete = true;
			prevCell.chips.Remove(chip);
            prevCell.CalculateSize();
			// The previous cell's y position stays 0 for a chip with no previous cell, and 0 makes
			// sameHalfOfBoard false.
			prevCellYPosition = prevCell.transform.position.y;
        }

        chip.Activate();

        chip.transform.SetParent(transform);
        chip.Cell = this;
        chips.Add(chip);

        if (sortChips)
        {
            ChipsSort();
        }

        CalculateSize();

		if (movedByClick)
		{
			Vector3 moveEndPosition = transform.position;
			// For example, a previous cell at y -3 and this cell at y -1 are both negative, so the
			// chip uses the parabola curve. A previous cell at -3 and this cell at 2 gives false.
			bool sameHalfOfBoard = ((prevCellYPosition < 0 && moveEndPosition.y < 0)
					|| (prevCellYPosition > 0 && moveEndPosition.y > 0));
			chip.useParabolaCurve = sameHalfOfBoard;
		}
    }

    public void ChipsSort()
    {
		// Sorts ascending by localIndex using the difference of the two values as the comparison.
		chips.Sort(delegate (ChipView c1, ChipView c2) { return c1.localIndex - c2.localIndex; });
		// Walking from the last chip to the first and moving each to sibling index 0 leaves the
		// hierarchy order equal to the list order, with chips[0] first.
		for (int i = chips.Count - 1; i >= 0; i--)
        {
            chips[i].transform.SetSiblingIndex(0);
        }
		UpdateChipsPositions();
	}

	public void UpdateChipsPositions(bool forceUpdate = false)
	{
        // The stack is compressed to fit within 200 units. With chipSize 120 and 3 chips, the
        // total of 360 exceeds 200, so the step is 66.7 and the offsets are 0, 66.7 and 133.3. A
        // single chip sits at 0.
        float maxSize = 200;
        float totalSize = chips.Count * chipSize;
        float size = chipSize;

        if (totalSize > maxSize)
        {
            size = maxSize / chips.Count;
        }

        for (int i = 0; i < chips.Count; i++)
        {
            RectTransform rect = chips[i].GetComponent<RectTransform>();
            float yPos = i * size;
            // Top-row cells stack downward, so their offsets are negated.
            if (topCell)
            {
                yPos = -yPos;
            }
            Vector2 newPosition = new Vector2(0, yPos);
            // A forced update also snaps the RectTransform at once. Otherwise only the ChipView's
            // own anchoredPosition field is set.
            if (forceUpdate)
            {
				rect.anchoredPosition = newPosition;
				chips[i].anchoredPosition = newPosition;
			}
            else
            {
				chips[i].anchoredPosition = newPosition;
			}            
        }
    }

	/// <summary>
	/// Returns the top of the stack, which is the last chip in the list, or null when the cell is
	/// empty.
	/// </summary>
	public ChipView LastChip()
	{
		if (chips.Count > 0)
			return chips[chips.Count - 1];
		else
			return null;
	}

	public void SelectLastChip()
	{
		ChipView chip = LastChip();
		if (chip != null)
		{
			GameObject.FindObjectOfType<BackgammonGameController>().SelectChip(chip);
		}
	}

	/// <summary>
	/// Lights the new skin's circle from moveAvailable so a highlighted point stays highlighted
	/// after switching boards, or when the same board is set again.
	/// </summary>
	public void SetCellView(BoardType boardType)
	{
		// Bar cells ignore skin changes and keep their previous boardType.
		if (boardBarView)
		{
			return;
		}
		this.boardType = boardType;
		switch (boardType)
		{
			case BoardType.OldBoard:
				{
					frameImage.gameObject.SetActive(false);

					circle.enabled = moveAvailable;
					circle2.enabled = false;
					circle.gameObject.SetActive(true);
				}
				break;
			case BoardType.WoodenBoard:
				{
					circle.gameObject.SetActive(false);

					circle2.enabled = moveAvailable;
					circle.enabled = false;
					frameImage.gameObject.SetActive(true);

				}
				break;
			default:
				break;
		}
	}

	void Update()
	{
		// The badge is rebuilt only when the count changes. chipsCount starts at 0, so an empty
		// cell never enters this branch.
		if (chipsCount != chips.Count)
		{
			chipsCount = chips.Count;
			// Shown at 4 or more chips. Its colours follow the top chip: for a white top chip the
			// background is whiteColor and the text is blackColor, and the colours are swapped for
			// any other chip colour.
			if (chipsCount > 3)
			{
				chipsCountContainer.gameObject.SetActive(true);
				chipsCountText.text = chipsCount.ToString();

				ChipView lastChip = LastChip();
				chipsCountContainer.GetComponent<Image>().color = lastChip.CurrentChipColor == ChipColor.White ? whiteColor : blackColor;
				chipsCountText.color = lastChip.CurrentChipColor == ChipColor.White ? blackColor : whiteColor;
				lastChipTransform = LastChip().transform;
			}
			else
			{
				chipsCountContainer.gameObject.SetActive(false);
			}
		}
		// While the badge is active it follows the top chip's position every frame.
		if (chipsCountContainer.activeSelf)
		{
			chipsCountContainer.transform.position = lastChipTransform.position;
		}
	}


}
