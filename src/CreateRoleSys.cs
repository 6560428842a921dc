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
        var userObj = msg.rspCreateRole;
        if (userObj.createRoleEnum == CreateRoleEnum.Success)
        {

            cacheSvc.UpdateUser(userObj.user);
            UIMgr.Instance.SwitchUI<LobbyUI>();


        }
        else
        {
            this.Warn("创建角色失败："+userObj.error);
        }
    }
}
