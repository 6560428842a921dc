/*
 * Routes battle messages from the server to the scene's FightMgr. Init registers one handler per
 * message type, and each handler passes its payload straight through. StartGame opens the fight
 * screen and finds FightMgr, which every handler and reconnect method uses, so it must run before
 * battle messages arrive. Reconnect methods rebuild or resync roles, weapons and monsters and then
 * send SndEnterRoom. ExitBattle clears the battle and loads the lobby.
 */
using UnityEngine;
using Protocol;
using Protocol.Body;

public class FightSys : SysRoot<FightSys>
{
    /// <summary>
    /// Assigned by StartGame and null until then.
    /// </summary>
    FightMgr fightMgr;

    public override void Init()
    {
        base.Init();

        netSvc.AddMsgHandle(CMD.NtfSpawnRole, NtfSpawnRole);
        netSvc.AddMsgHandle(CMD.NtfSyncRole, NtfSyncRole);
        netSvc.AddMsgHandle(CMD.NtfSpawnWeapon, NtfSpawnWeapon);
        netSvc.AddMsgHandle(CMD.NtfSyncMonster, NtfSyncMonster);
        netSvc.AddMsgHandle(CMD.NtfSpawnMonster, NtfSpawnMonster);
        netSvc.AddMsgHandle(CMD.RspPickupWeapon, RspPickupWeapon);
        netSvc.AddMsgHandle(CMD.RspWeaponFire, RspWeaponFire);
        netSvc.AddMsgHandle(CMD.NtfMonsterHit, NtfMonsterHit);
        netSvc.AddMsgHandle(CMD.NtfBulletState, NtfBulletState);
        netSvc.AddMsgHandle(CMD.RspExitBattle, RspExitBattle);
    }

    public void StartGame()
    {

        UIMgr.Instance.SwitchUI<FightUI>();


        this.Log("我进入战斗了！！！");
        // FindAnyObjectByType returns null when no FightMgr exists in the loaded scenes.
        fightMgr = FindAnyObjectByType<FightMgr>();

    }

    private void NtfSpawnRole(Msg msg)
    {
        fightMgr.SpawnRole(msg.ntfSpawnRole.roleStates);
    }

    private void NtfSpawnMonster(Msg msg)
    {
        fightMgr.SpawnMonster(msg.ntfSpawnMonster.monsterStates);
    }

    private void NtfSyncRole(Msg msg)
    {
       
        fightMgr.UpdateRole(msg.ntfSyncRole.roleStates);
        
    }

    private void NtfSyncMonster(Msg msg)
    {
        fightMgr.UpdateMonster(msg.ntfSyncMonster.monsterStates);
    }

    private void NtfSpawnWeapon(Msg msg)
    {
        fightMgr.SpawnWeapon(msg.ntfSpawnWeapon.weaponObjectArr);

    }

    /// <summary>
    /// Full rebuild: the fight screen and FightMgr come first, then all objects are spawned, and
    /// only then does SndEnterRoom go out.
    /// </summary>
    public void ReconnectStartGame(RoleState[] roleStates , WeaponObject[]weaponObjects , MonsterState[] monsterStates)
    {

        StartGame();
        fightMgr.SpawnRole(roleStates);

        fightMgr.SpawnWeapon(weaponObjects);

        fightMgr.SpawnMonster(monsterStates);

        netSvc.SndEnterRoom();

    }

    /// <summary>
    /// Resyncs an already running fight through the existing fightMgr, without calling StartGame.
    /// </summary>
    public void ReconnectSyncRole(RoleState[] roleStates, WeaponObject[] weaponObjects, MonsterState[] monsterStates)
    {

        fightMgr.ReconnectSyncRole(roleStates);

        fightMgr.ReconnectSyncWeapon(weaponObjects);
        fightMgr.ReconnectSyncMonster(monsterStates);

        netSvc.SndEnterRoom();
    }

    private void RspPickupWeapon(Msg msg)
    {
        var pickupWeapon = msg.rspPickupWeapon;
        fightMgr.RspPickupWeapon(pickupWeapon.uid, pickupWeapon.weaponId);
    }


    private void RspWeaponFire(Msg msg)
    {
        fightMgr.RspWeaponFire(msg.rspWeaponFire);
    }

    private void NtfMonsterHit(Msg msg)
    {
        fightMgr.NtfMonsterHit(msg.ntfMonsterHit.monsterState);
    }

    private void NtfBulletState(Msg msg)
    {
        fightMgr.NtfBulletState(msg.ntfBulletState);
    }

    private void RspExitBattle(Msg msg)
    {
        this.Log("退出游戏");

        ExitBattle();

    }

    /// <summary>
    /// Called both from the exit reply and directly. Fight objects are cleared first, then the load
    /// state is reset and the lobby loaded.
    /// </summary>
    public void ExitBattle()
    {
        fightMgr.ClearAll();
        //切换前 清楚所有对象
        LoadSys.Instance.ClearLoadState();
        LoadSys.Instance.LoadLobby();

    }



    public void RemoveBullet(Bullet bullet)
    {
        fightMgr.RemoveBullet(bullet);
    }

    
}
