// Stand-in of the game server: client state, matchmaking, confirm, load and the battle of a two-player room,
// with a 100 ms tick for the disband timeout, the spawn and the role and monster sync.
using System;
using System.Collections.Generic;
using System.Linq;
using Protocol;
using Protocol.Body;
using Protocol.DBModel;

namespace Server
{
    public partial class GameServer
    {
        private class Room
        {
            public long id;
            public Account[] players;
            public bool[] confirm = new bool[2];
            public int[] progress = new int[2];
            // Whether a player gets the battle messages: set when the fight starts and on SndEnterRoom,
            // cleared when the player's session changes (a restoring client first rebuilds its scene).
            public bool[] ready = new bool[2];
            public ClientStateEnum phase = ClientStateEnum.RoomConfirm;
            public DateTime since = DateTime.Now;
            public RoleState[] roles;
            public List<WeaponObject> weapons;
            public List<MonsterState> monsters;
        }

        private readonly List<Account> queue = new List<Account>();
        private readonly List<Room> rooms = new List<Room>();
        private long nextRoom = 1, nextBullet = 1;

        private void HandleGame(ServerSession s, Msg m)
        {
            switch (m.cmd)
            {
                case CMD.SndEnterRoom:
                    Account e = Find(m.sndEnterRoom.uid);
                    if (e != null)
                    {
                        Bind(e, s);
                        if (e.room?.phase == ClientStateEnum.RoomFight)
                        {
                            e.room.ready[Array.IndexOf(e.room.players, e)] = true;
                        }
                    }
                    break;
                case CMD.ReqJoinMatch:
                    JoinMatch(s, Find(m.reqJoinMatch.uid));
                    break;
                case CMD.ReqLeaveMatch:
                    queue.Remove(Find(m.reqLeaveMatch.uid));
                    Send(s, new Msg { cmd = CMD.RspLeaveMatch });
                    break;
                case CMD.SndConfirm:
                    Confirm(Find(m.sndConfirm.uid));
                    break;
                case CMD.SndLoadPrg:
                    LoadProgress(Find(m.sndLoadPrg.uid), m.sndLoadPrg.progress);
                    break;
                case CMD.SndRoleState:
                    RoleState role = RoleOf(Find(m.sndRoleState.uid)), got = m.sndRoleState.roleState;
                    if (role != null && got != null)
                    {
                        role.pos = got.pos ?? role.pos;
                        role.dir = got.dir ?? role.dir;
                        role.mousePos = got.mousePos ?? role.mousePos;
                    }
                    break;
                case CMD.ReqPickupWeapon:
                    Pickup(Find(m.reqPickupWeapon.uid), m.reqPickupWeapon.weaponId);
                    break;
                case CMD.ReqWeaponFire:
                    Fire(s, Find(m.reqWeaponFire.uid), m.reqWeaponFire);
                    break;
                case CMD.ReqExitBattle:
                    ExitBattle(s, Find(m.reqExitBattle.uid));
                    break;
            }
        }

        /// <summary>Binds the player's uid to the session its messages now go to.</summary>
        private static void Bind(Account a, ServerSession s)
        {
            if (a.session != s && a.room != null)
            {
                a.room.ready[Array.IndexOf(a.room.players, a)] = false;
            }
            a.session = s;
        }

        private void ClientState(ServerSession s, Account a)
        {
            var rsp = new RspClientState { clientState = ClientStateEnum.None };
            if (a != null && a.loggedIn && a.user != null)
            {
                Bind(a, s);
                Room r = a.room;
                rsp.clientState = queue.Contains(a) ? ClientStateEnum.Match : r?.phase ?? ClientStateEnum.Lobby;
                if (r != null)
                {
                    User[] users = r.players.Select(p => p.user).ToArray();
                    rsp.roomConfirmState = new RoomConfirmState { roomId = r.id, userArr = users, confirmArr = r.confirm };
                    rsp.roomLoadState = new RoomLoadState { roomId = r.id, userArr = users };
                    rsp.roomFightState = new RoomFightState
                    {
                        roomId = r.id,
                        userArr = users,
                        roleStateArr = r.roles ?? new RoleState[0],
                        weaponObjectArr = r.weapons?.ToArray() ?? new WeaponObject[0],
                        monsterStateArr = r.monsters?.ToArray() ?? new MonsterState[0],
                    };
                }
            }
            Send(s, new Msg { cmd = CMD.RspClientState, rspClientState = rsp });
        }

        /// <summary>To every player still in the room; battle messages only to the ready ones.</summary>
        private static void Cast(Room r, Msg m, bool battle = false)
        {
            for (int i = 0; i < 2; i++)
            {
                if (r.players[i].room == r && (!battle || r.ready[i]))
                {
                    Send(r.players[i].session, m);
                }
            }
        }

        private void JoinMatch(ServerSession s, Account a)
        {
            if (a?.user == null || a.room != null)
            {
                return;
            }
            if (!queue.Contains(a))
            {
                queue.Add(a);
            }
            Send(s, new Msg { cmd = CMD.RspJoinMatch });
            if (queue.Count >= 2)
            {
                var r = new Room { id = nextRoom++, players = new[] { queue[0], queue[1] } };
                queue.RemoveRange(0, 2);
                rooms.Add(r);
                foreach (Account p in r.players)
                {
                    p.room = r;
                }
                Cast(r, new Msg { cmd = CMD.NtfMatchComplete, ntfMatchComplete = new NtfMatchComplete { roomId = r.id, userArr = r.players.Select(p => p.user).ToArray() } });
            }
        }

        private void Confirm(Account a)
        {
            Room r = a?.room;
            if (r?.phase != ClientStateEnum.RoomConfirm)
            {
                return;
            }
            r.confirm[Array.IndexOf(r.players, a)] = true;
            Cast(r, new Msg { cmd = CMD.NtfConfirm, ntfConfirm = new NtfConfirm { confirmArr = r.confirm } });
            if (r.confirm.All(c => c))
            {
                r.phase = ClientStateEnum.RoomLoad;
                r.since = DateTime.Now;
                Cast(r, new Msg { cmd = CMD.NtfStartLoad });
            }
        }

        private void LoadProgress(Account a, int progress)
        {
            Room r = a?.room;
            if (r?.phase != ClientStateEnum.RoomLoad)
            {
                return;
            }
            r.progress[Array.IndexOf(r.players, a)] = progress;
            Cast(r, new Msg { cmd = CMD.NtfLoadPrg, ntfLoadPrg = new NtfLoadPrg { progressArr = r.progress } });
            if (r.progress.All(p => p >= 100))
            {
                r.phase = ClientStateEnum.RoomFight;
                r.since = DateTime.Now;
                r.ready[0] = r.ready[1] = true;
                Cast(r, new Msg { cmd = CMD.NtfStartFight });
            }
        }

        private static RoleState RoleOf(Account a)
        {
            return a?.room?.roles?[Array.IndexOf(a.room.players, a)];
        }

        private void Spawn(Room r)
        {
            r.roles = new RoleState[2];
            for (int i = 0; i < 2; i++)
            {
                Account p = r.players[i];
                var pos = new NetVector2(i == 0 ? -3 : 3, 0);
                r.roles[i] = new RoleState
                {
                    uid = p.uid, roleId = p.user.RoleId, roleName = p.user.RoleName, pos = pos, dir = new NetVector2(0, 0),
                    mousePos = new NetVector2(pos.x, pos.y), hp = 100, maxHp = 100, integral = 0,
                };
            }
            r.weapons = new List<WeaponObject>
            {
                new WeaponObject { id = 1, assetId = 1, pos = new NetVector2(-3, -2) },
                new WeaponObject { id = 2, assetId = 2, pos = new NetVector2(3, -2) },
                new WeaponObject { id = 3, assetId = 1, pos = new NetVector2(0, -3) },
            };
            r.monsters = new List<MonsterState>();
            float[][] spots = { new float[] { -6, 5 }, new float[] { 0, 6 }, new float[] { 6, 5 } };
            for (int i = 0; i < spots.Length; i++)
            {
                r.monsters.Add(new MonsterState
                {
                    id = i + 1, pos = new NetVector2(spots[i][0], spots[i][1]), endPos = new NetVector2(spots[i][0], spots[i][1]),
                    state = StateEnum.Live, hp = MonsterHp,
                });
            }
            Cast(r, new Msg { cmd = CMD.NtfSpawnRole, ntfSpawnRole = new NtfSpawnRole { roleStates = r.roles } }, true);
            Cast(r, new Msg { cmd = CMD.NtfSpawnWeapon, ntfSpawnWeapon = new NtfSpawnWeapon { weaponObjectArr = r.weapons.ToArray() } }, true);
            Cast(r, new Msg { cmd = CMD.NtfSpawnMonster, ntfSpawnMonster = new NtfSpawnMonster { monsterStates = r.monsters.ToArray() } }, true);
        }

        private void Tick(object state)
        {
            lock (sync)
            {
                try
                {
                    foreach (Room r in rooms.ToArray())
                    {
                        double age = (DateTime.Now - r.since).TotalSeconds;
                        if (r.phase == ClientStateEnum.RoomConfirm && age >= ConfirmSeconds)
                        {
                            Cast(r, new Msg { cmd = CMD.NtfMatchDisband });
                            EndRoom(r);
                        }
                        else if (r.phase == ClientStateEnum.RoomFight && r.roles == null && age >= FightSpawnDelay)
                        {
                            Spawn(r);
                        }
                        else if (r.roles != null)
                        {
                            MoveMonsters(r, 0.1f);
                            Cast(r, new Msg { cmd = CMD.NtfSyncRole, ntfSyncRole = new NtfSyncRole { roleStates = r.roles } }, true);
                            Cast(r, new Msg { cmd = CMD.NtfSyncMonster, ntfSyncMonster = new NtfSyncMonster { monsterStates = r.monsters.ToArray() } }, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Server: tick failed: " + e);
                }
            }
        }

        private void EndRoom(Room r)
        {
            foreach (Account p in r.players.Where(p => p.room == r))
            {
                p.room = null;
            }
            rooms.Remove(r);
        }

        private void MoveMonsters(Room r, float dt)
        {
            foreach (MonsterState mo in r.monsters.Where(x => x.state == StateEnum.Live))
            {
                NetVector2 target = r.roles.Select(x => x.pos).OrderBy(p => Dist(p, mo.pos)).First();
                float d = Dist(target, mo.pos), step = Math.Min(d, MonsterSpeed * dt);
                if (d > 0)
                {
                    mo.pos = new NetVector2(mo.pos.x + (target.x - mo.pos.x) * step / d, mo.pos.y + (target.y - mo.pos.y) * step / d);
                }
                mo.endPos = new NetVector2(target.x, target.y);
            }
        }

        private static float Dist(NetVector2 a, NetVector2 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }

        private void Pickup(Account a, long weaponId)
        {
            RoleState role = RoleOf(a);
            WeaponObject w = a?.room?.weapons?.FirstOrDefault(x => x.id == weaponId);
            if (role != null && w != null)
            {
                a.room.weapons.Remove(w);
                role.weaponObject = w;
                Cast(a.room, new Msg { cmd = CMD.RspPickupWeapon, rspPickupWeapon = new RspPickupWeapon { uid = a.uid, weaponId = weaponId } }, true);
            }
        }

        private void Fire(ServerSession s, Account a, ReqWeaponFire req)
        {
            RoleState role = RoleOf(a);
            if (role == null || req.startPos == null || req.endPos == null)
            {
                return;
            }
            Room r = a.room;
            Send(s, new Msg { cmd = CMD.RspWeaponFire, rspWeaponFire = new RspWeaponFire() });
            var bullet = new BulletState { Id = nextBullet++, StartPos = req.startPos, EndPos = req.endPos, Speed = 10 };
            Cast(r, new Msg { cmd = CMD.NtfBulletState, ntfBulletState = new NtfBulletState { uid = a.uid, BulletState = bullet } }, true);
            // The first live monster along the shot within 0.6 of its segment takes the hit.
            NetVector2 p0 = req.startPos, p1 = req.endPos;
            float dx = p1.x - p0.x, dy = p1.y - p0.y, len2 = dx * dx + dy * dy;
            MonsterState hit = null;
            float best = float.MaxValue;
            foreach (MonsterState mo in r.monsters.Where(x => x.state == StateEnum.Live))
            {
                float t = len2 > 0 ? Math.Clamp(((mo.pos.x - p0.x) * dx + (mo.pos.y - p0.y) * dy) / len2, 0, 1) : 0;
                if (t < best && Dist(mo.pos, new NetVector2(p0.x + t * dx, p0.y + t * dy)) <= 0.6f)
                {
                    hit = mo;
                    best = t;
                }
            }
            if (hit != null)
            {
                hit.hp--;
                if (hit.hp <= 0)
                {
                    hit.hp = 0;
                    hit.state = StateEnum.Dead;
                    role.integral += 10;
                }
                Cast(r, new Msg { cmd = CMD.NtfMonsterHit, ntfMonsterHit = new NtfMonsterHit { monsterState = hit } }, true);
            }
        }

        private void ExitBattle(ServerSession s, Account a)
        {
            Send(s, new Msg { cmd = CMD.RspExitBattle });
            Room r = a?.room;
            if (r == null)
            {
                return;
            }
            r.ready[Array.IndexOf(r.players, a)] = false;
            a.room = null;
            if (r.players.All(p => p.room != r))
            {
                rooms.Remove(r);
            }
        }
    }
}
