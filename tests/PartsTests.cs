/*
 * Tests for single client parts, run in the shared World collection so they use its loaded scene
 * and its captured log. Each test builds the component it checks on new GameObjects, or uses one
 * already in the scene. It runs client frames through Player or world.Wait, asserts, and then
 * destroys what it made with Remove, mostly inside finally blocks. BulletPrefab gives both pool
 * tests a template object that carries a Bullet component.
 */
using System.IO;
using System.Linq;
using Assets.Scripts._01Commd;
using Newtonsoft.Json.Linq;
using Protocol.Body;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("World")]
public class PartsTests
{
    readonly World world;

    public PartsTests(World world)
    {
        this.world = world;
    }

    /// <summary>The GameScene's bullet prefab.</summary>
    static GameObject BulletPrefab()
    {
        GameObject bullet = new GameObject("Bullet");
        bullet.AddComponent<Bullet>();
        Player.Asset(bullet);
        return bullet;
    }

    /// <summary>Hides and destroys objects (hidden first so that no bullet updates before the destroy).</summary>
    static void Remove(params GameObject[] objects)
    {
        foreach (GameObject go in objects)
        {
            go.SetActive(false);
            // Unity's Object.Destroy only takes effect after the current update loop, so the
            // SetActive(false) above it is what stops the object from running in the meantime.
            Object.Destroy(go);
        }
    }

    [Fact]
    public void AudioPlaysTheNamedClipsFromResources()
    {
        AudioSvc audio = MonoSingleton<AudioSvc>.Instance;
        audio.PlayBGM("bgm");
        audio.PlaySound("click");
        AudioSource bgm = Player.Find("GameRoot/audioSouceBGM").GetComponent<AudioSource>();
        AudioSource sound = Player.Find("GameRoot/audioSourceSound").GetComponent<AudioSource>();
        Assert.Equal(("bgm", true), (bgm.clip.name, bgm.isPlaying));
        Assert.Equal(("click", true), (sound.clip.name, sound.isPlaying));
    }

    [Fact]
    public void AStarExportsTheGridAndFindsTheFirstPoint()
    {
        string file = Path.Combine(Application.streamingAssetsPath, "AStar.json");
        // The old file is deleted so that the parse below can only read a file that this run's
        // AStarMgr wrote.
        File.Delete(file);
        GameObject grid = new GameObject("AStarMgr");
        // AddComponent on an inactive object defers Awake until activation, so every field set
        // below is in place before the component runs when the grid becomes active.
        grid.SetActive(false);
        AStarMgr aStar = grid.AddComponent<AStarMgr>();
        aStar.m_NodeRadius = 0.5f;
        aStar.mapW = 30;
        aStar.mapH = 20;
        // The mask selects layer 8, the layer given to the wall, so only that collider blocks
        // nodes.
        aStar.layerMask = 1 << 8;
        aStar.isSpawnServerConfigFile = true;
        GameObject wall = new GameObject("wall0");
        wall.transform.SetParent(grid.transform, false);
        wall.layer = 8;
        wall.transform.position = new Vector3(0, 1, 0);
        // The wall is centred at (0,1) with size 1x4, so it covers x from -0.5 to 0.5 and y from
        // -1 to 3.
        wall.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1);
        grid.SetActive(true);
        try
        {
            JObject jo = JObject.Parse(File.ReadAllText(file));
            Assert.Equal((1f, 0.5f, 30, 20), ((float)jo["NodeDiameter"], (float)jo["NodeRadius"], (int)jo["MapW"], (int)jo["MapH"]));
            JArray nodes = (JArray)jo["Nodes"];
            Assert.Equal((30, 20), (nodes.Count, ((JArray)nodes[0]).Count));
            Assert.Equal((-14.5f, -9.5f, true), ((float)nodes[0][0]["x"], (float)nodes[0][0]["y"], (bool)nodes[0][0]["canWalk"]));
            // With a diameter of 1, node [i][j] sits at (-14.5 + i, -9.5 + j). Node [15][11] is at
            // (0.5, 1.5), on the wall's edge, and is expected to be blocked.
            Assert.Equal((0.5f, 1.5f, false), ((float)nodes[15][11]["x"], (float)nodes[15][11]["y"], (bool)nodes[15][11]["canWalk"]));

            // The first point is the step after the start, a walkable neighbour on the way round the wall.
            Assert.True(aStar.GetFirstPos(new Vector2(-5, 1), new Vector2(5, 1), out Vector2 first));
            Assert.Equal(new Vector2(-3.5f, 0.5f), first);
            // The target (0,1) is the wall's centre, and no first point is expected there.
            Assert.False(aStar.GetFirstPos(new Vector2(-5, 1), new Vector2(0, 1), out first));
        }
        finally
        {
            Remove(grid);
            File.Delete(file);
        }
    }

    [Fact]
    public void BulletPoolHandsOutAndTakesBackItsBullets()
    {
        GameObject prefab = BulletPrefab();
        GameObject go = new GameObject("BulletPool");
        go.SetActive(false);
        BulletPool pool = go.AddComponent<BulletPool>();
        // The prefab field is private, so reflection sets it while the object is still inactive,
        // before the pool first runs.
        typeof(BulletPool).GetField("bulletPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pool, prefab);
        go.SetActive(true);
        prefab.name = "Late"; // copies made from now on are named after it, the pooled ones are not
        // There are 21 requests. The first 20 are expected to be pre-made copies, still named
        // after "Bullet". The 21st must be made on demand from the renamed prefab.
        GameObject[] got = Enumerable.Range(0, 21).Select(i => pool.GetFromPool()).ToArray();
        try
        {
            Assert.All(got.Take(20), b => Assert.Equal(("Bullet(Clone)", true), (b.name, b.activeSelf)));
            Assert.Equal(("Late(Clone)", true), (got[20].name, got[20].activeSelf));
            pool.ReturnToPool(got[3]);
            Assert.False(got[3].activeSelf);
            // A returned bullet is handed out again ahead of making a new copy.
            Assert.Same(got[3], pool.GetFromPool());
            Assert.True(got[3].activeSelf);
        }
        finally
        {
            Remove(got.Append(go).ToArray());
        }
    }

    [Fact]
    public void ObjectPoolKeepsFightMgrsBulletsUnderItsParent()
    {
        GameObject parent = new GameObject("FightMgr");
        ObjectPool<Bullet> pool = new ObjectPool<Bullet>(BulletPrefab().GetComponent<Bullet>(), 10, parent.transform);
        try
        {
            // The constructor is expected to pre-create exactly 10 inactive children under the
            // given parent.
            Assert.Equal(10, parent.transform.childCount);
            Assert.All(parent.transform.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));
            Bullet[] got = Enumerable.Range(0, 11).Select(i => pool.Get()).ToArray();
            // The 11th Get grows the pool under the same parent, and Distinct confirms that no
            // instance was handed out twice.
            Assert.Equal((11, 11), (parent.transform.childCount, got.Distinct().Count()));
            Assert.All(got, b => Assert.True(b.gameObject.activeSelf && b.transform.parent == parent.transform));
            pool.Return(got[0]);
            Assert.False(got[0].gameObject.activeSelf);
            Assert.Same(got[0], pool.Get());
            // A null return is expected to be logged rather than thrown.
            pool.Return(null);
            Assert.True(world.Logged("Attempted to return a null Bullet to the pool."));
        }
        finally
        {
            Remove(parent);
        }
    }

    [Fact]
    public void MessageShowsInItsColourThenFadesAndClears()
    {
        Text text = world.Find("PopupMessage/messageText").GetComponent<Text>();
        MessageManager.Instance.ShowMessage("parts", Color.green);
        Assert.Equal(("parts", Color.green), (text.text, text.color));
        // After 0.7 seconds the text must still be fully opaque. Only later does the alpha drop
        // below 1, and the text is emptied after that.
        Player.Run(0.7f);
        Assert.Equal(("parts", 1f), (text.text, text.color.a));
        world.Wait(() => text.color.a < 1f);
        Assert.Equal("parts", text.text);
        world.Wait(() => text.text == "");
    }

    [Fact]
    public void OnClickLogsWhenItsObjectIsClicked()
    {
        GameObject go = new GameObject("Clickable");
        go.transform.SetParent(Player.Find("GameRoot/Canvas").transform, false);
        go.AddComponent<onClick>();
        // This check comes first so that the later check shows the log came from this click.
        Assert.False(world.Logged("GameObject clicked!"));
        world.Do("click", "Clickable");
        Assert.True(world.Logged("GameObject clicked!"));
        Remove(go);
    }

    [Fact]
    public void MonsterControllerMovesToItsSyncedStateEachPhysicsStep()
    {
        MonsterController monster = new GameObject("Monster").AddComponent<MonsterController>();
        monster.Sync(new MonsterState { pos = new NetVector2(3, 4) });
        // Sync alone does not move the object. The position changes only in later frames, which
        // the one-second wait allows.
        Assert.Equal(Vector3.zero, monster.transform.position);
        world.Wait(() => monster.transform.position == new Vector3(3, 4, 0), 1);
        Remove(monster.gameObject);
    }

    [Fact]
    public void PELogSavesLinesToGameRootsFile()
    {
        // The Guid makes the line unique, so Logged and the file search cannot match an entry left
        // by an earlier test.
        string line = "parts " + System.Guid.NewGuid();
        this.Log(line);
        Assert.True(world.Logged(line));
        using StreamReader reader = new StreamReader(new FileStream("2DGame.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        // The FileStream is opened with FileShare.ReadWrite so the open succeeds even while the
        // logger still holds the file open for writing.
        Assert.Contains("PartsTests >> " + line, reader.ReadToEnd());
    }
}
