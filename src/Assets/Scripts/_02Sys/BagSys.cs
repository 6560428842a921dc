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
            Protocol.Body.RspGetBag rspBag = msg.rspBag;
            cacheSvc.bag = rspBag.bag;
            BagListUpdated?.Invoke();
        }
    }
}
