/*
 * Plays the game frame by frame through the Play harness and checks its state between steps. Each
 * test builds a Play in a using block and hands Run a list of steps. ToMenu and NewWar reach a
 * screen, Press and Hold drive the pad, and Wait and Until let frames pass. Look captures the
 * screen for Shows, and Do asserts or overwrites game fields reached by name through Get and Call.
 * Steps run in the order given, so a value set in one Do is what the following frames start from.
 * The online tests host a second session in this process with HostMatch and must pump it with
 * Update themselves.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Xunit;
using static Frag_Your_Friends.Tests.Play;

namespace Frag_Your_Friends.Tests
{
    /// <summary>One test for each thing the game does, played through the controller stand-in.</summary>
    public class JobTests
    {
        private static readonly Rectangle Screen = new Rectangle(0, 0, 800, 480);

        [Fact]
        public void Start_A_claims_the_game_loads_the_content_and_loops_the_song()
        {
            using var play = new Play();
            // The first Do runs before ToMenu: thePlayer is still false and orange shows at
            // 300,100. The second Do checks what ToMenu leaves. Pad One owns the game and the menu
            // is open on entry 0 with no session yet. The skybox has exactly six meshes, and the
            // song is playing and set to repeat.
            Assert.True(play.Run(play.Look(), Do(() =>
            {
                Assert.False(play.Get<bool>("thePlayer"));
                Assert.True(play.Shows(Color.Orange, new Rectangle(300, 100, 100, 130)));
            }), play.ToMenu(), Do(() =>
            {
                Assert.Equal(PlayerIndex.One, play.Get<PlayerIndex>("myIndex"));
                Assert.True(play.Get<bool>("menu"));
                Assert.Equal(0, play.Get<int>("choice"));
                Assert.Null(play.Get<NetworkSession>("networkSession"));
                Assert.Equal(6, play.Get<Model>("skyboxModel").Meshes.Count);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.True(MediaPlayer.IsRepeating);
            })));
        }

        [Fact]
        public void Sign_in_gives_the_camera_its_gamer_and_signing_out_clears_it_and_asks_again()
        {
            using var play = new Play();
            Assert.True(play.Run(play.ToMenu(), Do(() =>
            {
                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                Assert.Same(gamer, play.Camera.g);
                Assert.NotNull(play.Get<Texture2D>("gamer_picture"));
                // Both nulls are asserted in the same step as SignOut, with no frame between. The
                // game must therefore drop the camera's gamer and the picture when the sign-out
                // happens, not on a later frame.
                gamer.SignOut();
                Assert.Null(play.Camera.g);
                Assert.Null(play.Get<Texture2D>("gamer_picture"));
            }), Wait(2), Do(() =>
            {
                // Two frames later a gamer is signed in at PlayerIndex.One again. The camera must
                // hold that same object, with a picture loaded for it.
                Assert.Same(Gamer.SignedInGamers[PlayerIndex.One], play.Camera.g);
                Assert.NotNull(play.Get<Texture2D>("gamer_picture"));
            })));
        }

        [Fact]
        public void Quitting_a_war_saves_the_points_and_the_next_start_loads_them()
        {
            string folder;
            // This Play is disposed before the file is read and before the second Play starts on
            // the same folder, so the two games never run at once.
            using (var play = new Play())
            {
                // Start then A leaves the war. The step waits until the menu is back and is_saving
                // has reached 2.
                Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() => play.Camera.points = 7),
                    play.Press(Buttons.Start), play.Press(Buttons.A), Until(() => play.Get<bool>("menu") && play.Get<int>("is_saving") == 2)));
                folder = play.SaveFolder;
            }
            // The points are stored as an XML element in a file named FYF_Points, inside a folder
            // of the same name.
            Assert.Contains("<points>7</points>", File.ReadAllText(Path.Combine(folder, "FYF_Points", "FYF_Points")));
            // Passing the first folder to Play makes this start read the saved 7 back by the time
            // the menu shows.
            using var next = new Play(folder);
            Assert.True(next.Run(next.ToMenu(), Do(() => Assert.Equal(7, next.Camera.points))));
        }

        [Fact]
        public void The_menu_moves_by_stick_and_d_pad_and_shows_the_trial_mode_and_points()
        {
            using var play = new Play();
            // Traced choice: 0; DPadDown gives 1; three frames of left stick down move one step
            // only, to 2; DPadUp gives 1. The three DPadDowns that follow give 2, 3 and 3, so the
            // menu stops at its last entry instead of wrapping.
            Assert.True(play.Run(play.ToMenu(), play.Press(Buttons.DPadDown), play.Hold(p => p.LeftStick = new Vector2(0, -1), 3),
                Do(() => Assert.Equal(2, play.Get<int>("choice"))),
                play.Press(Buttons.DPadUp), Do(() => Assert.Equal(1, play.Get<int>("choice"))),
                play.Press(Buttons.DPadDown), play.Press(Buttons.DPadDown), play.Press(Buttons.DPadDown),
                Do(() => Assert.Equal(3, play.Get<int>("choice"))),
                play.Look(), Do(() =>
                {
                    // With choice at 3, the captured screen must show yellow at 300,90 and pale
                    // turquoise at 75,75, and rotatey must be above 0.
                    Assert.True(play.Shows(Color.Yellow, new Rectangle(300, 90, 250, 30)));
                    Assert.True(play.Shows(Color.PaleTurquoise, new Rectangle(75, 75, 150, 25)));
                    Assert.True(play.Get<float>("rotatey") > 0);
                })));
        }

        [Fact]
        public void Help_pages_wrap_around_turn_the_ship_and_return_to_the_menu()
        {
            using var play = new Play();
            // Choice 2 with A opens game_type browse, where the left stick still turns the ship.
            // Traced pages: DPadUp from 0 wraps to 6, three frames of right stick down wrap on to
            // 0, and three frames of right stick right go back to 6. The pages 0 to 6 therefore
            // wrap both ways. B must return to the menu, and A then Start must leave it there with
            // ask_to_quit false.
            Assert.True(play.Run(play.ToMenu(), play.Press(Buttons.DPadDown), play.Press(Buttons.DPadDown), play.Press(Buttons.A),
                Do(() => Assert.Equal("browse", play.Get<string>("game_type"))),
                play.Hold(p => p.LeftStick = new Vector2(1, 0), 5),
                Do(() => Assert.NotEqual(0f, play.Camera.leftrightRot)),
                play.Press(Buttons.DPadUp), Do(() => Assert.Equal(6, play.Get<int>("browse"))),
                play.Hold(p => p.RightStick = new Vector2(0, -1), 3), Do(() => Assert.Equal(0, play.Get<int>("browse"))),
                play.Hold(p => p.RightStick = new Vector2(1, 0), 3), Do(() => Assert.Equal(6, play.Get<int>("browse"))),
                play.Look(), Do(() => Assert.True(play.Shows(Color.Orange, new Rectangle(150, 100, 150, 30)))),
                play.Press(Buttons.B), Do(() => Assert.True(play.Get<bool>("menu"))),
                play.Press(Buttons.A), play.Press(Buttons.Start), Do(() => Assert.True(play.Get<bool>("menu") && !play.Get<bool>("ask_to_quit")))));
        }

        [Fact]
        public void New_war_builds_the_level_of_the_session_properties_in_a_local_session_and_spawns()
        {
            using var play = new Play();
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                NetworkSession session = play.Get<NetworkSession>("networkSession");
                int level = session.SessionProperties[0].Value;
                // Session property 0 holds the level, and the block at map[0,1,0] differs per
                // level: level 0 gives 4, level 1 gives 5, level 2 gives 8 and level 3 gives 7.
                Assert.Equal(new[] { 4, 5, 8, 7 }[level], play.Get<int[,,]>("map")[0, 1, 0]);
                Assert.Single(session.LocalGamers);
                // In the stubbed network Find lists only live sessions of the asked type. An empty
                // PlayerMatch list shows the war opened no match that others could find.
                Assert.Empty(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null));
                Assert.Equal(50, play.Camera.life);
            })));
        }

        [Fact]
        public void Flight_moves_forward_turns_drifts_stays_under_the_ceiling_and_ends_in_a_wall()
        {
            using var play = new Play();
            Vector3 start = Vector3.Zero;
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                // Rebuilding as level 0 makes the positions below fall in a known layout, whatever
                // level the session chose.
                play.Call<object>("Build_Level", 0);
                play.Camera.cameraPosition = start = new Vector3(80, 18, 80);
                play.Camera.leftrightRot = 0;
            }), Wait(10), Do(() =>
            {
                // Ten frames with no input at leftrightRot 0 must carry the ship more than one
                // unit toward lower z, while x stays the same to two decimals.
                Assert.True(play.Camera.cameraPosition.Z < start.Z - 1);
                Assert.Equal(start.X, play.Camera.cameraPosition.X, 2);
                start = play.Camera.cameraPosition;
            }), play.Hold(p => p.LeftStick = new Vector2(1, 0), 10), Do(() => Assert.True(play.Camera.leftrightRot < -0.2f)),
                play.Hold(p => p.RightStick = new Vector2(0, -1), 10), Do(() =>
                {
                    // Ten frames of right stick down must take y below 17.5. The next step then
                    // puts y at 25.
                    Assert.True(play.Camera.cameraPosition.Y < 17.5f);
                    play.Camera.cameraPosition.Y = 25;
                }), Wait(1), Do(() =>
                {
                    // One frame brings y from 25 back to exactly 18, the ceiling this test
                    // expects.
                    Assert.Equal(18f, play.Camera.cameraPosition.Y);
                    // From x 6 at leftrightRot PiOver2 the ship must head toward lower x. Until
                    // waits for active to turn false, and by then x must be under 3.
                    play.Camera.cameraPosition = new Vector3(6, 18, 80);
                    play.Camera.leftrightRot = MathHelper.PiOver2;
                    play.Camera.updownRot = 0;
                }), Until(() => !play.Camera.active), Do(() => Assert.True(play.Camera.cameraPosition.X < 3))));
        }

        [Fact]
        public void The_right_trigger_fires_by_ship_uses_laser_and_shots_end_in_blocks()
        {
            using var play = new Play();
            Bullet[] bullets = null;
            // Fired sorts the types of the player's live shots, so the checks below do not depend
            // on which bullet slots were filled.
            int[] Fired() => bullets.Where(b => b.active && b.owner == "Pilot 1").Select(b => b.type).OrderBy(t => t).ToArray();
            // Reset clears every bullet, refills laser to 10 and zeroes fire_spot and reload_time,
            // so each ship model fires from the same state.
            void Reset(int model) { foreach (Bullet b in bullets) b.active = false; play.Camera.player_model = model; play.Camera.laser = 10; play.Camera.fire_spot = 0; play.Camera.reload_time = 0; }
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                play.Call<object>("Build_Level", 0);
                bullets = play.Get<Bullet[]>("bullets");
                play.Camera.cameraPosition = new Vector3(80, 18, 80);
                play.Camera.leftrightRot = 0;
                Reset(0);
            }), play.Hold(p => p.RightTrigger = 1, 1), Do(() =>
            {
                // Model 0 fires one shot of type 0 in a single frame and spends one laser unit,
                // from 10 to 9.
                Assert.Equal(new[] { 0 }, Fired());
                Assert.Equal(9, play.Camera.laser);
                Reset(1);
            }), play.Hold(p => p.RightTrigger = 1, 10), Do(() =>
            {
                // Ten frames of trigger with model 1 must leave shots of types 1 and 2 alive.
                Assert.Equal(new[] { 1, 2 }, Fired());
                Reset(2);
            }), play.Hold(p => p.RightTrigger = 1, 26), Do(() =>
            {
                // Twenty-six frames with model 2 must leave shots of types 3 to 6 alive and laser
                // at 6, four below the 10 that Reset gave.
                Assert.Equal(new[] { 3, 4, 5, 6 }, Fired());
                Assert.Equal(6, play.Camera.laser);
                Reset(0);
                play.Camera.laser = 0;
            }), play.Hold(p => p.RightTrigger = 1, 10), Do(() =>
            {
                // With laser at 0, ten frames of trigger must fire nothing.
                Assert.Empty(Fired());
                play.Camera.laser = 10;
                play.Camera.cameraPosition = new Vector3(80, 12, 80);
                // From y 12, pitched to -1.2, one frame of trigger fires. The next step waits
                // until no player shot is alive, and some debris must then be active.
                play.Camera.updownRot = -1.2f;
            }), play.Hold(p => p.RightTrigger = 1, 1), Until(() => Fired().Length == 0), Do(() =>
                Assert.Contains(play.Get<Debris[]>("debris"), d => d.active))));
        }

        [Fact]
        public void Bots_come_back_at_random_places_fire_and_explode_in_blocks()
        {
            using var play = new Play();
            Bot[] bots = null;
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                play.Call<object>("Build_Level", 0);
                bots = play.Get<Bot[]>("Bots");
                // A life of 100000 keeps bot shots from ending the player during the long waits.
                // Once every bot is active, the bots must hold more than five distinct positions.
                play.Camera.life = 100000;
            }), Until(() => bots.All(b => b.active)), Do(() => Assert.True(bots.Select(b => b.pos).Distinct().Count() > 5)),
                Until(() => play.Get<Bullet[]>("bullets").Any(b => b.active && b.owner == "Bots")),
                Do(() =>
                {
                    // Bot 0 is replaced by a new bot at (0,2,40) and all debris is cleared. Any
                    // debris active two frames later can therefore only come from that bot, which
                    // must be inactive by then.
                    bots[0] = new Bot(1, new Vector3(0, 2, 40), 0, 0, 20, 0, 0);
                    foreach (Debris d in play.Get<Debris[]>("debris")) d.active = false;
                }), Wait(2), Do(() =>
                {
                    Assert.False(bots[0].active);
                    // The bot must stay inactive through 150 more frames, and the test then waits
                    // for it to become active again.
                    Assert.Contains(play.Get<Debris[]>("debris"), d => d.active);
                }), Wait(150), Do(() => Assert.False(bots[0].active)), Until(() => bots[0].active)));
        }

        [Fact]
        public void Bot_shots_hurt_the_player_and_player_shots_kill_bots_for_a_point()
        {
            using var play = new Play();
            Bot[] bots = null;
            Bullet[] bullets = null;
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                play.Call<object>("Build_Level", 0);
                bots = play.Get<Bot[]>("Bots");
                bullets = play.Get<Bullet[]>("bullets");
                foreach (Bot b in bots) b.dead_timer = -100000;
                play.Camera.cameraPosition = new Vector3(80, 18, 80);
                // Add_Bullet returns the slot it used in bullets. That bot shot is moved to z
                // 78.5, 1.5 units from the camera at z 80, so it reaches the player in one frame.
                int shot = play.Call<int>("Add_Bullet", "Bots", 0, Vector3.Zero, MathHelper.Pi, 0f);
                bullets[shot].pos = play.Camera.cameraPosition - new Vector3(0, 0, 1.5f);
            }), Wait(1), Do(() =>
            {
                // One bot shot takes life from 50 to 45, sets screen_shake to 30 and records Bots
                // as the killer.
                Assert.Equal(45, play.Camera.life);
                Assert.Equal(30, play.Get<int>("screen_shake"));
                Assert.Equal("Bots", play.Camera.killed_by);
                // Same placement against a new bot at (40,4,40): the player's shot at z 38.5 must
                // deactivate it within a frame and give exactly one point.
                bots[0] = new Bot(0, new Vector3(40, 4, 40), 0, 0, 5, 0, 0);
                int shot = play.Call<int>("Add_Bullet", "Pilot 1", 0, Vector3.Zero, MathHelper.Pi, 0f);
                bullets[shot].pos = bots[0].pos - new Vector3(0, 0, 1.5f);
            }), Wait(1), Do(() =>
            {
                Assert.False(bots[0].active);
                Assert.Equal(1, play.Camera.points);
            })));
        }

        [Fact]
        public void Power_moves_between_shields_lasers_and_engines_and_recharges()
        {
            using var play = new Play();
            int[] Power() => (int[])play.Camera.power.Clone();
            // Traced power values: X gives {0,3,3}, A then B give {0,4,4}, and Y gives {3,3,3}.
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), play.Press(Buttons.X), Do(() => Assert.Equal(new[] { 0, 3, 3 }, Power())),
                play.Press(Buttons.A), play.Press(Buttons.B), Do(() => Assert.Equal(new[] { 0, 4, 4 }, Power())),
                play.Press(Buttons.Y), Do(() =>
                {
                    Assert.Equal(new[] { 3, 3, 3 }, Power());
                    play.Camera.life = 40;
                    play.Camera.laser = 5;
                    // With 3 in each slot and power_time at 1, one frame adds 3 to life (40 to 43)
                    // and 3 to laser (5 to 8).
                    play.Camera.power_time = 1;
                }), Wait(1), Do(() =>
                {
                    Assert.Equal(43, play.Camera.life);
                    Assert.Equal(8, play.Camera.laser);
                    // With power[2] at 0, a hundred frames must bring movement_speed under 1.2.
                    play.Camera.power[2] = 0;
                }), Wait(100), Do(() => Assert.True(play.Camera.movement_speed < 1.2f))));
        }

        [Fact]
        public void A_dead_player_falls_picks_the_next_ship_and_spawns_in_it_for_its_price()
        {
            using var play = new Play();
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                play.Camera.points = 15;
                // Two frames after active turns false, y must be above 40, the wall message must
                // be first, and 14 debris pieces must be active.
                play.Camera.active = false;
            }), Wait(2), Do(() =>
            {
                Assert.True(play.Camera.cameraPosition.Y > 40);
                Assert.Equal("Pilot 1 smashed into a wall.", play.Get<string[]>("messages")[0]);
                Assert.Equal(14, play.Get<Debris[]>("debris").Count(d => d.active));
            }), play.Press(Buttons.DPadDown), Do(() => Assert.Equal(1, play.Get<int>("browse"))),
                Until(() => play.Camera.active), Do(() =>
                {
                    // DPadDown picks ship 1 while dead. The respawn takes its price of 10 points,
                    // from 15 to 5, and resets death_time to 0.
                    Assert.Equal(1, play.Camera.player_model);
                    Assert.Equal(5, play.Camera.points);
                    Assert.True(play.Camera.death_time == 0);
                })));
        }

        [Fact]
        public void The_war_screen_draws_the_world_the_nose_the_feed_and_caps_the_points()
        {
            using var play = new Play();
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), Do(() =>
            {
                play.Camera.points = 500;
                play.Call<object>("Add_Message", "hello");
            }), play.Look(), Do(() =>
            {
                // Points set to 500 read 300 after one frame.
                Assert.Equal(300, play.Camera.points);
                // The color (255,165,0) must show in the lower middle of the screen, white at
                // 50,280, and show_messages must be under 200 after the message was added.
                Assert.True(play.Shows(new Color(255, 165, 0), new Rectangle(300, 300, 200, 180)));
                Assert.True(play.Shows(Color.White, new Rectangle(50, 280, 60, 20)));
                Assert.True(play.Get<int>("show_messages") < 200);
                // Two frames after active turns false, the next Look must show YellowGreen at
                // 200,100.
                play.Camera.active = false;
            }), Wait(2), play.Look(), Do(() => Assert.True(play.Shows(Color.YellowGreen, new Rectangle(200, 100, 200, 30))))));
        }

        [Fact]
        public void Start_and_A_quit_the_war_end_the_session_and_clear_the_world()
        {
            using var play = new Play();
            NetworkSession session = null;
            // One frame of trigger fires first. Two Start presses then leave ask_to_quit false and
            // a third sets it, so Start toggles the question.
            Assert.True(play.Run(play.ToMenu(), play.NewWar(), play.Hold(p => p.RightTrigger = 1, 1),
                play.Press(Buttons.Start), play.Press(Buttons.Start), Do(() =>
                {
                    Assert.False(play.Get<bool>("ask_to_quit"));
                    session = play.Get<NetworkSession>("networkSession");
                }), play.Press(Buttons.Start), Do(() => Assert.True(play.Get<bool>("ask_to_quit"))),
                play.Press(Buttons.A), Do(() =>
                {
                    Assert.True(play.Get<bool>("menu"));
                    // A on the question must dispose the war's session, null the field and
                    // deactivate every bullet and debris piece. The test then waits for is_saving
                    // to reach 2.
                    Assert.True(session.IsDisposed);
                    Assert.Null(play.Get<NetworkSession>("networkSession"));
                    Assert.DoesNotContain(play.Get<Bullet[]>("bullets"), b => b.active);
                    Assert.DoesNotContain(play.Get<Debris[]>("debris"), d => d.active);
                }), Until(() => play.Get<int>("is_saving") == 2)));
        }

        [Fact]
        public void Invade_lists_the_matches_joins_one_and_lists_again_when_a_join_fails()
        {
            using var play = new Play();
            NetworkSession host = null;
            Assert.True(play.Run(play.ToMenu(), play.Press(Buttons.DPadDown), play.Press(Buttons.A),
                Do(() =>
                {
                    // In trial mode, A on choice 1 leaves the menu open. Trial mode is then turned
                    // off so the next A starts a search that ends with finding_matches at 2.
                    Assert.True(play.Get<bool>("menu"));
                    Guide.SimulateTrialMode = false;
                }), play.Press(Buttons.A), Until(() => play.Get<int>("finding_matches") == 2),
                Do(() => Assert.Equal(0, play.Get<AvailableNetworkSessionCollection>("availableSessions").Count)),
                play.Press(Buttons.B), Do(() =>
                {
                    Assert.True(play.Get<bool>("menu"));
                    // A second gamer is signed in to host a match, which the next search must list
                    // with host Pilot 2 and one gamer.
                    Guide.ShowSignIn(1, true);
                    host = HostMatch(2);
                }), play.Press(Buttons.A), Until(() => play.Get<int>("finding_matches") == 2), Do(() =>
                {
                    var found = play.Get<AvailableNetworkSessionCollection>("availableSessions");
                    Assert.Equal("Pilot 2", found[0].HostGamertag);
                    Assert.Equal(1, found[0].CurrentGamerCount);
                    // Disposing the only view ends the stubbed session, so holding A on the stale
                    // list must set fail_find. The list is then fetched again and comes back
                    // empty.
                    host.Dispose();
                }), Do(() => play.Pad.Held = Buttons.A), Until(() => play.Get<bool>("fail_find")), Do(() => play.Pad.Held = 0), Until(() => play.Get<int>("finding_matches") == 2), Do(() =>
                {
                    Assert.Equal(0, play.Get<AvailableNetworkSessionCollection>("availableSessions").Count);
                    // X refreshes the list to show a fresh host, and A joins it. The war must be
                    // of game_type open, with 8 at map[0,1,0], the block the new-war test expects
                    // for level 2.
                    host = HostMatch(2);
                }), play.Press(Buttons.X), Until(() => play.Get<int>("finding_matches") == 2),
                play.Press(Buttons.A), Until(() => play.Get<int>("new_level") == 2 && play.Camera.active), Do(() =>
                {
                    Assert.Equal("open", play.Get<string>("game_type"));
                    Assert.Equal(8, play.Get<int[,,]>("map")[0, 1, 0]);
                    // The stub adds the joining gamer to host.RemoteGamers at once; Update only
                    // raises the queued events.
                    host.Update();
                    Assert.Single(host.RemoteGamers);
                    host.Dispose();
                })));
        }

        [Fact]
        public void An_online_war_trades_ships_and_shots_with_a_remote_player()
        {
            using var play = new Play();
            NetworkSession host = null;
            var writer = new PacketWriter();
            var reader = new PacketReader();
            Camera remote() => play.Get<Camera[]>("temp_cameras").FirstOrDefault(c => c != null);
            Assert.True(play.Run(play.ToMenu(), Do(() =>
            {
                Guide.SimulateTrialMode = false;
                Guide.ShowSignIn(1, true);
                // Pilot 2 hosts before the search, and Update drains the GamerJoined events queued
                // so far.
                host = HostMatch(1);
                host.Update();
            }), play.Press(Buttons.DPadDown), play.Press(Buttons.A), Until(() => play.Get<int>("finding_matches") == 2),
                play.Press(Buttons.A), Until(() => play.Get<int>("new_level") == 2 && play.Camera.active),
                Until(() => { host.Update(); return host.LocalGamers[0].IsDataAvailable; }), Do(() =>
                {
                    // The game's packet comes from Pilot 1 and starts with byte 1, followed by the
                    // camera x packed as a HalfSingle. Half precision drops low bits of x, so the
                    // value is compared within 1.0.
                    host.LocalGamers[0].ReceiveData(reader, out NetworkGamer sender);
                    Assert.Equal("Pilot 1", sender.Gamertag);
                    Assert.Equal(1, reader.ReadByte());
                    Assert.Equal(play.Camera.cameraPosition.X, new HalfSingle { PackedValue = reader.ReadUInt16() }.ToSingle(), 1.0);
                    play.Camera.cameraPosition = new Vector3(60, 18, 60);
                    play.Camera.leftrightRot = 0;
                    // The host replies with a shot and its ship in one packet. Until then waits
                    // for a remote camera to appear in temp_cameras.
                    WriteShot(writer, 0, new Vector3(50, 18, 50), 0);
                    WriteShip(writer, new Vector3(60, 18, 50), 0, true, 1, 1);
                    host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                }), Until(() => remote() != null), Do(() =>
                {
                    Assert.Contains("Pilot 2 joined the fight.", play.Get<string[]>("messages"));
                    Assert.Contains(play.Get<Bullet[]>("bullets"), b => b.active && b.owner == "Pilot 2");
                    Assert.True(remote().active);
                    // A player shot placed 1.5 units short of the remote ship's z (50 to 48.5)
                    // must mark the remote as killed by Pilot 1 after one frame.
                    int shot = play.Call<int>("Add_Bullet", "Pilot 1", 0, Vector3.Zero, MathHelper.Pi, 0f);
                    play.Get<Bullet[]>("bullets")[shot].pos = new Vector3(60, 18, 48.5f);
                }), Wait(1), Do(() =>
                {
                    Assert.Equal("Pilot 1", remote().killed_by);
                    // Resent with false in place of true, the ship packet must bring the player's
                    // points to 10 and put the kill message first.
                    WriteShip(writer, new Vector3(60, 18, 50), 0, false, 1, 1);
                    host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                }), Until(() => play.Camera.points == 10), Do(() =>
                {
                    Assert.Equal("Pilot 1 shot down  Pilot 2.", play.Get<string[]>("messages")[0]);
                    // No bot may be active in this online war.
                    Assert.DoesNotContain(play.Get<Bot[]>("Bots"), b => b.active);
                    WriteShip(writer, new Vector3(60, 18, 50), 0, true, 1, 1);
                    host.LocalGamers[0].SendData(writer, SendDataOptions.None);
                    // Disposing the host view queues GamerLeft for Pilot 2 in the game's view,
                    // raised on its next Update. The remote camera must then go and the quit
                    // message must come first.
                    host.Dispose();
                }), Until(() => remote() == null), Do(() => Assert.Equal("Pilot 2 quit.", play.Get<string[]>("messages")[0]))));
        }

        [Fact]
        public void Exit_on_the_menu_ends_the_program()
        {
            using var play = new Play();
            // Three DPadDowns from choice 0 reach entry 3, the last. A on it, followed by 100
            // frames, must make Run return false.
            Assert.False(play.Run(play.ToMenu(), play.Press(Buttons.DPadDown), play.Press(Buttons.DPadDown), play.Press(Buttons.DPadDown),
                play.Press(Buttons.A), Wait(100)));
        }
    }
}
