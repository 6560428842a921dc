/*
 * Registers a reply handler under ReqGetBag. Each reply replaces the cached bag and raises
 * BagListUpdated so listeners can redraw.
 */
using UnityEngine;
using System;
using Protocol.Body;

namespace Assets.Scripts._02Sys
{
    public class BagSys : SysRoot<BagSys>
    {
        public event Action BagListUpdated;

        public override void Init()
        {
            base.Init();
            netSvc.AddMsgHandle(Protocol.CMD.ReqGetBag, RspBag);
        }
        private void RspBag(Protocol.Msg msg)
        {
            cacheSvc.bag = msg.rspBag.bag;
            BagListUpdated?.Invoke();
        }
    }
}
