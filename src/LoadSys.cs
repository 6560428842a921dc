/*
 * Drives scene loading for a match and reports load progress to the server. StartLoad loads
 * GameScene with activation held back, samples progress each frame into prg, and every two seconds
 * sends prg if it changed; the server's start notice releases activation, and completion starts
 * the fight in FightSys. The reconnect path loads with activation allowed and runs a stored
 * callback on completion. Progress for all players from the server goes to LoadUI, and
 * ClearLoadState resets the counters and detaches the completion handler.
 */
using Protocol;
using Protocol.Body;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSys : SysRoot<LoadSys>
{
    private LoadUI loadUI;
    private int prg;
    private int lastPrg;
    private AsyncOperation operation;

    public override void Init()
    {
        base.Init();

        loadUI = MonoSingleton<UIMgr>.Instance.GetUI<LoadUI>();

        netSvc.AddMsgHandle(CMD.NtfLoadPrg, NtfLoadPrg);
        netSvc.AddMsgHandle(CMD.NtfStartFight, NtfStartFight);
    }


    public void StartLoad()
    {
        StartCoroutine(loadMapTask());
        // First check after one second, then every two; SendPrgToServer skips unchanged values, so
        // a stalled load sends nothing further.
        InvokeRepeating("SendPrgToServer", 1f, 2f);
    }

    private void SendPrgToServer()
    {
        if(prg != lastPrg)
        {
            netSvc.SendMsg(new Msg
            {
                cmd = CMD.SndLoadPrg,
                sndLoadPrg = new SndLoadPrg
                {
                    uid = cacheSvc.UId,
                    roomId = cacheSvc.RoomId,
                    progress = prg
                }
            });
            lastPrg = prg;
        }  
    }

    private IEnumerator loadMapTask()
    {
        operation = SceneManager.LoadSceneAsync("GameScene");
        operation.allowSceneActivation = false;

        operation.completed += Operation_completed;
        // With activation held, isDone stays false, so progress keeps being sampled and sent until
        // NtfStartFight sets allowSceneActivation.
        while (!operation.isDone)
        {
            // A held-back load stops near 0.9, so that point counts as finished: progress 0.45
            // reports 45, 0.9 reports 100.
            if(operation.progress >= .89f)
            {
                prg = 100;
            }
            else
            {
                prg = (int)(operation.progress * 100);
            }
            yield return null;
        }

        CancelInvoke("SendPrgToServer");
    }

  

    private void Operation_completed(AsyncOperation obj)
    {
        MonoSingleton<FightSys>.Instance.StartGame();
    }

    private void NtfLoadPrg(Msg msg)
    {
        loadUI.UpdateLoadPrg(msg.ntfLoadPrg.progressArr);
    }

    private void NtfStartFight(Msg msg)
    {
        // Releasing activation lets the held load finish, which fires Operation_completed and
        // starts the game.
        operation.allowSceneActivation = true;
    }

    private System.Action<AsyncOperation> loadComplete;
    private IEnumerator loadGameSceneTask(bool allowSceneActivation)
    {
        operation = SceneManager.LoadSceneAsync("GameScene");

        operation.allowSceneActivation = allowSceneActivation;
        operation.completed += loadComplete;
        while (!operation.isDone)
        {
            if (operation.progress >= .89f)
            {
                prg = 100;
            }
            else
            {
                prg = (int)(operation.progress * 100);
            }
            yield return null;
        }
        CancelInvoke("SendPrgToServer");
    }

    public void ReconnectStartLoad(RoleState[] roleStates, WeaponObject[] weaponObjects, MonsterState[] monsterStates)
    {
        // The callback must be set before the coroutine starts, because loadGameSceneTask
        // subscribes the current loadComplete when it begins the load.
        loadComplete = op =>
        {
            MonoSingleton<FightSys>.Instance.ReconnectStartGame(roleStates, weaponObjects, monsterStates);
            MonoSingleton<UIMgr>.Instance.SwitchUI<FightUI>();
        };
        StartCoroutine(loadGameSceneTask(true));
    }

    /// <summary>
    /// Sends the current progress once, unconditionally; NetSvc uses it when a reconnecting client
    /// is already loading.
    /// </summary>
    public void SendPrg()
    {
        netSvc.SendMsg(new Msg
        {
            cmd = CMD.SndLoadPrg,
            sndLoadPrg = new SndLoadPrg
            {
                uid = cacheSvc.UId,
                roomId = cacheSvc.RoomId,
                progress = prg
            }
        });
    }

    public void LoadLobby()
    {
        StartCoroutine(LoadLobbyScene());
    }

    private IEnumerator LoadLobbyScene()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("MainScene");
        while (!operation.isDone)
        {
            yield return null;
        }
        MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();
    }

    /// <summary>
    /// Zeroing both counters lets the next load send its first sample even if it equals the last
    /// value sent.
    /// </summary>
    public void ClearLoadState()
    {
        prg = 0;
        lastPrg = 0;

        // 解除场景加载事件回调
        if (operation != null)
        {
            operation.completed -= Operation_completed;
            operation = null;
        }
    }
}
