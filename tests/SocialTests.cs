/*
 * UI tests of friends, friend requests, chat, tasks and the bag. They drive the client through
 * world.Do clicks and typing, while extra Peer connections act as second players that talk to the
 * server directly. Pal registers a peer account with a role, and Add, Accept, Requests, FriendsOf
 * and Say wrap single request and reply exchanges made with Peer.Ask. Every connection opened by
 * Connect is stored in nets so Dispose can close it after the test. Most tests start from
 * world.NewPlayer, so Me is the uid of a fresh account with no friends or requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using PENet;
using Protocol;
using Protocol.Body;
using Protocol.DBModel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("World")]
public class SocialTests : IDisposable
{
    /// <summary>
    /// The paths are relative to GameRoot/Canvas, which world.Find and world.Do prepend. Menu names
    /// the context menu that a right click on a friend item instantiates.
    /// </summary>
    const string FriendList = "FriendUI/main/contentTransform", Notes = "NotUI/Panel/Transform", Menu = "FriendUI/ContextMenu(Clone)";
    const string ChatList = "ChatUI/main/scrollRect/contentTransform", Bag = "BagUI/main/contentTransform";
    /// <summary>
    /// The counter is static so it keeps counting across test instances. Together with world.Port,
    /// it keeps pal account names unique.
    /// </summary>
    static int pals;
    readonly World world;
    /// <summary>
    /// Each test instance holds its own connections, and Dispose closes them all.
    /// </summary>
    readonly List<KCPNet<Peer, Msg>> nets = new List<KCPNet<Peer, Msg>>();

    public SocialTests(World world)
    {
        this.world = world;
    }

    public void Dispose()
    {
        nets.ForEach(n => n.CloseClient());
    }

    /// <summary>
    /// This reads the uid of the account the client is logged in as, which changes after every
    /// NewPlayer.
    /// </summary>
    static long Me => MonoSingleton<CacheSvc>.Instance.UId;

    [Fact]
    public void FriendsAddByUidShowAvatarsAndOpenTheMenu()
    {
        world.NewPlayer();
        // Three bytes are uploaded, and the server's reply string becomes the pal's head. The
        // later texture check expects the third byte, 9.
        var form = new MultipartFormDataContent { { new ByteArrayContent(new byte[] { 7, 8, 9 }), "file", "a.jpg" } };
        var post = new HttpClient().PostAsync($"http://127.0.0.1:{world.HttpPort}/api/file/uploadimage", form);
        Peer pal = Pal(out long b, post.Result.Content.ReadAsStringAsync().Result);
        Click("LobbyUI/btn_friend");
        // The loop tries an empty uid, the player's own uid and the pal's uid. Only the last may
        // send a request; the first two must each leave their own popup message.
        foreach (string uid in new[] { "", Me + "", b + "" })
        {
            world.Do("type", "FriendUI/UId", uid);
            Click("FriendUI/btn_add");
            Assert.True(uid == b + "" || world.Text("PopupMessage/messageText") == (uid == "" ? "好友UId不能为空" : "不能添加自己为好友"));
        }
        // Adding is asynchronous, so the test polls the pal's requests until the one from Me
        // arrives.
        world.Wait(() => Requests(pal, b).Count > 0);
        Accept(pal, Requests(pal, b).Single(r => r.SenderId == Me));
        // Closing and reopening FriendUI is what makes the client fetch the list again after the
        // acceptance.
        Click("FriendUI/btn_close");
        Click("LobbyUI/btn_friend");
        string item = FriendList + "/FriendItem(Clone)";
        world.Wait(() => Texts(FriendList, "uid") == b.ToString() && (world.Find(item + "/RawImage").GetComponent<RawImage>().texture as Texture2D)?.bytes[2] == 9);
        // The expected name is built from the current pals value, which is the value Pal used when
        // it created this pal.
        Assert.Equal($"role_pal{pals}_{world.Port}", world.Text(item + "/name"));
        Click(item, "right");
        Click(Menu + "/closeBtn");
        // The close button must remove the menu, not just hide it, because Find returns null here.
        Assert.Null(world.Find(Menu));
        Click(item, "right");
        Assert.NotNull(world.Find(Menu + "/ChatBtn"));
        Click(Menu + "/DeleBtn");
        Assert.Empty(Items(FriendList));
        // The delete must also reach the server, so the pal's own friend list is empty too.
        Assert.Empty(FriendsOf(pal, b));
    }

    [Fact]
    public void RequestsAcceptedAndRejectedThenAFreshFriendList()
    {
        world.NewPlayer();
        long a = Me;
        Peer pal1 = Pal(out long b), pal2 = Pal(out long c);
        Add(pal1, b, a);
        Add(pal2, c, a);
        Click("LobbyUI/btn_friend");
        Click("FriendUI/btn_request");
        // The two requests may be listed in either order, so both orders are accepted.
        world.Wait(() => new[] { $"{b},{c}", $"{c},{b}" }.Contains(Texts(Notes, "uid")));
        string accepted = world.Text(Notes + "/RequestItem(Clone)/uid");
        Click(Notes + "/RequestItem(Clone)/Accept");
        // Once the first item is accepted it leaves the list, and this Reject then acts on the
        // other request.
        Click(Notes + "/RequestItem(Clone)/Reject");
        Assert.Empty(Items(Notes));
        Click("NotUI/btn_close");
        world.Wait(() => world.Shown("FriendUI") && Texts(FriendList, "uid") == accepted);
        // Both requests addressed to a were handled, so none remain on the server.
        Assert.Empty(Requests(pal1, a));
    }

    [Fact]
    public void ChatShowsHistorySendsAndWarnsOnEmpty()
    {
        Peer pal = ChatWith("hi", out long a, out long b);
        // With the input empty, sending only logs a warning and adds nothing to the chat list.
        Click("ChatUI/btn_send");
        Assert.True(world.Logged("输入为空"));
        world.Do("type", "ChatUI/Text", "hello");
        Click("ChatUI/btn_send");
        world.Wait(() => Texts(ChatList, "Text") == "hi,hello");
        // Each name entry is the sender's uid followed by a colon: the pal's for the history line,
        // then the player's for the sent one.
        Assert.Equal($"{b}:,{a}:", Texts(ChatList, "name"));
        Msg tasks = pal.Ask(new Msg { cmd = CMD.ReqTask, reqTask = new ReqTask { uid = a } }, CMD.RspGetTask);
        // After the player's own message, the server is expected to report the task with this
        // description as completed.
        Assert.True(tasks.rspTask.UserTask.Single(t => t.Description == "友情延续").IsCompleted);
        Click("ChatUI/btn_Close");
        Assert.True(world.Shown("FriendUI"));
    }

    [Fact]
    public void TasksShowRewardCoinAndDone()
    {
        Rewarded();
        Click("LobbyUI/btn_task");
        const string list = "TaskUI/main/contentTransform";
        // Only the first task shows a status text; the other two are empty.
        world.Wait(() => Texts(list, "status") == "已经完成,,");
        Assert.Equal("每日登录,每日游戏,友情延续", Texts(list, "Description"));
        Assert.Equal("登录游戏一次,开始一次匹配,给好友发一条消息", Texts(list, "Condition"));
        Assert.Equal("100,50,20", Texts(list, "num"));
        Assert.Equal("GUI_21,GUI_21,GUI_21", Texts(list, "Image", true));
    }

    [Fact]
    public void BagShowsIconsSortsAndSavesTheDraggedOrder()
    {
        OpenBag();
        // This row of quantities is GoldCoins 100, Masonry 5 and Love 2, in the quantity order
        // that OpenBag set up.
        Assert.Equal("100,5,2", Texts(Bag, "quantityText"));
        Assert.Equal("GUI_21,GUI_22,GUI_20", Texts(Bag, "itemImage", true));
        Click("BagUI/btn_sort");
        Assert.Equal("GoldCoins,Love,Masonry", Texts(Bag, "itemNameText"));
        // A drag moves the first item to the end, so GoldCoins goes last.
        world.Do("drag", Bag + "/BagItem(Clone)");
        Assert.Equal("Love,Masonry,GoldCoins", Texts(Bag, "itemNameText"));
        // The PlayerPrefs file is read as a JSON map of string values, which is why the saved ints
        // compare as "1".
        var saved = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(PlayerPrefs.FilePath));
        Assert.Equal(("1", "1", "Love,Masonry,GoldCoins"), (saved["SortMode"], saved["IsCustomOrder"], saved["CustomOrder"]));
    }

    [Fact]
    public void BagKeepsTheDraggedOrderUntilASort()
    {
        OpenBag();
        // Two drags turn GoldCoins,Masonry,Love into Masonry,Love,GoldCoins and then into
        // Love,GoldCoins,Masonry.
        world.Do("drag", Bag + "/BagItem(Clone)");
        world.Do("drag", Bag + "/BagItem(Clone)");
        // The first item is kept so the wait below can tell that the list was rebuilt. Unity's ==
        // reports a destroyed object as null.
        GameObject shown = Items(Bag).First().gameObject;
        Click("BagUI/btn_close");
        Click("LobbyUI/btn_bag");
        world.Wait(() => shown == null && Items(Bag).Count() == 3);
        Assert.Equal("Love,GoldCoins,Masonry", Texts(Bag, "itemNameText"));
        Click("BagUI/btn_sort");
        Assert.Equal("GoldCoins,Love,Masonry", Texts(Bag, "itemNameText"));
        // The default of 1 makes this assertion fail if the key is missing, so a 0 shows that
        // sorting saved a cleared flag.
        Assert.Equal(0, PlayerPrefs.GetInt("IsCustomOrder", 1));
    }

    [Fact]
    public void ChatAppendsEachMessageOnce()
    {
        Peer pal = ChatWith("one", out long a, out long b);
        Click("ChatUI/btn_Close");
        OpenChat(b, "one");
        // The extra frames give a duplicated history line time to appear before the single entry
        // is checked.
        Player.Run(0.5f);
        Assert.Equal("one", Texts(ChatList, "Text"));
        Say(pal, b, a, "two");
        world.Do("type", "ChatUI/Text", "three");
        Click("ChatUI/btn_send");
        world.Wait(() => Texts(ChatList, "Text").Length > 3);
        // After the third message arrives, the frames run longer so that any second copy would
        // have time to show.
        Player.Run(0.5f);
        Assert.Equal("one,two,three", Texts(ChatList, "Text"));
    }

    [Fact]
    public void FriendAndRequestListsFollowEmptyReplies()
    {
        world.NewPlayer();
        Peer pal = Friend(out long b, Me);
        Click("LobbyUI/btn_friend");
        world.Wait(() => Texts(FriendList, "uid") == b.ToString());
        // The pal deletes the friendship from its side, so the client's next fetch gets an empty
        // list and must clear the item it showed.
        pal.SendMsg(new Msg { cmd = CMD.ReqDeleFriend, reqDeleFriend = new ReqDeleFriend { UId = b, FriendUId = Me } });
        Assert.Empty(FriendsOf(pal, b));
        Click("FriendUI/btn_close");
        Click("LobbyUI/btn_friend");
        world.Wait(() => !Items(FriendList).Any(), 2);
        Add(pal, b, Me);
        Click("FriendUI/btn_request");
        world.Wait(() => Texts(Notes, "uid") == b.ToString());
        // A new player has no requests, so the list must drop the items left from the previous
        // account.
        world.NewPlayer();
        Click("LobbyUI/btn_friend");
        Click("FriendUI/btn_request");
        world.Wait(() => !Items(Notes).Any(), 2);
    }

    // A new player whose "每日登录" the stand-in marked done: 100 coins.
    void Rewarded()
    {
        world.NewPlayer();
        Peer p = Connect();
        p.SendMsg(new Msg { cmd = CMD.SndTaskChange, taskChange = new TaskChange { UId = Me, description = "每日登录", isCompleted = true } });
        // The bag reply arrives under CMD.ReqGetBag, and it must already hold the 100 coins from
        // the completed task.
        Assert.Equal(100, p.Ask(new Msg { cmd = CMD.ReqBag, reqBag = new ReqBag { UId = Me } }, CMD.ReqGetBag).rspBag.bag.GoldCoinsNum);
    }

    // The bag of a rewarded player, sorted by quantity.
    void OpenBag()
    {
        Rewarded();
        Click("LobbyUI/btn_bag");
        world.Wait(() => Items(Bag).Count() == 3);
        Click("BagUI/btn_sort");
        // The sort button steps through modes, and the saved mode may differ between runs. When
        // the mode is not 0 after one click, a second click brings the bag to quantity order.
        if (PlayerPrefs.GetInt("SortMode") != 0)
        {
            Click("BagUI/btn_sort");
        }
        Assert.Equal("GoldCoins,Masonry,Love", Texts(Bag, "itemNameText"));
    }

    // A new player a in the chat with a friend b who said something.
    Peer ChatWith(string said, out long a, out long b)
    {
        world.NewPlayer();
        a = Me;
        Peer pal = Friend(out b, a);
        Say(pal, b, a, said);
        OpenChat(b, said);
        return pal;
    }

    void OpenChat(long friend, string history)
    {
        // A test may already be on FriendUI after closing a chat, and the lobby button is only
        // clicked when it is not.
        if (!world.Shown("FriendUI"))
        {
            Click("LobbyUI/btn_friend");
        }
        world.Wait(() => Texts(FriendList, "uid") == friend.ToString());
        Click(FriendList + "/FriendItem(Clone)", "right");
        Click(Menu + "/ChatBtn");
        world.Wait(() => world.Shown("ChatUI") && Texts(ChatList, "Text") == history);
    }

    void Click(string path, string rest = "")
    {
        world.Do("click", path, rest);
    }

    IEnumerable<Transform> Items(string list)
    {
        return world.Find(list).transform.Cast<Transform>();
    }

    string Texts(string list, string child, bool sprite = false)
    {
        // Each entry is the Text of the named child, or its Image sprite name when sprite is true.
        // A missing sprite gives an empty entry between the commas.
        return string.Join(",", Items(list).Select(t => t.Find(child)).Select(t => sprite ? t.GetComponent<Image>().sprite?.name : t.GetComponent<Text>().text));
    }

    Peer Connect()
    {
        nets.Add(Peer.Connect(world));
        // The net is kept for Dispose, and its client session is returned to send and receive on.
        return nets.Last().clientSession;
    }

    // A second player with a role (and head).
    Peer Pal(out long uid, string head = "")
    {
        Peer p = Connect();
        string name = $"pal{++pals}_{world.Port}";
        p.Ask(new Msg { cmd = CMD.ReqReg, reqReg = new ReqReg { Username = name, Password = "pw" } }, CMD.RspReg);
        uid = p.Ask(new Msg { cmd = CMD.ReqLogin, reqLogin = new ReqLogin { username = name, password = "pw" } }, CMD.RspLogin).rspLogin.uid;
        // Role 2 is fixed for pals. The head is passed unchanged, which is empty unless a test
        // supplies an upload result.
        p.Ask(new Msg { cmd = CMD.ReqCreateRole, reqCreateRole = new ReqCreateRole { uid = uid, roleId = 2, roleName = "role_" + name, head = head } }, CMD.RspCreateRole);
        return p;
    }

    // A pal made a friend of uid through the stand-in.
    Peer Friend(out long pal, long uid)
    {
        Peer p = Pal(out pal);
        // Single assumes uid had no other pending request, which holds for a fresh player.
        Accept(p, Add(p, pal, uid).Single());
        return p;
    }

    static void Accept(Peer p, FriendRequestDTO request)
    {
        p.SendMsg(new Msg { cmd = CMD.ReqAcceptFriend, reqAcceptFriend = new ReqAcceptFriend { RequestId = request.Id } });
        // After acceptance the sender's friend list must hold exactly one entry, so this only
        // suits senders with no other friends.
        Assert.Single(FriendsOf(p, request.SenderId));
    }

    static List<FriendRequestDTO> Add(Peer p, long from, long to)
    {
        p.SendMsg(new Msg { cmd = CMD.ReqAddFriend, reqAddFriend = new ReqAddFriend { UId = from, FriendUId = to } });
        // This returns every request addressed to `to`, not only the one just sent.
        return Requests(p, to);
    }

    static List<FriendRequestDTO> Requests(Peer p, long uid)
    {
        return p.Ask(new Msg { cmd = CMD.ReqGetFriendRqequests, reqGetFriendRequests = new ReqGetFriendRequests { UserId = uid } }, CMD.rspGetUserNotices).rspGetFriendRequests.FriendRequests;
    }

    static Friends[] FriendsOf(Peer p, long uid)
    {
        return p.Ask(new Msg { cmd = CMD.ReqFriends, reqFriends = new ReqFriedns { UId = uid } }, CMD.RspGetUserFriends).rspFriedns.FriendsList;
    }

    static void Say(Peer p, long from, long to, string text)
    {
        // The call waits for CMD.RspChatMessage, so the message is confirmed before the client's
        // chat is opened or checked.
        p.Ask(new Msg { cmd = CMD.ReqSendMessage, chatMessage = new ChatMessage { SendUID = from, ReceiverUID = to, Message = text, Timestamp = DateTime.Now } }, CMD.RspChatMessage);
    }
}
