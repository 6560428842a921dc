/*
 * Battle-screen UI that shows or hides the exit panel with the Escape key. Clicking exit sends a
 * ReqExitBattle message through netSvc, carrying the uid and room id from cacheSvc; both services
 * come from the UIRoot base.
 */
using Protocol;
using Protocol.Body;
using UnityEngine;
using UnityEngine.UI;

public class FightUImgr : UIRoot
{
    [SerializeField] private GameObject GameExit;
    [SerializeField] private Button btn_exit;

    private void Start()
    {
        btn_exit.onClick.AddListener(OnExitGame);
        GameExit.SetActive(false);
    }
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!GameExit.active)
            {
                GameExit.SetActive(true);
            }
            else
            {
                GameExit.SetActive(false);
            }
        }
    }

    private void OnExitGame()
    {
        var msg = new Msg
        {
            cmd = CMD.ReqExitBattle,
            reqExitBattle = new ReqExitBattle
            {
                uid = cacheSvc.UId,
                roomId = cacheSvc.RoomId
            }
        };
        netSvc.SendMsg(msg);
    }
}
