/*
 * Handles the registration reply, showing a green success message or logging the server's error
 * text in red.
 */
using Assets.Scripts._01Commd;
using Protocol;
using UnityEngine;

public class RegSys : SysRoot<RegSys>
{
	public override void Init()
	{
		base.Init();
		netSvc.AddMsgHandle(CMD.RspReg, RspReg);
	}

	private void RspReg(Msg msg)
	{
		var r = msg.rspReg;
		if (r.LoginEnum == Protocol.Body.LoginEnum.Success)
		{
			MessageManager.Instance.ShowMessage("注册成功", Color.green);
		}
		else
		{
			this.ColorLog(PEUtils.LogColor.Red, r.Error);
		}
	}
}
