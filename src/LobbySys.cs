/*
 * Maps server matchmaking messages to LobbyUI: join, leave, match found, disband and confirm
 * updates, and on the load notice switches to the load screen and starts LoadSys. A logout reply
 * returns to the login screen.
 */
using Protocol;
using Protocol.Body;

public class LobbySys : SysRoot<LobbySys>
{
    private LobbyUI lobbyUI;
    public override void Init()
    {
        base.Init();

        lobbyUI = MonoSingleton<UIMgr>.Instance.GetUI<LobbyUI>();

        netSvc.AddMsgHandle(CMD.RspLogout, RspLogout);

        netSvc.AddMsgHandle(CMD.RspJoinMatch, RspJoinMatch);
        netSvc.AddMsgHandle(CMD.RspLeaveMatch, RspLeaveMatch);
        netSvc.AddMsgHandle(CMD.NtfMatchComplete, NtfMatchComplete);
        netSvc.AddMsgHandle(CMD.NtfMatchDisband, NtfMatchDisband);

        netSvc.AddMsgHandle(CMD.NtfConfirm, NtfConfirm);
        netSvc.AddMsgHandle(CMD.NtfStartLoad, NtfStartLoad);
    }

    private void RspLogout(Msg msg)
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<LoginUI>();
    }

    private void RspJoinMatch(Msg msg)
    {
        lobbyUI.MatchStart();
    }

    private void RspLeaveMatch(Msg msg)
    {
        lobbyUI.MatchClose();
    }


    private void NtfMatchComplete(Msg msg)
    {
        // Room id and users are cached before the UI is told, so later room messages and LoadSys
        // can read them.
        NtfMatchComplete rsp = msg.ntfMatchComplete;
        cacheSvc.RoomId = rsp.roomId;
        cacheSvc.UserArr = rsp.userArr;
        lobbyUI.MatchComplete();
    }

    private void NtfMatchDisband(Msg msg)
    {
        lobbyUI.MatchDisband();
    }

    private void NtfConfirm(Msg msg)
    {
        lobbyUI.UpdateConfirm(msg.ntfConfirm.confirmArr);
    }

    private void NtfStartLoad(Msg msg)
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<LoadUI>();
        MonoSingleton<LoadSys>.Instance.StartLoad();
    }



}
