/*
 * Runs the client through its account screens against the shared World fixture. The first test
 * registers, logs in and creates role 3 with an avatar. The avatar file is named through the
 * COMDLG32_PICK environment variable while its image is clicked. The test then checks the lobby,
 * logs out, waits for a ping, clears the cached client state and logs in again to see the role and
 * head come back. The second test checks each refusal message and a 404 from the image download.
 * The helpers read the popup text and colour, compare image bytes and count log lines by regex.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Host;
using Protocol.Body;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("World")]
public class AccountTests
{
    readonly World world;

    public AccountTests(World world)
    {
        this.world = world;
    }

    /// <summary>
    /// Sets a variable in the process environment through glibc, so this runs only where libc.so.6
    /// can be loaded.
    /// </summary>
    [DllImport("libc.so.6")]
    static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void RegistersLogsInCreatesARoleWithAnAvatarAndComesBackToTheLobby()
    {
        string name = world.Register();
        world.Login(name);
        Show("CreateRoleUI");
        world.Do("click", "CreateRoleUI/btn_role3");
        world.Do("type", "CreateRoleUI/panel/inputField_roleName", "hero_" + name);
        // Sixteen random bytes, so Holds matches only this run's avatar and never an image left by
        // another test.
        byte[] jpg = Guid.NewGuid().ToByteArray();
        string path = $"/tmp/head_{world.Port}_{new string('a', 64)}.jpg";
        File.WriteAllBytes(path, jpg);
        setenv("COMDLG32_PICK", path, 1);
        try
        {
            world.Do("click", "CreateRoleUI/panel/image");
            world.Wait(() => Holds("CreateRoleUI/panel/image", jpg));
        }
        finally
        {
            // Runs even when the wait fails, so the variable is emptied and the file removed
            // before any later click on the image.
            setenv("COMDLG32_PICK", "", 1);
            File.Delete(path);
        }
        world.Do("click", "CreateRoleUI/panel/btn_create");
        world.Wait(() => world.Shown("LobbyUI") && world.Text("LobbyUI/text_name") == "hero_" + name && Holds("LobbyUI/image_head", jpg));

        // Advances one frame, as Show does, before the lobby's logout button is clicked.
        Player.Frame();
        world.Do("click", "LobbyUI/btn_logout");
        world.Wait(() => world.Shown("LoginUI"));
        world.Wait(() => Count(@"^<color=cyan>.*ping:\d") > 0, 6); // past the state asked once on connect
        CacheSvc cache = MonoSingleton<CacheSvc>.Instance;
        // Cleared so that the wait below can pass only once the new login has set the state back
        // to Lobby.
        cache.ClientState = ClientStateEnum.None;
        world.Login(name);
        world.Wait(() => world.Shown("LobbyUI") && cache.ClientState == ClientStateEnum.Lobby && Holds("LobbyUI/image_head", jpg));
        // The role picked with btn_role3 above.
        Assert.Equal(3, cache.User.RoleId);
    }

    [Fact]
    public void RefusesEmptyFieldsATakenNameAWrongPasswordAnEmptyRoleNameAndAMissingHead()
    {
        world.ToLogin();
        // With no text the fields are left empty.
        world.Do("type", "LoginUI/username");
        world.Do("type", "LoginUI/password");
        Ready();
        Refused("LoginUI/btn", "用户名不能为空");
        world.Do("type", "LoginUI/username", "someone");
        Refused("LoginUI/btn", "密码不能为空");
        world.Do("click", "LoginUI/RegBtn");
        Refused("RegUI/btn", "用户名不能为空");
        world.Do("type", "RegUI/username", "someone");
        Refused("RegUI/btn", "密码不能为空");

        string name = world.Register();
        world.Do("click", "LoginUI/RegBtn");
        world.Do("type", "RegUI/username", name);
        world.Do("type", "RegUI/password", "other");
        // Counted before the click, because the log is shared with earlier tests: only a new line
        // proves this refusal.
        int taken = Count("<color=red>.*用户名已存在");
        world.Do("click", "RegUI/btn");
        world.Wait(() => Count("<color=red>.*用户名已存在") > taken);

        world.Do("click", "RegUI/btn2");
        world.Login(name, "wrong");
        world.Wait(() => world.Text("PopupMessage/messageText") == "登录失败！原因：密码错误");
        IsRed();
        Assert.True(world.Shown("LoginUI"));

        Ready();
        world.Login(name);
        Show("CreateRoleUI");
        world.Do("click", "CreateRoleUI/btn_role1");
        world.Do("type", "CreateRoleUI/panel/inputField_roleName");
        int warned = Count("角色名字不能为空");
        world.Do("click", "CreateRoleUI/panel/btn_create");
        // Checked right after the click with no wait, so the warning must be logged exactly once
        // within the click itself.
        Assert.Equal(warned + 1, Count("角色名字不能为空"));

        string error = null;
        // A file name no upload made. Success sets "downloaded", which fails the 404 check. The
        // error callback stores the message, and the empty progress callback ignores progress.
        MonoSingleton<HttpSvc>.Instance.DownloadImage("none_" + name + ".jpg", p => { }, t => error = "downloaded", e => error = e);
        world.Wait(() => error != null);
        Assert.Contains("404", error);
    }

    /// <summary>
    /// Clears the popup first, so a message left from before cannot pass. Then it clicks through
    /// Device directly: an empty or null answer means the click ran, and the message must be set by
    /// that call alone.
    /// </summary>
    void Refused(string button, string message)
    {
        Message().text = "";
        Assert.Equal("", Device.Execute("click GameRoot/Canvas/" + button) ?? "");
        Assert.Equal(message, Message().text);
        IsRed();
    }

    // A screen shown in this frame gets its Start (its listeners) in the next one.
    void Show(string screen)
    {
        world.Wait(() => world.Shown(screen));
        Player.Frame();
    }

    void Ready()
    {
        // Waits until the login button can be clicked again, for example after an earlier request
        // has finished.
        world.Wait(() => world.Find("LoginUI/btn").GetComponent<Button>().interactable);
    }

    void IsRed()
    {
        Color c = Message().color;
        // Only red, green and blue are compared; alpha may be anything.
        Assert.Equal((1f, 0f, 0f), (c.r, c.g, c.b));
    }

    Text Message()
    {
        return world.Find("PopupMessage/messageText").GetComponent<Text>();
    }

    bool Holds(string path, byte[] bytes)
    {
        // False, not an exception, when there is no texture, the texture is not a Texture2D or it
        // has no bytes.
        return (world.Find(path).GetComponent<RawImage>().texture as Texture2D)?.bytes?.SequenceEqual(bytes) == true;
    }

    int Count(string pattern)
    {
        // Counts every log line of the shared World, not only those of this test.
        return world.Logs.Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, pattern));
    }
}
