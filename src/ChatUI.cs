/*
 * Shows the conversation with the friend whose UID is in cacheSvc.FriendChat and posts new
 * messages to that friend. Each time the screen is shown, the rows are rebuilt from the cached
 * conversation in cacheSvc.ChatList and a history request goes to ChatSys. Whenever ChatSys raises
 * OnChatUpdated, only messages not yet drawn are appended. loadedMessages mirrors the drawn rows
 * so the two paths never draw a message twice, and both end by scrolling to the bottom. Sending
 * posts the message and clears the input but draws nothing locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts._01Commd;
using Newtonsoft.Json;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ChatUI : UIRoot
{
    [SerializeField] private Button btn_send;
    [SerializeField] private Button btn_Close;

    [SerializeField] private InputField Text;

    [SerializeField] private GameObject main;

    [SerializeField] private GameObject chatItemPrefab;
    [SerializeField] private Transform contentTransform;
    [SerializeField] private ScrollRect scrollRect;

    public bool isUpdateChat;

    private void Start()
    {
        btn_send.onClick.AddListener(OnSendClick);
        btn_Close.onClick.AddListener(() => MonoSingleton<UIMgr>.Instance.SwitchUI<FriendUI>());
        MonoSingleton<ChatSys>.Instance.OnChatUpdated += AddNewMessages;
    }

    protected override void OnShow()
    {
        Text.text = "";

        RefreshChatList();
        // Requested after the redraw so cached rows appear at once; a later OnChatUpdated appends
        // whatever new entries the cache then holds.
        MonoSingleton<ChatSys>.Instance.RequestChatHistory(cacheSvc.FriendChat);
    }

    private void Update()
    {
    }


    private void OnSendClick()
    {
        if (Text.text == "")
        {
            this.Warn("输入为空");
            return;
        }

        // The timestamp is the local clock at send time, and AddNewMessages later uses it to tell
        // messages apart.
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqSendMessage,
            chatMessage = new ChatMessage
            {
                SendUID = cacheSvc.UId,
                ReceiverUID = cacheSvc.FriendChat,
                Message = Text.text,
                Timestamp = DateTime.Now
            }
        });
        Text.text = "";
        // Task progress under this key is reported for the sender on every non-empty send.
        MonoSingleton<TaskSys>.Instance.TaskChange(cacheSvc.UId, "友情延续");
    }

    /// <summary>
    /// Messages already drawn under contentTransform, in drawing order; AddNewMessages checks it to
    /// skip rows that are already present.
    /// </summary>
    private List<ChatMessage> loadedMessages = new List<ChatMessage>();

    private void RefreshChatList()
    {
        // 清空当前消息列表
        foreach (Transform child in contentTransform)
        {
            Destroy(child.gameObject);
        }

        // Cleared together with the destroyed rows so this list stays in step with what is on
        // screen.
        loadedMessages.Clear(); // 清除源数据

        // Keyed on own UID plus friend UID, the same way AddNewMessages builds it; with no entry
        // the chat simply stays empty.
        var chatKey = MonoSingleton<ChatSys>.Instance.CreateChatKey(cacheSvc.UId, cacheSvc.FriendChat);
        if (cacheSvc.ChatList.TryGetValue(chatKey, out var chatArray))
        {
            foreach (var chatMessage in chatArray)
            {
                AddChatItem(chatMessage); // 将消息逐条添加到聊天框中
                loadedMessages.Add(chatMessage);
            }
        }

        ScrollToBottom(); // 将滚动条自动移至聊天框底部
    }

    private void AddNewMessages()
    {
        var chatKey = MonoSingleton<ChatSys>.Instance.CreateChatKey(cacheSvc.UId, cacheSvc.FriendChat);

        // A message counts as already shown when both timestamp and text match a loaded one, so
        // two identical texts sent at the same instant show only once. Each incoming message scans
        // every loaded one, so cost grows with both counts.
        if (cacheSvc.ChatList.TryGetValue(chatKey, out var chatArray))
        {
            // 遍历服务器返回的数据，寻找并添加新的聊天消息
            foreach (var chatMessage in chatArray)
            {
                // 检查是否已经显示过该消息
                if (!loadedMessages.Any(m =>
                        m.Timestamp == chatMessage.Timestamp && m.Message == chatMessage.Message))
                {
                    AddChatItem(chatMessage); // 添加新消息到聊天框中
                    loadedMessages.Add(chatMessage);
                }
            }
        }

        ScrollToBottom(); // 将滚动条自动移至聊天框底部
    }

    private void AddChatItem(ChatMessage chatMessage)
    {
        var chatItemObj = Instantiate(chatItemPrefab, contentTransform);
        // The item prefab must have children named exactly Text, name and Time, each holding a
        // Text component.
        chatItemObj.transform.Find("Text").GetComponent<Text>().text = chatMessage.Message;
        chatItemObj.transform.Find("name").GetComponent<Text>().text = "" + chatMessage.SendUID + ":";
        // A 24-hour format with seconds; the result is wrapped in parentheses followed by two
        // spaces.
        var formattedTime = chatMessage.Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
        chatItemObj.transform.Find("Time").GetComponent<Text>().text = "(" + formattedTime + ")  ";
    }

    private void ScrollToBottom()
    {
        // Without this, the new rows may not yet count toward the content height, and position 0
        // could stop short of the newest row.
        Canvas.ForceUpdateCanvases(); // 强制更新UI布局
        scrollRect.verticalNormalizedPosition = 0f; // 滚动条移至底部
    }
}
