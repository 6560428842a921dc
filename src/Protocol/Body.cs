using System;
using System.Collections.Generic;
using Protocol.DBModel;

namespace Protocol.Body
{
    public enum LoginEnum
    {
        Success,
        Failure,
    }

    public enum CreateRoleEnum
    {
        Success,
        Failure,
    }

    public enum ClientStateEnum
    {
        None,
        Lobby,
        Match,
        RoomConfirm,
        RoomLoad,
        RoomFight,
    }

    public enum StateEnum
    {
        Live,
        Dead,
        Death = Dead,
    }

    public class NetVector2
    {
        public float x;
        public float y;

        public NetVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class ReqPing
    {
        public int pid;
        public long uid;
    }

    public class RspPing
    {
        public int pid;
    }

    public class ReqClientState
    {
        public long uid;
    }

    public class RoomConfirmState
    {
        public long roomId;
        public User[] userArr;
        public bool[] confirmArr;
    }

    public class RoomLoadState
    {
        public long roomId;
        public User[] userArr;
    }

    public class RoomFightState
    {
        public long roomId;
        public User[] userArr;
        public RoleState[] roleStateArr;
        public WeaponObject[] weaponObjectArr;
        public MonsterState[] monsterStateArr;
    }

    public class RspClientState
    {
        public ClientStateEnum clientState;
        public RoomConfirmState roomConfirmState;
        public RoomLoadState roomLoadState;
        public RoomFightState roomFightState;
    }

    public class SndEnterRoom
    {
        public long uid;
        public long roomId;
    }

    public class ReqReg
    {
        public string Username;
        public string Password;
    }

    public class RspReg
    {
        public LoginEnum LoginEnum;
        public string Error;
    }

    public class ReqLogin
    {
        public string username;
        public string password;
    }

    public class RspLogin
    {
        public LoginEnum loginEnum;
        public long uid;
        public User user;
        public string error;
    }

    public class ReqCreateRole
    {
        public long uid;
        public int roleId;
        public string roleName;
        public string head;
    }

    public class RspCreateRole
    {
        public CreateRoleEnum createRoleEnum;
        public User user;
        public string error;
    }

    public class ReqLogout
    {
        public long uid;
    }

    public class ReqJoinMatch
    {
        public long uid;
    }

    public class ReqLeaveMatch
    {
        public long uid;
    }

    public class NtfMatchComplete
    {
        public long roomId;
        public User[] userArr;
    }

    public class SndConfirm
    {
        public long uid;
        public long roomId;
    }

    public class NtfConfirm
    {
        public bool[] confirmArr;
    }

    public class SndLoadPrg
    {
        public long uid;
        public long roomId;
        public int progress;
    }

    public class NtfLoadPrg
    {
        public int[] progressArr;
    }

    public class WeaponObject
    {
        public long id;
        public int assetId;
        public NetVector2 pos;
    }

    public class RoleState
    {
        public long uid;
        public int roleId;
        public string roleName;
        public NetVector2 pos;
        public NetVector2 dir;
        public NetVector2 mousePos;
        public int hp;
        public int maxHp;
        public int integral;
        public WeaponObject weaponObject;
    }

    public class MonsterState
    {
        public long id;
        public NetVector2 pos;
        public NetVector2 endPos;
        public StateEnum state;
        public int hp;
    }

    public class BulletState
    {
        public long Id;
        public NetVector2 StartPos;
        public NetVector2 EndPos;
        public float Speed;
    }

    public class NtfSpawnRole
    {
        public RoleState[] roleStates;
    }

    public class NtfSyncRole
    {
        public RoleState[] roleStates;
    }

    public class NtfSpawnWeapon
    {
        public WeaponObject[] weaponObjectArr;
    }

    public class NtfSpawnMonster
    {
        public MonsterState[] monsterStates;
    }

    public class NtfSyncMonster
    {
        public MonsterState[] monsterStates;
    }

    public class SndRoleState
    {
        public long uid;
        public long roomId;
        public RoleState roleState;
    }

    public class ReqPickupWeapon
    {
        public long uid;
        public long roomId;
        public long weaponId;
    }

    public class RspPickupWeapon
    {
        public long uid;
        public long weaponId;
    }

    public class ReqWeaponFire
    {
        public long uid;
        public long roomId;
        public long weaponId;
        public NetVector2 startPos;
        public NetVector2 endPos;
    }

    public class RspWeaponFire
    {
    }

    public class NtfMonsterHit
    {
        public MonsterState monsterState;
    }

    public class NtfBulletState
    {
        public long uid;
        public BulletState BulletState;
    }

    public class ReqExitBattle
    {
        public long uid;
        public long roomId;
    }

    public class ReqFriedns
    {
        public long UId;
    }

    public class RspFriedns
    {
        public Friends[] FriendsList;
    }

    public class ReqAddFriend
    {
        public long UId;
        public long FriendUId;
    }

    public class ReqDeleFriend
    {
        public long UId;
        public long FriendUId;
    }

    public class FriendRequestDTO
    {
        public long Id;
        public long SenderId;
    }

    public class ReqGetFriendRequests
    {
        public long UserId;
    }

    public class RspGetFriendRequests
    {
        public List<FriendRequestDTO> FriendRequests;
    }

    public class ReqAcceptFriend
    {
        public long RequestId;
    }

    public class ReqRejectFriend
    {
        public long RequestId;
    }

    public class ChatMessage
    {
        public long SendUID;
        public long ReceiverUID;
        public string Message;
        public DateTime Timestamp;
    }

    public class ReqChatHistory
    {
        public long uId;
        public long friendUId;
    }

    public class RspChatMessage
    {
        public ChatMessage[] chatList;
    }

    public class UserTask
    {
        public string Description;
        public string Condition;
        public string Reward;
        public int RewardNumber;
        public bool IsCompleted;
    }

    public class ReqTask
    {
        public long uid;
    }

    public class RspTask
    {
        public UserTask[] UserTask;
    }

    public class TaskChange
    {
        public long UId;
        public string description;
        public bool isCompleted;
    }

    public class ReqChangeTaskDatas
    {
        public long UId;
        public string TaskType;
    }

    public class RspGetBag
    {
        public Bag bag;
    }
}
