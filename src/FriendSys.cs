/*
 * Handles the friends-list reply by storing it in CacheSvc and raising FriendsListUpdated; an
 * empty reply stores an empty array and still raises the event, so listeners refresh.
 */
using Protocol;
using Protocol.DBModel;
using System;
using UnityEngine;

public class FriendSys : SysRoot<FriendSys>
{
    public event System.Action FriendsListUpdated;
	public override void Init()
	{
		base.Init();
		netSvc.AddMsgHandle(CMD.RspGetUserFriends, RspFriends);
	}

	private void RspFriends(Msg msg)
	{
		if (msg.rspFriedns.FriendsList.Length == 0)
		{
			this.ColorLog(PEUtils.LogColor.Cyan, "暂时无好友");
			cacheSvc.friendsList = new Friends[0]; // 初始化为空数组
			FriendsListUpdated?.Invoke();
			return;
		}

		cacheSvc.friendsList = msg.rspFriedns.FriendsList;
		// 调用事件通知其他对象
		FriendsListUpdated?.Invoke();                       
	}
}
