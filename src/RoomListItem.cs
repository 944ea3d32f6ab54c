/*
 * Hooks a Button on the same object, if there is one, to JoinRoom; Setup takes a callback that
 * receives the item.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class RoomListItem : MonoBehaviour
{
	private void Start()
	{
		Button btn = GetComponent<Button>();
		if (btn != null)
		{
			btn.onClick.AddListener(JoinRoom);
		}
	}

    public delegate void JoinRoomDelegate(RoomListItem item);

	public void Setup(JoinRoomDelegate _joinRoomCallback)
    {
       
    }

    public void JoinRoom()
    {
      
    }
}
