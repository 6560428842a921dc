/*
 * Handles the login reply: on success it caches the user and id, sends first-time players to role
 * creation and others to the lobby with a state request and daily-login task reports; on failure
 * it shows the error.
 */
using Protocol;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using Assets.Scripts._01Commd;

public class LoginSys : SysRoot<LoginSys>
{
    public override void Init()
    {
        base.Init();
        netSvc.AddMsgHandle(CMD.RspLogin, RspLogin);
    }

    private void RspLogin(Msg msg)
    {
         
        RspLogin rsp = msg.rspLogin;
        if (rsp.loginEnum == LoginEnum.Success)
        {
            this.ColorLog(PEUtils.LogColor.Green, "登录成功啦");
            cacheSvc.UpdateUser(rsp.user);
            // The id must be cached before ReqClientState, which sends nothing while UId is 0.
            cacheSvc.UpdateUid(rsp.uid);
            if (rsp.user == null)//第一次登录
            {
                MonoSingleton<UIMgr>.Instance.SwitchUI<CreateRoleUI>();
                return;
            }
            //切换到大厅
            MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();
            netSvc.ReqClientState();
            TaskSys taskSys = MonoSingleton<TaskSys>.Instance;
            taskSys.TaskChange(cacheSvc.UId, "每日登录", true);
            taskSys.TaskDataChange(cacheSvc.UId, "AllDays");
        }
        else
        {
            MessageManager.Instance.ShowMessage("登录失败！原因：" + rsp.error, Color.red);
        }
    }

}
