/*
 * Checks the rules that Game1, Camera, Bullet, Bot and Debris keep, either by calling their
 * members directly or by playing Game1's real loop through Play. Private Game1 state is read,
 * written and invoked by name through Play's reflection helpers Get, Set and Call. Each test
 * builds its own Play inside a using, so Dispose signs gamers out, restores trial mode and clears
 * sessions before the next test. Tests that call Build_Level or Spawn without running the game
 * first set a fresh camera, and their assertions read it back through play.Camera.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;
using static Frag_Your_Friends.Tests.Play;

namespace Frag_Your_Friends.Tests
{
    /// <summary>The rules the jobs rest on, related cases together.</summary>
    public class RuleTests
    {
        /// <summary>
        /// A camera at the origin, looking along negative Z with Up as up, for pilot one; a test
        /// sets its points, speed or active flag as it needs.
        /// </summary>
        private static Camera NewCamera(Play play) => new Camera(play.Game, Vector3.Zero, new Vector3(0, 0, -1), Vector3.Up, PlayerIndex.One);

        [Fact]
        public void Build_Level_walls_in_four_different_maps_and_spawns_under_the_ceiling()
        {
            using var play = new Play();
            play.Set("camera", NewCamera(play));
            // each level: its border block, and one block of its own layout
            var levels = new[] { (4, new[] { 1, 5, 2 }, 5), (5, new[] { 45, 3, 35 }, 4), (8, new[] { 10, 8, 10 }, 6), (7, new[] { 30, 1, 30 }, 6) };
            // Each tuple gives the border block expected at map[79,9,40], the coordinates of one
            // block of that level's layout, and the value there; for level 0, the border is 4 and
            // map[1,5,2] is 5.
            for (int level = 0; level < 4; level++)
            {
                play.Call<object>("Build_Level", level);
                int[,,] map = play.Get<int[,,]>("map");
                // Every level has the same 80 by 10 by 80 grid, and max_x follows the X size.
                Assert.Equal((80, 10, 80), (map.GetLength(0), map.GetLength(1), map.GetLength(2)));
                Assert.Equal(80f, play.Get<float>("max_x"));
                Assert.Equal(levels[level].Item1, map[79, 9, 40]);
                // This block is 1 in all four levels.
                Assert.Equal(1, map[40, 0, 1]);
                int[] at = levels[level].Item2;
                Assert.Equal(levels[level].Item3, map[at[0], at[1], at[2]]);
                Vector3 spawn = play.Camera.cameraPosition;
                // The spawn lands in the central 20 by 20 square of the map, at a height of
                // exactly 19.
                Assert.True(spawn.X >= 30 && spawn.X < 50 && spawn.Z >= 30 && spawn.Z < 50 && spawn.Y == 19);
            }
            // Level 3 was built last, so this cell is checked empty in the map it left behind.
            Assert.Equal(0, play.Get<int[,,]>("map")[45, 4, 41]);
        }

        [Fact]
        public void Spawn_pays_for_the_chosen_ship_or_falls_back_to_the_T90()
        {
            using var play = new Play();
            play.Set("camera", NewCamera(play));
            // Each case is (browse, points, expected model, points left): ship 1 costs 10 and ship
            // 2 costs 40, and one point short gives model 0 and keeps the points, as in (1, 9, 0,
            // 9).
            foreach (var (browse, points, model, left) in new[] { (1, 10, 1, 0), (1, 9, 0, 9), (2, 40, 2, 0), (2, 39, 0, 39) })
            {
                play.Set("browse", browse);
                play.Camera.points = points;
                // power[0] is dirtied before Spawn so that the check below proves Spawn resets all
                // three powers to 3.
                play.Camera.power[0] = 9;
                play.Call<object>("Spawn");
                Assert.Equal((model, model, left), (play.Camera.player_model, play.Camera.player_skin, play.Camera.points));
                Assert.Equal(new[] { 3, 3, 3 }, play.Camera.power);
                Assert.True(play.Camera.active && play.Camera.life == 50 && play.Camera.laser == 10);
            }
        }

        [Fact]
        public void Add_Message_keeps_the_five_newest_and_a_new_feed_forgets_the_old_one()
        {
            using var play = new Play();
            for (int a = 1; a <= 6; a++)
                play.Call<object>("Add_Message", "m" + a);
            // The newest message comes first; m1, the sixth from the top, is dropped.
            Assert.Equal(new[] { "m6", "m5", "m4", "m3", "m2" }, play.Get<string[]>("messages"));
            Assert.Equal(200, play.Get<int>("show_messages"));
            // A zero show_messages stands for a feed that has run out, so the next message starts
            // a new feed with the other four slots blanked.
            play.Set("show_messages", 0);
            play.Call<object>("Add_Message", "new");
            Assert.Equal(new[] { "new", "", "", "", "" }, play.Get<string[]>("messages"));
        }

        [Fact]
        public void Bullet_types_have_their_damage_and_muzzle_and_fly_until_above_30()
        {
            // The muzzle offset of each of the seven bullet types, indexed by type; at zero angles
            // a bullet starts at twice its muzzle.
            var muzzles = new[] { new Vector3(0, -0.25f, -1), new Vector3(-0.5f, 0, -1), new Vector3(0.5f, 0, -1), new Vector3(-0.5f, -0.25f, -1),
                new Vector3(0.5f, -0.25f, -1), new Vector3(0.5f, 0.25f, -1), new Vector3(-0.5f, 0.25f, -1) };
            for (int type = 0; type < 7; type++)
            {
                var bullet = new Bullet("Pilot 1", type, Vector3.Zero, 0, 0);
                Assert.Equal(new[] { 5, 7, 7, 10, 10, 10, 10 }[type], bullet.damage);
                Assert.Equal(2 * muzzles[type], bullet.pos);
            }
            // The last argument pitches the bullet up a quarter turn, so it climbs straight up
            // from the origin.
            var up = new Bullet("Pilot 1", 0, Vector3.Zero, 0, MathHelper.PiOver2);
            // The loop stops when the bullet goes inactive; the final check shows that it flies
            // until its step takes it past 30 and that no step overshoots by more than 1.5.
            for (int a = 0; a < 100 && up.active; a++)
            {
                Assert.True(up.pos.Y <= 30);
                up.Update();
            }
            Assert.InRange(up.pos.Y, 30, 31.5f);
        }

        [Fact]
        public void Add_Bullet_takes_the_first_free_slot()
        {
            using var play = new Play();
            // ToMenu runs first so that the game is past loading and its bullet array is in place
            // when the Do step calls Add_Bullet.
            Assert.True(play.Run(play.ToMenu(), Do(() =>
            {
                Bullet[] bullets = play.Get<Bullet[]>("bullets");
                Assert.Equal(0, play.Call<int>("Add_Bullet", "Bots", 3, Vector3.Zero, 0f, 0f));
                Assert.Equal(1, play.Call<int>("Add_Bullet", "Bots", 3, Vector3.Zero, 0f, 0f));
                bullets[0].active = false;
                // Freeing slot 0 makes it the first free slot again, even though slot 1 is still
                // taken, and the new owner and type overwrite the old ones.
                Assert.Equal(0, play.Call<int>("Add_Bullet", "Pilot 1", 4, Vector3.Zero, 0f, 0f));
                Assert.Equal(("Pilot 1", 4), (bullets[0].owner, bullets[0].type));
            })));
        }

        [Fact]
        public void A_cannon_aims_at_the_player_in_turns_and_keeps_its_angles_in_range()
        {
            // Bot kind 0 is the cannon; the player is 10 along positive X, a quarter turn to its
            // right.
            var cannon = new Bot(0, Vector3.Zero, 0, 0, 20, 0, 0);
            cannon.Update(new Vector3(10, 0, 0));
            // The first update sets the target angles and starts a decision count of 120.
            Assert.Equal((-1.57f, 0f, 120), (cannon.target_angle1, cannon.target_angle2, cannon.decision));
            for (int a = 0; a < 70; a++)
                cannon.Update(new Vector3(10, 0, 0));
            // it turns 0.02 a frame while its decision counts down from 119 to 61, then holds its aim
            Assert.Equal(-59 * 0.02f, cannon.leftrightRot, 3);
            Assert.Equal(Vector3.Zero, cannon.pos);
            // Out-of-range angles are corrected on the next update: a turn past 6.28 wraps to 0
            // and a pitch of 2 is held at 1.57.
            cannon.leftrightRot = 6.3f;
            cannon.updownRot = 2f;
            cannon.Update(Vector3.Zero);
            Assert.Equal((0f, 1.57f), (cannon.leftrightRot, cannon.updownRot));
            // the player behind it, across the half turn: it turns the short way
            cannon = new Bot(0, Vector3.Zero, 0, 0, 20, 0, 0);
            // With the player at (-10, 0, 0.5), the turn runs in the positive direction for the
            // same 59 frames.
            for (int a = 0; a < 70; a++)
                cannon.Update(new Vector3(-10, 0, 0.5f));
            Assert.Equal(59 * 0.02f, cannon.leftrightRot, 3);
            // its last turn takes it past 6.28, which loops over to 0: it is still on aim when it fires
            cannon = new Bot(0, Vector3.Zero, 5.102f, 0, 20, 0, 0);
            // Starting at 5.102, 59 turns of 0.02 give 6.282, which wraps to 0; after 112 updates
            // the decision count is 120 minus 111, which is 9.
            for (int a = 0; a < 112; a++)
                cannon.Update(new Vector3(0, 0, -10));
            Assert.Equal((9, 0f), (cannon.decision, cannon.leftrightRot));
            Assert.InRange(cannon.target_angle1, -0.05f, 0.05f);
        }

        [Fact]
        public void An_enemy_ship_turns_slowly_toward_the_player_and_flies_at_it()
        {
            // Bot kind 1 is the enemy ship; one update turns it by 0.005.
            var ship = new Bot(1, Vector3.Zero, 0, 0, 20, 0, 0);
            ship.Update(new Vector3(0, 0, -10));
            Assert.Equal(0.005f, ship.leftrightRot, 4);
            // Even when facing a quarter turn away, one update moves it 0.1 straight toward the
            // player along negative Z, with no drift in X.
            ship = new Bot(1, Vector3.Zero, MathHelper.PiOver2, 0, 20, 0, 0);
            ship.Update(new Vector3(0, 0, -10));
            Assert.Equal(new Vector3(0, 0, -0.1f).Z, ship.pos.Z, 3);
            Assert.Equal(0f, ship.pos.X, 3);
            // Ten turns of 0.005 cover the 0.05 left to Pi, and the rotation ends exactly at Pi.
            ship = new Bot(1, Vector3.Zero, MathHelper.Pi - 0.05f, 0, 20, 0, 0);
            for (int a = 0; a < 10; a++)
                ship.Update(new Vector3(-1000, 0, 50));
            Assert.Equal(MathHelper.Pi, ship.leftrightRot, 3);
        }

        [Fact]
        public void Wreck_debris_tips_over_falls_and_ends_with_its_life()
        {
            // Debris at height 30 with a life of 110 stays active for 109 updates while it tips
            // over to a pitch of -1.5 or below.
            var debris = new Debris(new Vector3(0, 30, 0), 0, 1.57f, 0, 110, 0, 0);
            for (int a = 0; a < 109; a++)
                debris.Update();
            Assert.True(debris.active);
            Assert.True(debris.updownRot <= -1.5f);
            float y = debris.pos.Y;
            // The 110th update still drops the debris by 0.1, and then it ends.
            debris.Update();
            Assert.Equal(y - 0.1f, debris.pos.Y, 2);
            Assert.False(debris.active);
            // Debris built with 1 as its fourth argument does not move on update.
            var still = new Debris(Vector3.One, 0, 1.57f, 1, 5, 0, 0);
            still.Update();
            Assert.Equal(Vector3.One, still.pos);
        }

        [Fact]
        public void The_camera_moves_only_while_active_and_keeps_its_pitch_in_range()
        {
            using var play = new Play();
            Camera camera = NewCamera(play);
            camera.movement_speed = 10;
            // The camera is not yet active, so this update leaves it at the origin.
            camera.Update(new GameTime());
            Assert.Equal(Vector3.Zero, camera.cameraPosition);
            camera.active = true;
            camera.Update(new GameTime());
            // With a movement speed of 10, one update with an empty GameTime moves the camera 0.25
            // along its facing.
            Assert.Equal(-0.25f, camera.cameraPosition.Z, 4);
            Assert.Equal(Matrix.CreateLookAt(camera.cameraPosition, camera.cameraPosition + new Vector3(0, 0, -1), Vector3.Up), camera.view);
            Assert.Equal(new Vector3(0, 0, -2.75f), camera.future_position(new Vector3(0, 0, -0.25f)));
            // A pitch of 2 is held at 1.3 by the next update.
            camera.updownRot = 2;
            camera.Update(new GameTime());
            Assert.Equal(1.3f, camera.updownRot);
        }

        [Fact]
        public void The_left_stick_pitches_the_camera_and_inverted_flips_it()
        {
            using var play = new Play();
            // The pitch is zeroed before each stick hold, so only the sign of the change is
            // checked: stick up raises the pitch, and with inverted on it lowers it.
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() => play.Camera.updownRot = 0),
                play.Hold(p => p.LeftStick = new Vector2(0, 1), 5), Do(() =>
                {
                    Assert.True(play.Camera.updownRot > 0);
                    play.Camera.inverted = true;
                    play.Camera.updownRot = 0;
                }), play.Hold(p => p.LeftStick = new Vector2(0, 1), 5), Do(() => Assert.True(play.Camera.updownRot < 0))));
        }

        [Fact]
        public void Shots_of_other_players_hit_a_wider_box_for_triple_damage()
        {
            using var play = new Play();
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                // Level 0 is built so that the corner position lies inside the map.
                play.Call<object>("Build_Level", 0);
                play.Camera.cameraPosition = new Vector3(80, 18, 80);
                // A Pilot 2 bullet of type 3 deals 10; it is placed 1.8 and 1.5 off in X and Z,
                // outside a tight box but inside the wider one for other players.
                int shot = play.Call<int>("Add_Bullet", "Pilot 2", 3, Vector3.Zero, MathHelper.Pi, 0f);
                play.Get<Bullet[]>("bullets")[shot].pos = play.Camera.cameraPosition - new Vector3(1.8f, 0, 1.5f);
            }), Wait(1), Do(() =>
            {
                // One frame later the life has gone from 50 to 20: 30 damage, three times the
                // bullet's 10.
                Assert.Equal(20, play.Camera.life);
                Assert.Equal("Pilot 2", play.Camera.killed_by);
            })));
        }

        [Fact]
        public void Out_of_trial_a_new_war_is_a_player_match_that_others_find()
        {
            using var play = new Play();
            // Trial mode is switched off before New War, so that the war is hosted as a network
            // session.
            Assert.True(play.Run(play.ToMenu(), Do(() => Guide.SimulateTrialMode = false), play.NewWar(), Do(() =>
            {
                Guide.ShowSignIn(1, true);
                AvailableNetworkSession found = NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { Gamer.SignedInGamers[PlayerIndex.Two] }, null).Single();
                // The session is hosted by Pilot 1, holds one gamer and has seven open public
                // slots.
                Assert.Equal(("Pilot 1", 1, 7), (found.HostGamertag, found.CurrentGamerCount, found.OpenPublicGamerSlots));
            })));
        }

        [Fact]
        public void ReceiveNetworkData_reads_shots_and_ships_and_bounds_their_model_and_skin()
        {
            using var play = new Play();
            var writer = new PacketWriter();
            Assert.True(play.Run(play.ToMenu(), Do(() =>
            {
                Guide.ShowSignIn(1, true);
                // Pilot two hosts as the other console, and pilot one joins that match as the
                // guest whose data the game reads.
                var host = HostMatch(0);
                var guest = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, new[] { Gamer.SignedInGamers[PlayerIndex.One] }, null)[0]);
                var place = new Vector3(10, 12, 14);
                // The shot and the ship go out in one packet; the angle bytes 128 and 64 are
                // 128/256 and 64/256 of a turn, which is Pi and Pi/2.
                WriteShot(writer, 3, new Vector3(1, 2, 3), 128);
                WriteShip(writer, place, 64, true, 9, 200);
                host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                play.Game.ReceiveNetworkData(guest.LocalGamers[0], new GameTime());
                Bullet shot = play.Get<Bullet[]>("bullets").Single(b => b.active);
                Assert.Equal(("Pilot 2", 3, 10), (shot.owner, shot.type, shot.damage));
                Assert.Equal(MathHelper.Pi, shot.leftrightRot, 3);
                Camera remote = play.Get<Camera[]>("temp_cameras")[0];
                // Model 9 and skin 200 are out of range, so both come back as 0.
                Assert.Equal((0, 0, true), (remote.player_model, remote.player_skin, remote.active));
                Assert.Equal(place, remote.cameraPosition);
                Assert.Equal(MathHelper.PiOver2, remote.leftrightRot, 3);
                // Two ship packets from the same sender are read in one call; the later one, with
                // active false, is what the remote camera ends up holding.
                WriteShip(writer, place, 64, true, 2, 2);
                host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                WriteShip(writer, place, 64, false, 2, 2);
                host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                play.Game.ReceiveNetworkData(guest.LocalGamers[0], new GameTime());
                Assert.Equal((2, 2, false), (remote.player_model, remote.player_skin, remote.active));
                // The same sender keeps slot 0, so no second remote camera is made.
                Assert.Null(play.Get<Camera[]>("temp_cameras")[1]);
            })));
        }

        [Fact]
        public void Saved_points_load_back_and_a_missing_file_leaves_them()
        {
            using var play = new Play();
            // Play points the storage root at its own new temporary folder, so no save file exists
            // yet.
            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
            Camera camera = NewCamera(play);
            camera.points = 5;
            // Loading without a file leaves the points at 5.
            play.Game.DoLoadGame(device, ref camera);
            Assert.Equal(5, camera.points);
            camera.points = 42;
            play.Game.DoSaveGame(device, camera);
            // Saving twice checks that a second save can write over the first one.
            play.Game.DoSaveGame(device, camera);
            Camera other = NewCamera(play);
            play.Game.DoLoadGame(device, ref other);
            Assert.Equal(42, other.points);
        }
    }
}
