/*
 * Tests the battle through the shared World. Duel logs the client in beside a Peer playing the
 * other account, and usually carries them into a fight. The own role is driven with device
 * commands (axis, key, mouse) through Dev, and time passes with Player.Run and Player.Frame.
 * Results are read from FightMgr's private dictionaries through Dic and from the peer's received
 * messages. The last two tests need no server: they build an AStarMgr grid around a box wall and
 * check path finding and how SyncMonster replaces its path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts._01Commd;
using Protocol;
using Protocol.Body;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Duel;

[Collection("World")]
public class BattleTests
{
    readonly World w;

    public BattleTests(World world)
    {
        w = world;
    }

    static Vector2 V(float x, float y) => new Vector2(x, y);

    /// <summary>
    /// The own role, found by the cached user id in FightMgr's role dictionary.
    /// </summary>
    static GameObject Me => Dic("role")[Cache.UId];

    static T Info<T>(string part) => Player.Find("FightMgr/Roleinfor/" + part).GetComponent<T>();

    // Walks onto ground weapon 1 at (-3, -2) and presses E.
    void PickUp()
    {
        // The role spawns at (-3, 0), so moving down reaches the weapon. RoleController.weapon is
        // set once the role stands on it.
        Dev("axis 0 -1");
        w.Wait(() => Me.GetComponent<RoleController>().weapon != null);
        Dev("axis 0 0");
        Dev("key E");
        w.Wait(() => Me.GetComponent<RoleController>().currentWeaponGO != null);
        Player.Run(0.6f);
    }

    /// <summary>
    /// Only active bullets among FightMgr's children count. SingleOrDefault throws if two fly at
    /// once, and the ?. skips children without a Bullet.
    /// </summary>
    static Bullet Flying() => FightMgr.Instance.transform.Cast<Transform>().Select(t => t.GetComponent<Bullet>()).SingleOrDefault(b => b?.gameObject.activeSelf == true);

    // A click of the left button aimed down, or from the role through a point.
    static void Shoot(Vector2? through = null)
    {
        // With no point the aim is straight down from x -3. Otherwise it is three times as far
        // along the same line: with the role at (-3, -2) and the point at (0, -2), the click lands
        // on (6, -2).
        Vector2 me = Me.transform.position, at = through == null ? V(-3, -20) : me + (through.Value - me) * 3;
        Dev($"mouse {at.x} {at.y} down");
        Dev($"mouse {at.x} {at.y} up");
    }

    [Fact]
    public void BattleSpawnsAndSyncsBothRoles()
    {
        using var d = new Duel(w, true);
        GameObject other = Dic("role")[d.peerUid];
        // The two spawn points: own role left, peer right.
        Assert.Equal((V(-3, 0), V(3, 0)), ((Vector2)Me.transform.position, (Vector2)other.transform.position));
        Assert.Equal(3, Dic("weapon").Count);
        Assert.Same(Me.transform, Player.Find("FightMgr/camera").GetComponent<Cinemachine.CinemachineVirtualCamera>().Follow);
        Assert.Equal((Cache.User.RoleName, "0", 1f), (Info<Text>("name").text, Info<Text>("intergral").text, Info<Image>("hp").fillAmount));
        Assert.Equal(Cache.UId, FightMgr.Instance.GetRoleSelf().uid);

        Dev("axis 1 0");
        w.Wait(() => Me.transform.position.x > -2);
        Dev("axis 0 0");
        // The server's sync must show the move too, not only the local transform.
        d.Await(CMD.NtfSyncRole, m => m.ntfSyncRole.roleStates[0].pos.x > -2);
        // The peer's role moved to (4, 2); the client must draw it within 0.2 units of there.
        d.Send(CMD.SndRoleState, 0, 4, 2);
        w.Wait(() => Vector2.Distance(other.transform.position, V(4, 2)) < 0.2f);
    }

    [Fact]
    public void PickupEquipsShotAndRemovesGroundWeapon()
    {
        using var d = new Duel(w, true);
        GameObject ground = Dic("weapon")[1];
        // The other role on ground weapon 2: E asks only for what the own role stands on.
        d.Send(CMD.SndRoleState, 0, 3, -2);
        w.Wait(() => Dic("role")[d.peerUid].GetComponent<RoleController>().weapon != null);
        // The own role stands on no weapon, so E changes nothing and weapon 2 stays on the ground.
        Dev("key E");
        Player.Run(0.5f);
        Assert.True(Dic("weapon").ContainsKey(2) && Me.GetComponent<RoleController>().currentWeaponGO == null);
        PickUp();
        Transform shot = Me.transform.Find("weaponRoot").GetChild(0);
        Assert.StartsWith("Shot0", shot.gameObject.name);
        Assert.True(ground == null && !Dic("weapon").ContainsKey(1));
    }

    [Fact]
    public void BulletFliesFromPoolAndReturnsAfter2sOrOnMonster()
    {
        using var d = new Duel(w, true);
        PickUp();
        Shoot();
        // The shot reaches the server and is forwarded to the other player.
        d.p.Expect(CMD.NtfBulletState);
        w.Wait(() => Flying() != null);
        Bullet bullet = Flying();
        Player.Run(1.5f);
        // Still active after 1.5 s and far below the start, then it must be gone within the next
        // second.
        Assert.True(bullet.gameObject.activeSelf && bullet.transform.position.y < -12);
        w.Wait(() => !bullet.gameObject.activeSelf, 1);

        Shoot(Dic("monster")[1].transform.position);
        w.Wait(() => Flying() != null);
        bullet = Flying();
        // Aimed at monster 1, the bullet must go back within 1.5 s.
        w.Wait(() => !bullet.gameObject.activeSelf, 1.5f);
    }

    [Fact]
    public void SecondPressWithinTheCooldownSendsNothing()
    {
        using var d = new Duel(w, true);
        PickUp();
        Shoot();
        d.p.Expect(CMD.NtfBulletState);
        Shoot();
        Player.Run(0.3f);
        // The second click came within 0.3 s of the first and produced no bullet message.
        Assert.DoesNotContain(d.p.Received, m => m.cmd == CMD.NtfBulletState);
    }

    [Fact]
    public void MonstersWalkAndPlayHitThenDeadAndStop()
    {
        using var d = new Duel(w, true);
        GameObject monster = Dic("monster")[1];
        Vector2 from = monster.transform.position;
        PickUp();
        // It walked (1.5 units a second) toward the role.
        float Gap(Vector2 at) => Vector2.Distance(at, Me.transform.position);
        // The monster has moved more than half a unit and is now closer to the role than where it
        // started.
        Assert.True(Vector2.Distance(from, monster.transform.position) > 0.5f && Gap(monster.transform.position) < Gap(from));
        Animator animator = monster.GetComponent<Animator>();
        // The server's monster 1: it walks straight, not the client's A* path.
        Vector2 Seen() => d.p.Received.ToArray().Last(m => m.ntfSyncMonster != null).ntfSyncMonster.monsterStates[0].pos.ToVector2();
        foreach (string state in new[] { "Hit", "Dead" })
        {
            // Up to five shots per state, aimed where the server last put the monster. The loop
            // stops as soon as the animator shows the state.
            for (int shots = 0; shots < 5 && !animator.GetBool(state); shots++)
            {
                Shoot(Seen());
                Player.Run(0.55f);
            }
            // After the first phase Hit is true and Dead false; after the second both are true.
            Assert.Equal((true, state == "Dead"), (animator.GetBool(state), animator.GetBool("Dead")));
        }
        Vector3 dead = monster.transform.position;
        Player.Run(0.5f);
        Assert.Equal(dead, monster.transform.position);
        // The kill adds 10 to the score shown in the role panel.
        w.Wait(() => Info<Text>("intergral").text == "10");
    }

    [Fact]
    public void EscapeTogglesExitPanelToLobbyAndMatchWorksAgain()
    {
        using var d = new Duel(w, true);
        // The first Escape opens the exit panel and the second closes it.
        Dev("key Escape");
        Dev("key Escape");
        Assert.False(Player.Find("FightUImgr/GameExit").activeSelf);
        d.Exit();
        Assert.Empty(Dic("role"));
        Assert.Null(FightMgr.Instance.GetRoleSelf());
        // A new match after leaving still spawns both roles.
        d.Fight();
        Assert.Equal(2, Dic("role").Count);
    }

    // AStarMgr.Instance: 10 x 10 nodes (unit ones around (0, 0)) on a wall from (x, -3) to (x, 3), read by Awake.
    static AStarMgr Grid(float x = 0, float radius = 0.5f)
    {
        // Layer 8 and the mask 1 << 8 make this box the only obstacle the grid sees. Its 1 by 6
        // size, centred at height 0, spans y from -3 to 3.
        var wall = new GameObject("TestGrid") { layer = 8 };
        wall.transform.position = new Vector3(x, 0, 0);
        wall.AddComponent<BoxCollider>().size = new Vector3(1, 6, 1);
        AStarMgr grid = wall.AddComponent<AStarMgr>();
        grid.m_NodeRadius = radius;
        grid.mapW = grid.mapH = 10;
        grid.layerMask = 1 << 8;
        // Called after the fields are set, so the grid is built from them.
        grid.Awake();
        return grid;
    }

    [Fact]
    public void FindPathBlockedSamePointAndAroundAWall()
    {
        AStarMgr grid = Grid();
        Vector2 center = grid.GetFromPos(V(-3, 0)).worldPos;
        // Start on the wall gives -1, an end on the wall gives -1 too, and the same start and end
        // give -3.
        Assert.Equal(-1, grid.FindPath(V(0, 0), V(3, 0), out _));
        Assert.Equal(-1, grid.FindPath(V(-3, 0), V(0, 1), out _));
        Assert.Equal(-3, grid.FindPath(V(3, 2), V(3, 2), out _));
        Assert.Equal(0, grid.FindPath(V(-3, 0), V(3, 0), out List<AStarNode> path));
        // Path finding has not moved the node at (-3, 0).
        Assert.Equal(center, grid.GetFromPos(V(-3, 0)).worldPos);
        // The grid object is destroyed first, and the path list is still read afterwards.
        UnityEngine.Object.Destroy(grid.gameObject);
        Assert.Equal((V(-3, 0), V(3, 0)), (path[0].worldPos, path[^1].worldPos));
        Assert.All(path, n => Assert.Equal(NodeType.Walk, n.type));
        // The wall ends at y ±3, so the path must go over or under it.
        Assert.Contains(path, n => Math.Abs(n.worldPos.y) > 3);
        // Away from the origin, on nodes of 2 units, a point still finds the node under it.
        AStarMgr moved = Grid(10, 1);
        // With a radius of 1 each node is 2 units wide; the point on the wall at x 10 must map to
        // a Stop node.
        Assert.Equal(NodeType.Stop, moved.GetFromPos(V(10, 0)).type);
        UnityEngine.Object.Destroy(moved.gameObject);
    }

    [Fact]
    public void SyncMonsterReplacesPathOnlyForANewEnd()
    {
        AStarMgr grid = Grid();
        Animator animator = new GameObject("TestMonster").AddComponent<Animator>();
        SyncMonster monster = animator.gameObject.AddComponent<SyncMonster>();
        // Each state starts the monster at (-3, 0); only the end changes.
        MonsterState State(float x, float y) => new MonsterState { pos = new NetVector2(-3, 0), endPos = new NetVector2(x, y) };
        // The private path and its index are read by reflection.
        List<Vector2> Path() => (List<Vector2>)Field(monster, "currentPath");
        int Index() => (int)Field(monster, "pathIndex");
        monster.Init(State(3, 0));
        monster.Sync(State(3, 0));
        List<Vector2> path = Path();
        Assert.Equal(V(3, 0), path[^1]);
        // Waits until the monster has walked past two points of its path.
        w.Wait(() => Index() >= 2);
        int index = Index();
        monster.Sync(State(3, 0));
        // The same end keeps the same list and index, so the walk goes on.
        Assert.Same(path, Path());
        Assert.Equal(index, Index());
        monster.Sync(State(-3, 3));
        // A new end gives a new path, started from index 0.
        Assert.Equal((V(-3, 3), 0), (Path()[^1], Index()));
        monster.Sync(State(0, 1)); // on the wall: no path
        Assert.Equal(V(-3, 3), Path()[^1]);
        // The monster finishes the old path and stops running.
        w.Wait(() => Index() == Path().Count && !animator.GetBool("Run"));
        UnityEngine.Object.Destroy(grid.gameObject);
        UnityEngine.Object.Destroy(animator.gameObject);
    }
}
