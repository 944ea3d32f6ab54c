/*
 * Animates a dice object. SetValue picks a target rotation from the serialized rotations list, and
 * SetPosition picks a target transform. Update then eases the object's position and the dice
 * child's rotation toward those targets every frame. Until SetPosition runs, the position target
 * is the board controller's MiddlePlayerDicePosition.
 */
using System.Collections.Generic;
using UnityEngine;


public class DoubleDice : MonoBehaviour
{
    [SerializeField] private List<Quaternion> rotations;

    [SerializeField] private Transform dice;
    [SerializeField] private Transform targetMiddlePosition => boardsController.MiddlePlayerDicePosition;
    [SerializeField] private Transform targetPosition;

    [SerializeField] private BoardsController boardsController;

    private Quaternion targetQuaternion;
    private int currentValue;

    public bool positionWasSet;

    public void SetValue(int value)
    {
        currentValue = value;
        // Maps 2, 4, 8, 16, 32 and 64 to indices 0 to 5, so rotations needs six entries.
        // SetValue(8) gives index 2, and any other value, including the 0 sent by Reset, falls
        // back to index 0.
        int index = System.Array.IndexOf(new int[] {2, 4, 8, 16, 32, 64}, currentValue);
        if (index == -1)
            index = 0;
        
        targetQuaternion = rotations[index];
    }

    public void SetPosition(Transform target)
    {
        positionWasSet = true;
        targetPosition = target;
    }

    public void Reset(Transform middlePosition)
    {
        SetPosition(middlePosition);
        // Reset leaves positionWasSet true with the given middle transform, so the board
        // controller's middle position is no longer used as the target.
        SetValue(0);
        
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (positionWasSet)
        {
            if (transform.position != targetPosition.position)
                transform.position = Vector3.Lerp(transform.position, targetPosition.position, Time.deltaTime*5);
        }
        else
        {
            if (transform.position != targetMiddlePosition.position)
                transform.position = Vector3.Lerp(transform.position, targetMiddlePosition.position, Time.deltaTime*5);
        }

        if(dice.rotation != targetQuaternion)
            dice.rotation = Quaternion.Lerp(dice.rotation, targetQuaternion, Time.deltaTime*5);
    }
}
