/*
 * Collects a username and password, rejects empty fields with a red message, and sends a login
 * request. The login button is disabled on send and re-enabled one second later by Invoke. The
 * register button switches to RegUI and stays disabled until OnShow enables both buttons again.
 */
using Assets.Scripts._01Commd;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 登录UI
/// </summary>
public class LoginUI : UIRoot
{
    [SerializeField] private InputField username;
    [SerializeField] private InputField password;
    [SerializeField] private Button btn;
    [SerializeField] private Button RegBtn;

    protected override void OnShow()
    {
        base.OnShow();
        username.text = "";
        password.text = "";
        btn.interactable = true;
        RegBtn.interactable = true;
    }
    private void Start()
    {
        btn.onClick.AddListener(OnBtnClick);
        RegBtn.onClick.AddListener(OnRegisterClick);
    }

    private void OnRegisterClick()
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<RegUI>();
        RegBtn.interactable = false;
    }

    private void OnBtnClick()
    {
        if(username.text == "")
        {
            MessageManager.Instance.ShowMessage("用户名不能为空",Color.red);
            return;
        }
        if(password.text=="")
        {
            MessageManager.Instance.ShowMessage("密码不能为空",Color.red);
         return;   
        }
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqLogin,
            reqLogin = new ReqLogin
            {
                username = username.text,
                password = password.text,
            }
        });
        btn.interactable = false;
        // Invoke looks the method up by this string, so renaming SetInteractable would stop the
        // re-enable; the one-second delay does not depend on the reply.
        Invoke("SetInteractable", 1);
    }

    private void SetInteractable()
    {
        btn.interactable = true;
    }
    
    private void SetRegBtn()
    {
        RegBtn.interactable = true;
    }
}
