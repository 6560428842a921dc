/*
 * Holds client state shared by the systems: the logged-in user and id, room and matched users,
 * client state, friends, friend requests, tasks, bag and chat history. ChatList is created in
 * Init, so Init must run first; User and UId change only through the two update methods.
 */
using Protocol.Body;
using Protocol.DBModel;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CacheSvc : SvcRoot<CacheSvc>
{
    public Dictionary<Tuple<long, long>, ChatMessage[]> ChatList;

    public User User { get; private set; }
    public long UId { get; private set; }
    public long RoomId { get; set; }

    public User[] UserArr { get; set; }

    public ClientStateEnum ClientState { get; set; }

    public long FriendChat { get; set; }
    public Friends[] friendsList { get; set; }
    public Protocol.Body.UserTask[] TaskList { get; set; }
    public Bag bag { get; set; }

    public List<FriendRequestDTO> FriendRequests { get; set; }

    public override void Init()
    {
        base.Init();
        ChatList = new Dictionary<Tuple<long, long>, ChatMessage[]>();
    }

    public void UpdateUid(long uid)
    {
        this.UId = uid;
    }

    public void UpdateUser(User user)
    {
        this.User = user;
    }
}
