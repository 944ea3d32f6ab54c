/*
 * Turns pointer input into calls on the game controller: chip clicks, cell clicks, discards and
 * selection resets. Each frame Update gates input through ShortCheck for short backgammon and then
 * picks a mode. In one-touch mode, a press remembers a chip, and release hands it to
 * OneTouchChipMove; holding past a second sends a click instead. In default mode, a press clicks
 * the chip or cell at once. OnDrag then moves the chip registered by StartChipMoving, and release
 * resolves the drop target by raycast. movingChip, touchedChip, touchTimer and chipIsMoving are
 * shared across these paths.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChipMoveController : MonoBehaviour, IDragHandler
{
	public BackgammonGameController gameController;
	ChipView movingChip;
	public Camera boardCamera;
	bool chipIsMoving;
	ChipView touchedChip;
	float touchTimer;
	/// <summary>
	/// Hold duration in seconds that turns a one-touch press into a chip click.
	/// </summary>
	float touchTime = 1f;
	/// <summary>
	/// Cleared after each one-touch move and restored by an Invoke 0.25 s later, which ignores a
	/// second release inside that window.
	/// </summary>
	bool canMove = true;
	public void StartChipMoving(ChipView chip)
	{
		movingChip = chip;
		// Aligns the chip's target position with its current rect so the chip does not jump when
		// dragging starts.
		movingChip.anchoredPosition = movingChip.rectTransform.anchoredPosition;
	}

	public void ResetMovingChip()
	{
		// Clears pending touch state and sends any registered chip back to its cell.
		touchedChip = null;
		touchTimer = 0;
		if (movingChip != null)
		{
			movingChip.BackToCell();
			movingChip = null;
			chipIsMoving = false;
		}
	}

	void Update()
	{
		if (gameController == null)
		{
			return;
		}
		if (gameController is ShortBackgammon.ShortBackgammonGameController)
		{
			if (!ShortCheck())
			{
				return;
			}
		}

		// The one-touch path runs only while no chip is registered for dragging. Once movingChip
		// is set, the default path runs even when the option is on.
		if (movingChip == null && ApplicationSettings.GetOneTouchMoveOption())
		{
			OneTouchChipMove();
		}
		else
		{
			DefaultChipMove();
		}

	}

	void OneTouchChipMove()
	{
		if (Input.GetMouseButtonDown(0))
		{
			var raycastResults = FindObjectOfType<UIRaycaster>().Raycast();
			ChipView chip = null;
			CellView cell = null;
			DiscardedChips discardedChips = null;
			// Later hits overwrite earlier ones, so for each component type the last hit that
			// carries it wins.
			foreach (var rc in raycastResults)
			{
				ChipView tempChip = rc.gameObject.GetComponentInParent<ChipView>();
				if (tempChip != null)
				{
					chip = tempChip;
				}
				CellView tempCell = rc.gameObject.GetComponentInParent<CellView>();
				if (tempCell != null)
				{
					cell = tempCell;
				}
				DiscardedChips tempDisContainer = rc.gameObject.GetComponentInParent<DiscardedChips>();
				if (tempDisContainer != null)
				{
					discardedChips = tempDisContainer;
				}
			}

            // A chip takes priority over a cell, and a cell over the discard area. Touching a cell
            // picks its top chip, which is null for an empty cell.
            if (chip != null)
			{
				touchedChip = chip;
			}
			else if (cell != null)
			{
				touchedChip = cell.LastChip();
			}
			else
			{
				if (discardedChips != null)
				{
					gameController.DiscardChip();
				}
				if (movingChip != null)
				{
					if (movingChip.Cell != null)
					{
						movingChip.Cell.AddChip(movingChip);
					}
					movingChip = null;
				}
				gameController.ResetChipSelection();
				gameController.Board.ResetCellsHighlight();
			}
		}

		if (Input.GetMouseButton(0) && touchedChip != null)
		{
			touchTimer += Time.deltaTime;
			// Accumulates frame time while the button is held. At 60 fps roughly 61 frames pass 1
			// s and send a click, and the reset repeats this once per second while the press
			// continues.
			if (touchTimer > touchTime)
			{
				touchTimer = 0;
				gameController.OnChipClick(touchedChip);
			}
		}

		if (Input.GetMouseButtonUp(0))
		{
			if (movingChip != null)
			{
				// While a chip is registered for dragging, the release leaves touchedChip and the
				// timer as they are.
				return;
			}

			if (touchedChip != null)
			{
				if (canMove)
				{
					gameController.OneTouchChipMove(touchedChip);
					touchedChip = null;
					canMove = false;
					Invoke("SetCanMoveToTrue", 0.25f);
				}
				else
				{
					touchedChip = null;
				}
			}
			touchTimer = 0;
		}
	}

	void SetCanMoveToTrue()
	{
		canMove = true;
	}

	void DefaultChipMove()
	{
		if (Input.GetMouseButtonUp(0) && movingChip != null)
		{
			// A touch left over from the one-touch path only clears itself here. movingChip stays
			// set for the next release.
			if (touchedChip != null)
			{
				touchedChip = null;
				return;
			}

			if (chipIsMoving)
			{
				chipIsMoving = false;

				var raycastResults = FindObjectOfType<UIRaycaster>().Raycast();
				CellView cell = null;
				DiscardedChips discardedChips = null;

				foreach (var rc in raycastResults)
				{
					CellView tempCell = rc.gameObject.GetComponentInParent<CellView>();
					// Takes the first hit that is another cell or the discard area. Hits on the
					// chip's own cell are skipped, so dropping a chip back where it came from
					// yields no target.
					if (tempCell != null && tempCell != movingChip.Cell)
					{
						cell = tempCell;
						break;
					}
					DiscardedChips tempDisContainer = rc.gameObject.GetComponentInParent<DiscardedChips>();
					if (tempDisContainer != null)
					{
						discardedChips = tempDisContainer;
						break;
					}
				}

				if (movingChip.Cell != null)
				{
					// The chip is returned to its cell before the controller handles the drop
					// target.
					movingChip.BackToCell();
				}

				if (cell != null)
				{
					gameController.OnCellClick(cell);
				}				
				else
				{
					if (discardedChips != null)
					{
						gameController.DiscardChip();
					}

					gameController.ResetChipSelection();
					gameController.Board.ResetCellsHighlight();
				}
			}
			else
			{
				// A release without any drag simply returns the chip.
				movingChip.BackToCell();
			}
			movingChip = null;
		}

		// Uses the same hit resolution as the one-touch press but clicks the chip or cell
		// immediately.
		if (Input.GetMouseButtonDown(0))
		{
			var raycastResults = FindObjectOfType<UIRaycaster>().Raycast();
            ChipView chip = null;
            CellView cell = null;
            DiscardedChips discardedChips = null;
            foreach (var rc in raycastResults)
			{
                ChipView tempChip = rc.gameObject.GetComponentInParent<ChipView>();
                if (tempChip != null)
                {
                    chip = tempChip;
                }
                CellView tempCell = rc.gameObject.GetComponentInParent<CellView>();
                if (tempCell != null)
                {
                    cell = tempCell;
                }
                DiscardedChips tempDisContainer = rc.gameObject.GetComponentInParent<DiscardedChips>();
				if (tempDisContainer != null)
				{
                    discardedChips = tempDisContainer;
                }
                
            }

            if (chip != null)
			{
				gameController.OnChipClick(chip);
			}
			else if (cell != null)
			{
				gameController.OnCellClick(cell);
			}
			else
			{
				if (discardedChips != null)
				{
					gameController.DiscardChip();
				}
				if (movingChip != null)
				{
					if (movingChip.Cell != null)
					{
						movingChip.Cell.AddChip(movingChip);
					}
					movingChip = null;
				}
				gameController.ResetChipSelection();
				gameController.Board.ResetCellsHighlight();
			}
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		// The first drag after a one-touch press turns the pending touch into a click and cancels
		// the hold timer.
		if(touchedChip != null)
		{
			touchTimer = 0;
			if(movingChip == null)
			{
				gameController.OnChipClick(touchedChip);
			}
			touchedChip = null;
		}
		if (movingChip != null)
		{
			// Marks a real drag so that release resolves a drop target. The chip follows the
			// pointer in world space with z set to 0, and its target position is synced so the
			// layout does not pull it back.
			chipIsMoving = true;
			movingChip.Selected = false;
			Vector3 newPosition = boardCamera.ScreenToWorldPoint(eventData.position);
			newPosition.z = 0;
			movingChip.transform.position = newPosition;
			movingChip.anchoredPosition = movingChip.rectTransform.anchoredPosition;
		}
	}

	/// <summary>
	/// Blocks input unless the local player is in the game, the state is "PlayerMove", it is that
	/// player's turn, no auto discard is running and dice numbers exist. A disconnect during a drag
	/// drops both the selection and the dragged chip.
	/// </summary>
	bool ShortCheck()
	{
		var shortBackgammonController = (ShortBackgammon.ShortBackgammonGameController)gameController;
		if(shortBackgammonController == null)
		{
			return true;
		}
		if(!shortBackgammonController.LocalPlayerInGame)
		{
			return false;
		}
		if(shortBackgammonController.game.gameState != "PlayerMove")
		{
			return false;
		}
		if(!shortBackgammonController.LocalPlayerIsMoving)
		{
			return false;
		}
        if( shortBackgammonController.autoDiscardInProccess)
        {
			return false;
        }
		if(!shortBackgammonController.game.HasDiceNumbers)
		{
			return false;
		}

		if (movingChip != null)
		{
			if (shortBackgammonController.localPlayerDisconnected || shortBackgammonController.opponentWasDisconnected)
			{ 
				gameController.ResetChipSelection();
				gameController.Board.ResetCellsHighlight();
				chipIsMoving = false;
				movingChip = null;
				return false;
			}
		}
		return true;
	}

}
