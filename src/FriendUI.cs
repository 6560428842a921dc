/*
 * Lists the player's friends and lets the player add a friend, delete one or open a chat with one.
 * The list is drawn lazily from Update: while main is active and isFriendsListDisplayed is false,
 * DisplayFriends rebuilds the rows from CacheSvc.friendsList and the flag is set.
 * RefreshFriendList, also hooked to FriendSys.FriendsListUpdated, only clears the flag so the next
 * frame redraws. Each row loads its avatar asynchronously and opens a context menu on right-click.
 * The menu's buttons either set cacheSvc.FriendChat and switch to ChatUI, or delete the friend and
 * re-request the list.
 */
using Protocol;
using Protocol.Body;
using Protocol.DBModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Assets.Scripts._01Commd;

public class FriendUI : UIRoot
{
    [SerializeField] private Button btn_close;
    [SerializeField] private Button btn_add;
    [SerializeField] private Button btn_request;
    [SerializeField] private InputField UId;

    [SerializeField] private GameObject main;
    [SerializeField] private GameObject friendItemPrefab;
    [SerializeField] private Transform contentTransform;
    [SerializeField] private GameObject contextMenuPrefab;
    private GameObject currentContextMenu;
    private bool isFriendsListDisplayed;

    private void Start()
    {
        btn_close.onClick.AddListener(OnBtnCloseClick);
        UId.text = "";
        btn_add.onClick.AddListener(OnAddClick);
        btn_request.onClick.AddListener(OnRequestClick);
        MonoSingleton<FriendSys>.Instance.FriendsListUpdated += RefreshFriendList;
    }

    private void OnBtnCloseClick()
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();
    }

    private void OnAddClick()
    {
        // Empty input is rejected, and the own UID is compared as text against the field.
        if (UId.text == "")
        {
            MessageManager.Instance.ShowMessage("好友UId不能为空", Color.green);
            return;
        }

        if (UId.text == cacheSvc.UId.ToString())
        {
            MessageManager.Instance.ShowMessage("不能添加自己为好友", Color.green);
            return;
        }

        netSvc.SendMsg(new Protocol.Msg()
        {
            cmd = Protocol.CMD.ReqAddFriend,
            reqAddFriend = new ReqAddFriend
            {
                UId = cacheSvc.UId,
                FriendUId = long.Parse(UId.text),
            }
        });
        // The list is re-requested after the add; RefreshFriendList then redraws from whatever the
        // cache holds at that moment.
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqFriends,
            reqFriends = new ReqFriedns
            {
                UId = cacheSvc.UId,
            }
        });
        RefreshFriendList();
    }

    private void OnRequestClick()
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<NotUI>();
    }
    private void Update()
    {
        // 当界面显示且未显示好友列表时，显示好友列表
        if (main.activeSelf &&!isFriendsListDisplayed)
        {
            DisplayFriends();
            // Set after drawing so there is one draw per reset; no redraw happens until
            // RefreshFriendList clears it again.
            isFriendsListDisplayed = true;
        }
    }

    private void DisplayFriends()
    {
        // With a null list the old rows stay, and Update still sets the flag.
        if (MonoSingleton<CacheSvc>.Instance.friendsList != null)
        {
            // 清空旧的好友列表
            foreach (Transform child in contentTransform)
            {
                Destroy(child.gameObject);
            }

            foreach (var friend in MonoSingleton<CacheSvc>.Instance.friendsList)
            {
                GameObject friendItem = Instantiate(friendItemPrefab, contentTransform);
                friendItem.transform.Find("uid").GetComponent<Text>().text = friend.FriendUId.ToString();
                friendItem.transform.Find("name").GetComponent<Text>().text = friend.roleName.ToString();

                // An empty progress handler, passed only because DownloadImage takes one.
                void OnDownloadPrg(float prg)
                {
                }

                // The download may finish after the row was destroyed by a redraw or a delete;
                // Unity's overloaded == makes a destroyed object compare equal to null, so such a
                // row is skipped.
                httpSvc.DownloadImage(friend.Head, OnDownloadPrg, (tex) =>
                {
                    // 只有在 friendItem 还存在的情况下才更新
                    if (friendItem != null)
                    {
                        friendItem.transform.Find("RawImage").GetComponent<RawImage>().texture = tex;
                    }
                }, OnFailed);

                // Rows are not buttons, so an EventTrigger is attached; PointerClick fires for any
                // mouse button, and the handler keeps only right clicks.
                EventTrigger trigger = friendItem.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                // Captures this iteration's friend and row, so each menu acts on the row that was
                // clicked.
                entry.callback.AddListener((eventData) => OnFriendItemRightClick((PointerEventData)eventData, friend, friendItem));
                trigger.triggers.Add(entry);
            }
        }

        void OnFailed(string error)
        {
        }
    }

    private void OnFriendItemRightClick(PointerEventData eventData, Friends friend, GameObject friendItem)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The previous menu is destroyed first, so at most one menu is open.
            if (currentContextMenu != null)
            {
                Destroy(currentContextMenu);
            }

            // Parented to this UI and placed at the mouse position.
            currentContextMenu = Instantiate(contextMenuPrefab, transform);
            currentContextMenu.transform.position = Input.mousePosition;
            // 添加右键菜单选项
            currentContextMenu.transform.Find("ChatBtn").GetComponent<Button>().onClick.AddListener(() => OnChatButtonClick(friend));
            currentContextMenu.transform.Find("DeleBtn").GetComponent<Button>().onClick.AddListener(() => OnDeleteButtonClick(friend, friendItem));
            // The lambda reads the field at click time, so it closes whichever menu is current
            // then.
            currentContextMenu.transform.Find("closeBtn").GetComponent<Button>().onClick.AddListener(() => OnDestroyContextMenu(currentContextMenu));
        }
    }

    private void OnChatButtonClick(Friends friend)
    {
        // Must be set before switching, because ChatUI.OnShow reads FriendChat to pick the
        // conversation.
        cacheSvc.FriendChat = friend.FriendUId;
        MonoSingleton<UIMgr>.Instance.SwitchUI<ChatUI>();
    }

    private void OnDeleteButtonClick(Friends friend, GameObject friendItem)
    {
        Debug.Log("删除好友: " + friend.roleName);
        netSvc.SendMsg(new Protocol.Msg()
        {
            cmd = Protocol.CMD.ReqDeleFriend,
            reqDeleFriend = new ReqDeleFriend
            {
                UId = cacheSvc.UId,
                FriendUId = friend.FriendUId,
            }
        });
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqFriends,
            reqFriends = new ReqFriedns
            {
                UId = cacheSvc.UId,
            }
        });
        // The row is removed at once, without waiting for the server's reply.
        Destroy(friendItem);
    }

    private void OnDestroyContextMenu(GameObject currentContextMenu)
    {
        Destroy(currentContextMenu);
    }
    private void RefreshFriendList()
    {
        // Nothing is drawn here; Update redraws on the next frame while main is active.
        isFriendsListDisplayed = false; // 重置标志以重新加载好友列表
    }
}
