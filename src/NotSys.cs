/*
 * Stores friend requests from the notices reply in CacheSvc and raises FriendsNotListUpdated so
 * listeners can refresh.
 */
using Protocol;
using Protocol.Body;
using System;
using UnityEngine;

public class NotSys : SysRoot<NotSys>
{
    public event System.Action FriendsNotListUpdated;

    public override void Init()
    {
		base.Init();
		netSvc.AddMsgHandle(CMD.rspGetUserNotices, RspGetFriendRequests);
	}

	private void RspGetFriendRequests(Msg msg)
	{
		cacheSvc.FriendRequests = msg.rspGetFriendRequests.FriendRequests;
        // 调用事件通知其他对象
        FriendsNotListUpdated?.Invoke();


    }
}
