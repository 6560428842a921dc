/*
 * A KCP session whose only work is to forward each received Msg to NetSvc's queue, so the message
 * is handled later on the main thread.
 */
using PENet;
using Protocol;
using System;
using UnityEngine;

public class ClientSession : KCPSession<Msg>
{
    protected override void OnConnected()
    {

    }

    protected override void OnDisConnected()
    {

    }

    protected override void OnReciveMsg(Msg msg)
    {
        //放到主线程执行

        //通过网络层主线程把消息放到处理队列中来
        MonoSingleton<NetSvc>.Instance.AddMsgQueue(msg);
    }

    protected override void OnUpdate(DateTime now)
    {
    }
}
