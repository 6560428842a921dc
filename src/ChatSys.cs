/*
 * Requests the chat history with a friend. The server's reply is stored in the cache under an
 * order-independent pair key, and OnChatUpdated is raised for listeners.
 */
using System;
using UnityEngine;

using Protocol;
using Protocol.Body;

public class ChatSys : SysRoot<ChatSys>
{
    public event Action OnChatUpdated;

    public override void Init()
    {
        base.Init();
        netSvc.AddMsgHandle(CMD.RspChatMessage, RspChatMessage);
    }


    public void RequestChatHistory(long friendUid)
    {
        netSvc.SendMsg(new Msg
        {
            cmd = CMD.ReqChatHistory,
            reqChatHistory = new ReqChatHistory
            {
                uId = cacheSvc.UId,
                friendUId = friendUid
            }
        });
    }

    private void Update()
    {
    }

    private void RspChatMessage(Msg msg)
    {

        // The key uses the cached FriendChat uid, not anything in the reply.
        var chatId = CreateChatKey(cacheSvc.UId,cacheSvc.FriendChat);

        cacheSvc.ChatList[chatId] = msg.rspChatMessage.chatList;

        OnChatUpdated?.Invoke();

    }

    /// <summary>
    /// The smaller uid goes first, so uid 7 with friend 3 and uid 3 with friend 7 both give (3, 7).
    /// Tuples compare by value, so equal pairs find the same dictionary entry.
    /// </summary>
    public Tuple<long,long> CreateChatKey(long uid, long frienduid)
    {
        if(uid < frienduid)
        {
            return Tuple.Create(uid, frienduid);
        }
        return Tuple.Create( frienduid,uid);
    }

}
