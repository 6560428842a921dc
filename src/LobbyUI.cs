/*
 * Main lobby screen: shows the user's name and avatar, sends matchmaking, logout, confirm,
 * friends, task and bag requests, and switches to the friend, task and bag screens. Button clicks
 * only send requests. The visible match state changes only through the public methods MatchStart,
 * MatchClose, MatchComplete, MatchDisband, UpdateConfirm, ResetUI and ReconnectConfirm. Of these,
 * the class itself calls only MatchComplete and UpdateConfirm, from ReconnectConfirm. Starting a
 * match shows the match panel, and completion shows the confirm panel with avatars and a ready
 * count. Disbanding or resetting brings back the start button.
 */
using System.Linq;
using Assets.Scripts._01Commd;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 主城UI
/// </summary>
public class LobbyUI : UIRoot
{
    [SerializeField]
    private RawImage image_head;
    [SerializeField]
    private Text text_name;
    [SerializeField]
    private Button btn_matchstart;
    [SerializeField]
    private Button btn_logout;

    [Header("匹配UI")]
    [SerializeField]
    private GameObject match_panel;
    [SerializeField]
    private Button btn_matchclose;

    [Header("确认准备UI")]
    [SerializeField]
    private GameObject confirm_panel;
    [SerializeField]
    private Text text_confirmCount;
    [SerializeField]
    private RawImage[] image_headArr;
    [SerializeField]
    private Button btn_confirm;
    [SerializeField]
    private Button btn_friend;
    [SerializeField]
    private Button btn_task;
    [SerializeField]
    private Button btn_bag;

    private void Start()
    {
        btn_logout.onClick.AddListener(OnLogoutClick);
        btn_matchstart.onClick.AddListener(OnMatchStartClick);
        btn_matchclose.onClick.AddListener(OnMatchCloseClick);
        btn_confirm.onClick.AddListener(OnConfirmClick);
        btn_friend.onClick.AddListener(OnFriendClick);
        btn_task.onClick.AddListener(OnTaskClick);
        btn_bag.onClick.AddListener(OnBagClick);
    }

    /// <summary>
    /// Runs every time the object is enabled, separately from OnShow, so the start button reappears
    /// after the screen is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        btn_matchstart.gameObject.SetActive(true);
    }

    private void OnConfirmClick()
    {
        // Uses the room id from the cache, so the confirm applies to the room recorded for the
        // current match.
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.SndConfirm,
            sndConfirm = new SndConfirm
            {
                uid = cacheSvc.UId,
                roomId = cacheSvc.RoomId,
            }
        });
    }
    private void OnMatchStartClick()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqJoinMatch,
            reqJoinMatch = new ReqJoinMatch
            {
                uid = cacheSvc.UId,
            }
        });
    }
    private void OnFriendClick()
    {
        // The friend list is requested before switching so the reply can fill the cache that
        // FriendUI draws from.
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqFriends,
            reqFriends = new ReqFriedns
            {
                UId = cacheSvc.UId,
            }
        });
        MonoSingleton<UIMgr>.Instance.SwitchUI<FriendUI>();
    }
    private void OnTaskClick()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqTask,
            reqTask = new ReqTask
            {
                uid = cacheSvc.UId,
            }
        });
        MonoSingleton<UIMgr>.Instance.SwitchUI<TaskUI>();
    }
    private void OnBagClick()
    {
        netSvc.SendMsg(new Protocol.Msg()
        {
            cmd = Protocol.CMD.ReqBag,
            reqBag = new Protocol.DBModel.ReqBag
            {
                UId = cacheSvc.UId,
            }
        });
        MonoSingleton<UIMgr>.Instance.SwitchUI<BagUI>();
    }
    private void OnMatchCloseClick()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqLeaveMatch,
            reqLeaveMatch = new ReqLeaveMatch
            {
                uid = cacheSvc.UId,
            }
        });
    }
    private void OnLogoutClick()
    {
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqLogout,
            reqLogout = new ReqLogout
            {
                uid = cacheSvc.UId,
            }
        });
    }

    /// <summary>
    /// Loads the avatar from User.Head; progress and failures are only logged, and a failure leaves
    /// the image unchanged.
    /// </summary>
    private void DownloadHead()
    {
        // 下载图片
        httpSvc.DownloadImage(cacheSvc.User.Head, (progress) =>
        {
            this.Log("头像下载进度：" + progress);
        }, (tex) =>
        {
            image_head.texture = tex;
        }, (error) =>
        {
            this.Error("下载头像失败：" + error);
        });
    }
    protected override void OnShow()
    {
        base.OnShow();
        text_name.text = cacheSvc.User.RoleName;
        DownloadHead();
        // Both panels are hidden on show so the lobby opens idle; the start button is handled by
        // OnEnable and ResetUI instead.
        match_panel.SetActive(false);
        confirm_panel.SetActive(false);
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqFriends,
            reqFriends = new ReqFriedns
            {
                UId = cacheSvc.UId,
            }
        });
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// 开始匹配
    /// </summary>
    public void MatchStart()
    {
        match_panel.SetActive(true);
        btn_matchstart.gameObject.SetActive(false);
        // Task progress under this key is reported each time matching starts.
        MonoSingleton<TaskSys>.Instance.TaskChange(cacheSvc.UId, "每日游戏");
    }
    /// <summary>
    /// 匹配取消
    /// </summary>
    public void MatchClose()
    {
        match_panel.SetActive(false);
        btn_matchstart.gameObject.SetActive(true);
    }
    /// <summary>
    /// 匹配成功
    /// </summary>
    public void MatchComplete()
    {
        void OnDownloadPrg(float prg)
        {
        }
        match_panel.SetActive(false);
        confirm_panel.SetActive(true);
        for (int i = 0; i < cacheSvc.UserArr.Length; i++)
        {
            // Each lambda captures its own copy; capturing i itself would make every callback see
            // its final value, equal to the array length, and index past the end. Downloads may
            // finish in any order, but each one writes only its own slot, so image_headArr must be
            // at least as long as UserArr.
            int index = i;
            httpSvc.DownloadImage(cacheSvc.UserArr[i].Head, OnDownloadPrg, (tex) =>
            {
                image_headArr[index].texture = tex;
            }, OnFailed);
        }

        void OnFailed(string error)
        {
        }
        // The count resets to zero out of a fixed two.
        text_confirmCount.text = "0/2";
    }
    /// <summary>
    /// 准备取消
    /// </summary>
    public void MatchDisband()
    {
        confirm_panel.SetActive(false);
        btn_matchstart.gameObject.SetActive(true);
    }

    public void UpdateConfirm(bool[] confirmArr)
    {
        // Counts the true entries, so {true, false} shows "1/2"; the denominator stays 2 whatever
        // the array length.
        text_confirmCount.text = $"{confirmArr.Count(p => p)}/2";
    }

    public void ResetUI()
    {
        match_panel.SetActive(false);
        confirm_panel.SetActive(false);
        btn_matchstart.gameObject.SetActive(true);
    }

    /// <summary>
    /// 重连确认
    /// </summary>
    /// <param name="confirmArr"></param>
    public void ReconnectConfirm(bool[] confirmArr)
    {
        // Rebuilds the confirm panel as if the match had just completed, then replaces its 0/2
        // with the real count.
        MatchComplete();
        UpdateConfirm(confirmArr);
    }
}
