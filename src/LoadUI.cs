/*
 * Shows each matched user's name and load percentage in fixed slots. OnShow fills in the names and
 * resets every percentage to 0%, and UpdateLoadPrg then overwrites them by index.
 */
using Protocol;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 进度条UI
/// </summary>
public class LoadUI : UIRoot
{
    [SerializeField]
    private GameObject[] userItems;

    protected override void OnShow()
    {
        base.OnShow();
        // Slot i shows UserArr[i], so userItems must be at least as long as UserArr.
        for (int i = 0; i < cacheSvc.UserArr.Length; i++)
        {
            userItems[i].transform.Find("Text_name").GetComponent<Text>().text = cacheSvc.UserArr[i].RoleName;
            userItems[i].transform.Find("Text_progress").GetComponent<Text>().text = "0%";
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void UpdateLoadPrg(int[] prgArr)
    {
        for(int i = 0; i<prgArr.Length; i++)
        {
            // Entry i goes to slot i, so a value of 75 shows as "75%".
            userItems[i].transform.Find("Text_progress").GetComponent<Text>().text = $"{prgArr[i]}%";
        }
    }
}
