/*
 * Task panel that redraws from CacheSvc.TaskList. TaskSys's TaskListUpdated clears a flag. The
 * next Update with main active then destroys the old rows and creates one prefab row per task. The
 * close button switches to LobbyUI.
 */
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TaskUI : UIRoot
{
    [SerializeField] private Button btn_close;
    [SerializeField] private GameObject main;
    [SerializeField] private GameObject TaskItemPrefab;
    [SerializeField] private Transform contentTransform;

    private bool isTaskListDisplayed = false;

    void Start()
    {
        btn_close.onClick.AddListener(OnBtnCloseClick);
        MonoSingleton<TaskSys>.Instance.TaskListUpdated += RefreshTaskList;
    }

    void Update()
    {
        // The rebuild runs at most once per update notification. The first active frame also
        // builds, because the flag starts false.
        if (main.activeSelf && !isTaskListDisplayed)
        {
            DisplayTaskList();
            isTaskListDisplayed = true;
        }
    }

    void DisplayTaskList()
    {
        if (MonoSingleton<CacheSvc>.Instance.TaskList != null)
        {
            foreach (Transform child in contentTransform)
            {
                Destroy(child.gameObject);
            }

            foreach (UserTask userTask in MonoSingleton<CacheSvc>.Instance.TaskList)
            {
                GameObject taskObj = Instantiate(TaskItemPrefab, contentTransform);
                // The Find lookups by child name require the prefab to contain the objects
                // Description, Condition, num, Image and status.
                taskObj.transform.Find("Description").GetComponent<Text>().text = userTask.Description.ToString();
                taskObj.transform.Find("Condition").GetComponent<Text>().text = userTask.Condition.ToString();
                taskObj.transform.Find("num").GetComponent<Text>().text = userTask.RewardNumber.ToString();
                // Only a reward of "金币" gets an icon, taken from index 21 of the GUI sprites.
                // Other rewards keep the prefab's image.
                if (userTask.Reward == "金币")
                {
                    Sprite coinSprite = Resources.LoadAll<Sprite>("GUI")[21];
                    taskObj.transform.Find("Image").GetComponent<Image>().sprite = coinSprite;
                }

                // Tasks that are not completed keep the status text from the prefab.
                if (userTask.IsCompleted)
                {
                    taskObj.transform.Find("status").GetComponent<Text>().text = "已经完成";
                }

            }
        }
    }


    private void OnBtnCloseClick()
    {
        MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();
    }

    void RefreshTaskList()
    {
        isTaskListDisplayed = false;
    }
}
