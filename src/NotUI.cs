/*
 * Panel listing pending friend requests. Showing it asks the server for them. When NotSys raises
 * FriendsNotListUpdated, isDisplayed is cleared, and the next Update with Panel active rebuilds
 * the rows from CacheSvc.FriendRequests. Each row's Accept or Reject button sends the matching
 * request carrying the request's Id and removes that row. Closing the panel requests the friend
 * list and switches to FriendUI.
 */
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Windows;

public class NotUI : UIRoot
{
    [SerializeField] private GameObject Panel;
    [SerializeField] private GameObject NotItemPrefab;
    [SerializeField] private Transform Transform;
    [SerializeField] private Button btn_close;
    private bool isDisplayed = false;

    void Start()
    {
        MonoSingleton<NotSys>.Instance.FriendsNotListUpdated += RefreshRequestList;
        btn_close.onClick.AddListener(OnBtnCloseClick);
    }

    protected override void OnShow()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqGetFriendRqequests,
            reqGetFriendRequests = new Protocol.Body.ReqGetFriendRequests
            {
                UserId = cacheSvc.UId,
            }
        }) ;
    }

    private void OnBtnCloseClick()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqFriends,
            reqFriends = new Protocol.Body.ReqFriedns
            {
                UId = cacheSvc.UId
            }
        });
        MonoSingleton<UIMgr>.Instance.SwitchUI<FriendUI>();
    }

    void Update()
    {
        // The flag limits the rebuild to once per update notification instead of every frame. The
        // first active frame also builds, because isDisplayed starts false.
        if (Panel.activeSelf && !isDisplayed)
        {
            DisplayRequests();
            isDisplayed = true;
        }
    }

    void DisplayRequests()
    {
        // When the cached list is null, the existing rows are left untouched.
        if (MonoSingleton<CacheSvc>.Instance.FriendRequests != null)
        {
            foreach (Transform child in Transform)
            {
                Destroy(child.gameObject);
            }

            foreach (FriendRequestDTO request in MonoSingleton<CacheSvc>.Instance.FriendRequests)
            {
                GameObject requestItem = Instantiate(NotItemPrefab, Transform);
                requestItem.transform.Find("uid").GetComponent<Text>().text = request.SenderId.ToString();
                // The lambdas capture this iteration's request and row, so each button acts only
                // on its own entry.
                requestItem.transform.Find("Accept").GetComponent<Button>().onClick.AddListener(() => OnAcceptButtonClick(request, requestItem));
                requestItem.transform.Find("Reject").GetComponent<Button>().onClick.AddListener(() => OnRejectButtonClick(request, requestItem));
            }
        }
    }

    private void OnAcceptButtonClick(FriendRequestDTO request, GameObject requestItem)
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqAcceptFriend,
            reqAcceptFriend = new Protocol.Body.ReqAcceptFriend
            {
                RequestId = request.Id,
            }
        });
        // The row is removed right after sending, without waiting for a reply.
        Destroy(requestItem);
    }

    private void OnRejectButtonClick(FriendRequestDTO request, GameObject requestItem)
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqRejectFriend,
            reqRejectFriend = new Protocol.Body.ReqRejectFriend
            {
                RequestId = request.Id,
            }
        });
        Destroy(requestItem);
    }

    void RefreshRequestList()
    {
        isDisplayed = false;
    }
}
