/*
 * Msg is the one message type for both directions: it derives from KCPMsg so it can be the message
 * parameter of the KCPSession and KCPNet generics, and it pairs a cmd with one public field for
 * each body type. A sender sets cmd and the body field that goes with it, and the receiver
 * switches on cmd and reads only that field, so the other fields normally stay null.
 */
using PENet;
using Protocol.Body;
using Protocol.DBModel;

namespace Protocol
{
    /// <summary>
    /// One message between the client and the game server: the command and the body it carries.
    /// </summary>
    public class Msg : KCPMsg
    {
        /// <summary>
        /// The receiver chooses which body field to read from this value alone, so a body set
        /// without its matching cmd is never read.
        /// </summary>
        public CMD cmd;

        public ReqPing reqPing;
        public RspPing rspPing;
        public ReqClientState reqClientState;
        public RspClientState rspClientState;
        public SndEnterRoom sndEnterRoom;

        public ReqReg reqReg;
        public RspReg rspReg;
        public ReqLogin reqLogin;
        public RspLogin rspLogin;
        public ReqCreateRole reqCreateRole;
        public RspCreateRole rspCreateRole;
        public ReqLogout reqLogout;

        public ReqJoinMatch reqJoinMatch;
        public ReqLeaveMatch reqLeaveMatch;
        public NtfMatchComplete ntfMatchComplete;
        public SndConfirm sndConfirm;
        public NtfConfirm ntfConfirm;
        public SndLoadPrg sndLoadPrg;
        public NtfLoadPrg ntfLoadPrg;

        public NtfSpawnRole ntfSpawnRole;
        public NtfSyncRole ntfSyncRole;
        public NtfSpawnWeapon ntfSpawnWeapon;
        public NtfSpawnMonster ntfSpawnMonster;
        public NtfSyncMonster ntfSyncMonster;
        public SndRoleState sndRoleState;
        public ReqPickupWeapon reqPickupWeapon;
        public RspPickupWeapon rspPickupWeapon;
        public ReqWeaponFire reqWeaponFire;
        public RspWeaponFire rspWeaponFire;
        public NtfMonsterHit ntfMonsterHit;
        public NtfBulletState ntfBulletState;
        public ReqExitBattle reqExitBattle;

        public ReqFriedns reqFriends;
        public RspFriedns rspFriedns;
        public ReqAddFriend reqAddFriend;
        public ReqDeleFriend reqDeleFriend;
        public ReqGetFriendRequests reqGetFriendRequests;
        public RspGetFriendRequests rspGetFriendRequests;
        public ReqAcceptFriend reqAcceptFriend;
        public ReqRejectFriend reqRejectFriend;

        public ReqChatHistory reqChatHistory;
        /// <summary>
        /// This field has no Req or Rsp prefix; in the dispatch here it is the body a client sends
        /// with CMD.ReqSendMessage, and the history comes back in rspChatMessage.
        /// </summary>
        public ChatMessage chatMessage;
        public RspChatMessage rspChatMessage;

        public ReqTask reqTask;
        public RspTask rspTask;
        public TaskChange taskChange;
        public ReqChangeTaskDatas reqChangeTaskDatas;
        public ReqBag reqBag;
        public RspGetBag rspBag;
    }
}
