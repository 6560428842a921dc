/*
 * Bootstraps the client once. On Start it keeps itself across scene loads, configures PELog, then
 * initialises the global UI manager, services and systems in a fixed order. The static
 * _initialized flag makes any later GameRoot, such as one in a reloaded scene, destroy itself
 * instead of repeating this setup.
 */
using PEUtils;
using UnityEngine;

public class GameRoot : MonoSingleton<GameRoot>
{
    private static bool _initialized = false; // 防止重复初始化

    void Start()
    {
        // 如果已经初始化则删除自身
        if (_initialized)
        {
            Destroy(gameObject);
            return;
        }
        _initialized = true;
        DontDestroyOnLoad(gameObject); // 标记为不被销毁，以保证在场景切换时继续运行

        #region Log配置
        LogConfig config = new LogConfig()
        {
            enableLog = true,
            logPrefix = "",
            enableTime = true,
            enableThreadID = true,
            enableTrace = true,
            enableSave = true,
            enableCover = true,
            saveName = "2DGame",
            loggerType = LoggerType.Unity
        };
        PELog.InitSettings(config);
        #endregion
        #region 初始化全局管理器及服务
        // The UI manager is initialised and MainUI shown before AudioSvc, NetSvc, CacheSvc and the
        // game systems run their Init.
        MonoSingleton<UIMgr>.Instance.Init();               // 界面/覆盖层管理器
        MonoSingleton<UIMgr>.Instance.SwitchUI<MainUI>();   // 主界面
        MonoSingleton<AudioSvc>.Instance.Init();            // 音频管理
        MonoSingleton<ResSvc>.Instance.Init();              // 资源管理
        MonoSingleton<NetSvc>.Instance.Init();              // 网络管理
        MonoSingleton<CacheSvc>.Instance.Init();            // 数据管理
        MonoSingleton<HttpSvc>.Instance.Init();             // HTTP管理
        MonoSingleton<LoginSys>.Instance.Init();            // 游戏登录
        MonoSingleton<CreateRoleSys>.Instance.Init();       // 创建角色
        MonoSingleton<LobbySys>.Instance.Init();            // 游戏大厅
        MonoSingleton<LoadSys>.Instance.Init();             // 加载
        MonoSingleton<FightSys>.Instance.Init();            // 战斗
        MonoSingleton<RegSys>.Instance.Init();              // 注册
        MonoSingleton<FriendSys>.Instance.Init();           // 社交
        MonoSingleton<ChatSys>.Instance.Init();             // 聊天
        MonoSingleton<NotSys>.Instance.Init();              // 通知
        MonoSingleton<TaskSys>.Instance.Init();             // 任务
        MonoSingleton<Assets.Scripts._02Sys.BagSys>.Instance.Init();              // 背包
        #endregion
    }

    void Update()
    {
    }
}
