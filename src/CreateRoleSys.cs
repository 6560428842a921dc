/*
 * Handles the server's create-role reply. On success it stores the returned user and opens the
 * lobby. Otherwise it logs a warning with the error and leaves the current screen as it is.
 */
using UnityEngine;
using Protocol;
using Protocol.Body;

public class CreateRoleSys : SysRoot<CreateRoleSys>
{
    public override void Init()
    {
        base.Init();

        netSvc.AddMsgHandle(CMD.RspCreateRole, RspCreateRole);
    }

    private void RspCreateRole(Msg msg)
    {
        var rsp = msg.rspCreateRole;
        if (rsp.createRoleEnum == CreateRoleEnum.Success)
        {

            cacheSvc.UpdateUser(rsp.user);
            UIMgr.Instance.SwitchUI<LobbyUI>();


        }
        else
        {
            this.Warn("创建角色失败："+rsp.error);
        }
    }
}
