/*
 * Fetches a club's messages from the server and shows them in a virtualized scroller, with unread
 * messages ahead of read ones. Read state lives on the device as a JSON list in PlayerPrefs.
 * GetHistory rebuilds the read-id set from that list when a response arrives, and ReadMessage
 * appends to it and refreshes the club menu's unread badge. Enabling the object reloads the club
 * role flags and refetches, and disabling it empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedUI; 
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System;

/// <summary>
/// One stored read mark, as serialized into the PlayerPrefs list.
/// </summary>
[Serializable]
public class ReadMessageData
{
    public long ClubId;
    public long MessageId;
}

[Serializable]
public class MessagesListResponse : ServerResponse
{
    public MessagesListItemData[] content;
}

/// <summary>
/// One message as returned by the server; ts is a millisecond count since the Unix epoch, sent as a
/// string.
/// </summary>
[Serializable]
public class MessagesListItemData
{
    public long id;

    public string ts;

    public string subj;

    public string avatar;

    public string sender;

    public string message;

    public bool only_agents;

    public long sender_id;

    public string sender_name;
}

public class MessagesList : MonoBehaviour, IEnhancedScrollerDelegate 
{
    protected NetworkHelper networkHelper = new NetworkHelper();

    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;
    public GameObject textNoHistory;
    public GameObject loadingIndicator;
    public Button createMessageButton;

    private bool owner;
    private bool agent;

    private string clubHash;

    /// <summary>
    /// Backing rows for the scroller, in display order; the scroller reads them by index through
    /// the delegate methods.
    /// </summary>
    private SmallList<MessagesListItemData> _data = new SmallList<MessagesListItemData>();

    /// <summary>
    /// Ids marked read on this device, refilled on each fetch and used both for ordering and for
    /// the read flag passed to each cell.
    /// </summary>
    private List<long> readedMessages = new List<long>();

    public static int unreadMessagesCount;

    public ClubMenu clubMenu;

    protected void Start () 
	{
        scroller.Delegate = this;
        createMessageButton.onClick.AddListener(CreateMessage);
    }

    private void OnEnable()
    {
        ClubController clubController = FindObjectOfType<ClubController>();
        owner = clubController.creator;
        agent = clubController.agent;
        clubHash = clubController.club_hash;
        // Only owners and agents can start a new message.
        createMessageButton.gameObject.SetActive(owner || agent);
        GetHistory();
    }

    private void CreateMessage()
    {
        MessageForm form = PopupsController.GetPopup<MessageForm>();
        form.CreateMessage(clubHash, owner);
        // After a message is sent, the list is refetched through UpdateList.
        form.onMessageSend += UpdateList;
    }

    private void UpdateList()
    {
        // Re-runs the enable logic so that role flags and the club hash are re-read before the
        // fetch.
        OnEnable();
    }

    public void CleanHistory()
    {
        _data.Clear();
        scroller.ReloadData();
    }

    private void OnDisable()
    {
        CleanHistory();
    }

    protected void GetHistory() 
	{
        // Clearing before the request keeps stale rows from showing; the scroller is only reloaded
        // after the response arrives.
        _data.Clear();
        loadingIndicator.SetActive(true);
        textNoHistory.SetActive(false);

        string club_hash = GetComponentInParent<ClubController>().club_hash;
        string user_hash = UserInfo.UserHash;
        ClubServerRequest req = new ClubServerRequest
        {
            user_hash = user_hash,
            club_hash = club_hash
        };
        string request = JsonUtility.ToJson(req);
        StartCoroutine(networkHelper.Post("service/client/get_club_messages", request, (string response) =>
        {
            loadingIndicator.SetActive(false);
            // Read ids are matched by MessageId alone; the stored ClubId is not consulted here.
            readedMessages.Clear();
            foreach (var readData in GetReadMessagesIds())
            {
                readedMessages.Add(readData.MessageId);
            }
            MessagesListResponse server_response = JsonUtility.FromJson<MessagesListResponse>(response);
            // Two passes keep the server order within each group, placing unread first and then
            // read; for example, server order A,B,C with B read shows A,C,B.
            foreach (var item in server_response.content)
            {
                if (!readedMessages.Contains(item.id))
                {
                    _data.Add(item);
                }
            }
            foreach (var item in server_response.content)
            {
                if (readedMessages.Contains(item.id))
                {
                    _data.Add(item);
                }
            }

            // The empty-state text shows only when the response had no messages.
            textNoHistory.SetActive(_data.Count == 0);
            scroller.ReloadData();
        }));
	}

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return _data.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same fixed height of 140.
        return 140;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        MessagesListItem cellView = scroller.GetCellView(cellViewPrefab) as MessagesListItem;
        var item = _data[dataIndex];
        DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        // Dividing by 1000 turns milliseconds into seconds, so "2500" adds 2.5 seconds to the
        // epoch; the result is formatted without any time-zone conversion.
        dateTime = dateTime.AddSeconds(Convert.ToDouble(item.ts) / 1000);

        cellView.Init(item.id, item.only_agents, item.avatar, item.sender, item.sender_name, item.sender_id, dateTime.ToString("dd-MM-yyyy\nHH:mm:ss"), item.subj, item.message, readedMessages.Contains(item.id), owner);
        return cellView;
    }

    public static List<ReadMessageData> GetReadMessagesIds()
    {
        string json = PlayerPrefs.GetString("readMessagesIds");
        List<ReadMessageData> list = new List<ReadMessageData>();
        if (!string.IsNullOrEmpty(json))
        {
            // An empty or absent key yields an empty list rather than a parse.
            list = JsonUtility.FromJson<ReadMessagesList>(json).list;
        }
        return list;
    }

    public void ReadMessage(long id)
    {
        ReadMessagesList readMessages = new ReadMessagesList();
        string json = PlayerPrefs.GetString("readMessagesIds");
        if (!string.IsNullOrEmpty(json))
        {
            readMessages = JsonUtility.FromJson<ReadMessagesList>(json);
        }
        var readData = new ReadMessageData();
        readData.ClubId = GetComponentInParent<ClubController>().ClubId;
        readData.MessageId = id;
        // The id is appended as-is, without checking whether it is already present.
        readMessages.list.Add(readData);
        PlayerPrefs.SetString("readMessagesIds", JsonUtility.ToJson(readMessages));

        ClubController clubController = GetComponentInParent<ClubController>();
        // The badge count comes from UserDataManager with the club's known message ids, after the
        // new read mark has been saved.
        int count = UserDataManager.Instance.GetUnreadMessagesCountForClub(clubController.ClubId, clubController.messagesIds);
        clubMenu.SetUnreadedMessagesCount(count);
        Debug.Log("Undread message count: " + count);
    }
}
