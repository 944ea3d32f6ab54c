/*
 * A singleton holding the signed-in user's profile, goods and game subscriptions. They are filled
 * by three POST calls that each send the user hash and run as coroutines on this object. On
 * success a call overwrites its fields and invokes its Action, and on failure it invokes an error
 * Action. Properties derive registration state, the time-bank count and whether the random-input
 * item has not yet expired. GetUnreadMessagesCountForClub compares a club's message ids with
 * MessagesList's read records.
 */
using UnityEngine;

using System;

using System.Collections.Generic;

public class UserDataManager : SingletonBehaviour<UserDataManager>
{
    public Action userDataUpdated;
    public Action userDataUpdateError;

    public Action userGoodsUpdated;
    public Action userGoodsUpdateError;

    public Action<SubscriptionData[]> subsListUpdated;

    /// <summary>
    /// Holds localized incomplete-registration text instead of the number whenever status is not 2.
    /// </summary>
    public string phone = "";
    public string userName = "";
    public SubscriptionData[] subs;
    /// <summary>
    /// Set when a request is sent, before any response arrives.
    /// </summary>
    public bool subsListWasUpdatedOnce;
    public long id;
    public float gold;
    /// <summary>
    /// Filled from the response field "amount".
    /// </summary>
    public float diamond;
    public string avatar = "";
    public int androidVersion;
    public int iosVersion;
    public int winVersion;
    public int status;
    public bool email_confirmed;
    public string email;
    public float participantMoney;

    public UserGoodsItem[] userGoods;

    public int[] game_types;

    /// <summary>
    /// True only when a random-input item exists and its expiry, read as milliseconds since the
    /// Unix epoch, is later than DateTime.Now. For example an expiry one second ahead gives true.
    /// </summary>
    public bool rngInputAvailable
    {
        get
        {
            UserGoodsItem item = RngInputGoodsItem;

            if (item != null)
            {
                DateTime readDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
                readDateTime = readDateTime.AddSeconds(Convert.ToDouble(item.product_expiry_date) / 1000);

                if ((readDateTime - DateTime.Now).TotalMilliseconds > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Returns the first item with product_type 2 and a non-empty expiry date. Items of that type
    /// without a date are passed over.
    /// </summary>
    public UserGoodsItem RngInputGoodsItem
    {
        get
        {
            foreach (UserGoodsItem item in this.userGoods)
            {
                if (item.product_type == 2 && !string.IsNullOrEmpty(item.product_expiry_date))
                {
                    return item;
                }
            }
            return null;
        }
    }

    public bool FullRegistration
    {
        get
        {
            // Status 2 is the only value counted as full registration.
            return status == 2;
        }
    }

    public int TimeBanksCount
    {
        // Returns product_count of the first item with product_type 1, or 0 when there is none.
        get
        {
            foreach (UserGoodsItem item in this.userGoods)
            {
                if (item.product_type == 1)
                {
                    return item.product_count;
                }
            }
            return 0;
        }
        set
        {
            foreach (UserGoodsItem item in this.userGoods)
            {
                if (item.product_type == 1)
                {
                    item.product_count--;
                }
            }
        }
    }

    NetworkHelper networkHelper = new NetworkHelper();

    [System.Serializable]
    private class InfoServerResponse : ServerResponse
    {
        /// <summary>
        /// Only the first element is read.
        /// </summary>
        public Info[] content;
    }

    [System.Serializable]
    private class Info
    {
        public string phone = "";
        public string name = "";
        public string avatar = "";
        public string email = "";
        public float gold;
        public float amount;
        public long id;
        /// <summary>
        /// Stored as androidVersion.
        /// </summary>
        public int actual_version;
        public int ios_version;
        public int win_version;
        public bool email_confirmed;
        public int status;
    }

    [System.Serializable]
    public class UserGoodsResponse : ServerResponse
    {
        public UserGoodsItem[] content;
    }

    [System.Serializable]
    public class UserGoodsItem
    {
        //1 - Time bank
        //2 - random input
        public long product_type;
        public long product_id;
        public int product_count;
        public string product_expiry_date = "";
    }

    /// <summary>
    /// Posts the user hash, parses the reply as InfoServerResponse and, on success, copies the
    /// first record into the public fields before invoking userDataUpdated.
    /// </summary>
    public void UpdateUserData()
    {
        Debug.Log("Update user data");

        ServerRequest request = new ServerRequest();
        request.user_hash = UserInfo.UserHash;
        string jsonRequest = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/client/get_info", jsonRequest,
            response =>
            {
                InfoServerResponse serverResponse = JsonUtility.FromJson<InfoServerResponse>(response);

                if (serverResponse.success)
                {
                    Info info = serverResponse.content[0];

                    // Set before phone, because FullRegistration reads status to decide what phone
                    // holds.
                    status = info.status;
                    phone = FullRegistration ? info.phone : LocalizationManager.LangDictionary["TopMenu.IncompleteRegistration"];
                    userName = info.name;
                    id = info.id;
                    gold = info.gold;
                    diamond = info.amount;
                    avatar = info.avatar;
                    androidVersion = info.actual_version;
                    iosVersion = info.ios_version;
                    winVersion = info.win_version;
                    email_confirmed = info.email_confirmed;
                    email = info.email;

                    // Records the time of this response on the AMQP connection manager.
                    AMQPConnectionManager.Instance.LastMessageTime = Time.time;

                    if (userDataUpdated != null)
                    {
                        userDataUpdated();
                    }
                }
                else
                {
                    // A reply that parses but reports failure invokes the error Action, then logs.
                    if (userDataUpdateError != null) userDataUpdateError();
                    Debug.LogError("User data update error");
                }
            },
            error =>
            {
                if (userDataUpdateError != null) userDataUpdateError();
            }));
    }

    public void UpdateUserGoods()
    {
        string hash = UserInfo.UserHash;
        ServerRequest request = new ServerRequest();
        request.user_hash = hash;
        string jsonRequest = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/client/get_user_goods", jsonRequest,
            response =>
            {
                UserGoodsResponse serverResponse = JsonUtility.FromJson<UserGoodsResponse>(response);

                if (serverResponse.success)
                {
                    // Replaces the whole goods array, so the derived goods properties read the new
                    // list.
                    this.userGoods = serverResponse.content;

                    if (userGoodsUpdated != null) userGoodsUpdated();
                }
                else
                {
                    Debug.LogError("Goods update error");
                    if (userGoodsUpdateError != null) userGoodsUpdateError();
                }
            },
            error =>
            {
                if (userDataUpdateError != null) userDataUpdateError();
            }));
    }

    /// <summary>
    /// Resets only the profile fields. userGoods, subs, participantMoney and subsListWasUpdatedOnce
    /// keep their values.
    /// </summary>
    public void Clear()
    {
        phone = "";
        userName = "";
        id = 0;
        gold = 0;
        diamond = 0;
        avatar = "";
        androidVersion = 0;
        iosVersion = 0;
        winVersion = 0;
        status = 0;
        email_confirmed = false;
        email = "";
    }

    /// <summary>
    /// Collects the read ids recorded for this club, then counts the ids in allClubmessagesIds that
    /// are not among them. Duplicates count each time. For example read {1,2} and all {1,2,3,3}
    /// gives 2.
    /// </summary>
    public int GetUnreadMessagesCountForClub(long clubId, long[] allClubmessagesIds)
    {
        List<long> readMessagesPerClub = new List<long>();
        int unreadMessages = 0;
        foreach (ReadMessageData data in MessagesList.GetReadMessagesIds())
        {
            if (data.ClubId == clubId)
            {
                readMessagesPerClub.Add(data.MessageId);
            }
        }
        foreach (long id in allClubmessagesIds)
        {
            if (!readMessagesPerClub.Contains(id))
            {
                unreadMessages++;
            }
        }
        return unreadMessages;
    }

    /// <summary>
    /// On success subs becomes the returned array, and on a failed reply it becomes empty.
    /// subsListUpdated receives subs in every case.
    /// </summary>
    public void UpdateSubscribtionsList()
    {
        subsListWasUpdatedOnce = true;
        SubscribtionRequest request = new SubscribtionRequest();
        request.user_hash = UserInfo.UserHash;
        string jsonRequest = JsonUtility.ToJson(request);

        StartCoroutine(networkHelper.Post("service/client/get_game_subscriptions", jsonRequest,
            response =>
            {
                SubscriptionListResponse serverResponse = JsonUtility.FromJson<SubscriptionListResponse>(response);

                if (serverResponse.success)
                {
                    subs = serverResponse.content;
                }
                else
                {
                    subs = new SubscriptionData[] { };
                }

                if (subsListUpdated != null) subsListUpdated(subs);
            },
            error =>
            {
                // A network failure gives the same empty list as a failed response.
                subs = new SubscriptionData[] { };
                if (subsListUpdated != null) subsListUpdated(subs);
            }));
    }
}

/// <summary>
/// Reply shape for the subscriptions request, with content read into subs.
/// </summary>
[Serializable]
public class SubscriptionListResponse : ServerResponse
{
    public SubscriptionData[] content;
}
