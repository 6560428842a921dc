/*
 * Starting screen that waits for a server connection before letting the player go on to login.
 * OnShow reads netSvc.IsConnected, treating no value as not connected, and the OnConnected event
 * enables the click area once a connection is made. Clicking it switches to LoginUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 初始场景ui
/// </summary>
public class MainUI : UIRoot
{
    [SerializeField]
    private Text text;
    [SerializeField]
    private GameObject clickGo;

    private void Start()
    {
        netSvc.OnConnected += OnConnected;
        OnClickDown(clickGo, OnClickGo);
    }

    private void OnConnected()
    {
        SetClickGo(true);
    }

    private void OnClickGo(PointerEventData eventData, params object[] args)
    {
        this.Log("进入游戏界面...");
        MonoSingleton<UIMgr>.Instance.SwitchUI<LoginUI>();
    }

    /// <summary>
    /// The clickable object and the prompt text change together, so the text always matches whether
    /// clicking is possible.
    /// </summary>
    private void SetClickGo(bool state)
    {
        clickGo.SetActive(state);
        text.text = state ? "Click Continue." : "Wait to connect to the server...";
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (netSvc.IsConnected.HasValue)
        {
            SetClickGo(netSvc.IsConnected.Value);
        }
        else
        {
            SetClickGo(false);
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
}
