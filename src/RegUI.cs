/*
 * Registration screen. OnShow clears both fields and re-enables the submit button. Submitting
 * rejects an empty username or password with a red message; otherwise it sends ReqReg with both
 * values and disables the button for one second. The second button switches to LoginUI.
 */
using Assets.Scripts._01Commd;
using UnityEngine;
using UnityEngine.UI;

public class RegUI : UIRoot
{
    [SerializeField] InputField username;
    [SerializeField] InputField password;
    [SerializeField] Button btn;
    [SerializeField] Button btn2;
    protected override void OnShow()
    {
        base.OnShow();
        username.text = "";
        password.text = "";
        btn.interactable = true;
    }
    private void Start()
    {
        btn.onClick.AddListener(OnBtnClick);
        btn2.onClick.AddListener(OnBtn2Click);
    }

    private void OnBtnClick()
    {
        if (username.text == "")
        {
            MessageManager.Instance.ShowMessage("用户名不能为空", Color.red);

            return;
        }
        if (password.text == "")
        {
            MessageManager.Instance.ShowMessage("密码不能为空", Color.red);

            return;
        }
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqReg,
            reqReg = new Protocol.Body.ReqReg
            {
                Username = username.text,
                Password = password.text,
            }
        });
        btn.interactable = false;

        // 设置1秒后激活按钮
        Invoke("SetInteractable", 1f);
    }
    private void SetInteractable()
    {
        btn.interactable = true;
    }

    private void OnBtn2Click()
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<LoginUI>();
    }
}
