using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Frag_Your_Friends;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Frag_Your_Friends.Tests
{
    /// <summary>
    /// Plays Game1 as Program joins it, with the controller stand-in, through its real Update and Draw
    /// loop. A script yields a number of frames to wait, or a condition to wait for.
    /// </summary>
    public sealed class Play : IDisposable
    {
        public readonly Game1 Game;
        public readonly VirtualGamePad Pad;
        /// <summary>
        /// A fresh folder per Play keeps saves apart. A folder passed to the constructor reuses an
        /// earlier run's saves.
        /// </summary>
        public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "fyf-tests-" + Guid.NewGuid().ToString("N"));

        static Play()
        {
            // MonoGame's platform quits SDL when a Game is disposed, and Mesa's GLX crashes on the next
            // Game's window after that: SDL stays up for the whole test run instead.
            FieldInfo quit = typeof(Game).Assembly.GetType("Sdl").GetField("Quit");
            // KeepSdl takes nothing and returns nothing, which the field's delegate type must
            // match, or CreateDelegate throws.
            quit.SetValue(null, Delegate.CreateDelegate(quit.FieldType, typeof(Play).GetMethod(nameof(KeepSdl), BindingFlags.NonPublic | BindingFlags.Static)));
        }

        private static void KeepSdl() { }

        public Play(string saveFolder = null)
        {
            // Nulling these static events drops the handlers that an earlier Play's game attached.
            foreach (var (type, name) in new[] { (typeof(SignedInGamer), "SignedIn"), (typeof(SignedInGamer), "SignedOut"), (typeof(NetworkSession), "InviteAccepted") })
                type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            StorageDevice.RootFolder = SaveFolder = saveFolder ?? SaveFolder;
            Game = new Game1();
            // Without a fixed time step, each pass of the loop is one Update and one Draw, so
            // script frame counts count passes.
            Game.IsFixedTimeStep = false;
            Pad = new VirtualGamePad(Game);
            Game.Components.Add(Pad);
        }

        /// <summary>
        /// The name must match a Game1 field exactly, or GetField gives null and this throws. T
        /// must be the field's exact type, since a boxed int does not unbox as float.
        /// </summary>
        public T Get<T>(string field) => (T)Field(field).GetValue(Game);
        public void Set(string field, object value) => Field(field).SetValue(Game, value);
        public Camera Camera => Get<Camera>("camera");
        /// <summary>
        /// An exception thrown inside the method arrives wrapped in a TargetInvocationException.
        /// </summary>
        public T Call<T>(string method, params object[] args) => (T)typeof(Game1).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, args);

        private static FieldInfo Field(string name) => typeof(Game1).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Runs the game until the script ends (or the game exits), then rethrows what failed.</summary>
        public bool Run(params IEnumerable<object>[] parts)
        {
            var runner = new Script(this, Steps(parts).GetEnumerator());
            Game.Components.Add(runner);
            // Run blocks until Exit. It returns true only if the script ran out of steps, and
            // false if the game quit first.
            Game.Run();
            if (runner.Failure != null)
                throw new Exception("The script failed", runner.Failure);
            return runner.Done;
        }

        private static IEnumerable<object> Steps(IEnumerable<object>[] parts)
        {
            foreach (IEnumerable<object> part in parts)
                foreach (object step in part)
                    yield return step;
        }

        /// <summary>
        /// An int waits that many frames, a Func&lt;bool&gt; waits until it is true, and an Action
        /// runs at once.
        /// </summary>
        public static IEnumerable<object> Wait(int frames) { yield return frames; }
        public static IEnumerable<object> Until(Func<bool> condition) { yield return condition; }
        public static IEnumerable<object> Do(Action action) { yield return action; }

        /// <summary>One press of buttons: held, then released.</summary>
        public IEnumerable<object> Press(Buttons button)
        {
            yield return (Action)(() => Pad.Held |= button);
            // The pad applies Held only in its own next Update, which comes before the script's in
            // each frame, so each state is kept for two frames.
            yield return 2;
            yield return (Action)(() => Pad.Held &= ~button);
            yield return 2;
        }

        /// <summary>Holds the sticks or the trigger for some frames, then lets go.</summary>
        public IEnumerable<object> Hold(Action<VirtualGamePad> set, int frames)
        {
            yield return (Action)(() => set(Pad));
            yield return frames;
            yield return (Action)(() => { Pad.LeftStick = Pad.RightStick = Vector2.Zero; Pad.RightTrigger = 0; });
            yield return 2;
        }

        /// <summary>Holds A from the title until the menu is up, with the content loaded, then lets go.</summary>
        public IEnumerable<object> ToMenu() => Steps(new[] {
            Do(() => Pad.Held = Buttons.A),
            Until(() => Get<int>("loading") == 3 && Camera.g != null && Get<bool>("know_device") && Get<int>("is_saving") == 2),
            Do(() => Pad.Held = 0), Wait(2) });

        /// <summary>From the menu: New War, until the player flies.</summary>
        public IEnumerable<object> NewWar() => Steps(new[] { Press(Buttons.A), Until(() => Get<int>("new_level") == 2 && Camera.active) });

        /// <summary>Pilot 2 hosts a player match of the level, as another console does.</summary>
        public static NetworkSession HostMatch(int level)
        {
            var properties = new NetworkSessionProperties();
            properties[0] = level;
            // Pilot 2 must already be signed in. Property 0 carries the level, which
            // SessionProperties[0] reads back.
            return NetworkSession.Create(NetworkSessionType.PlayerMatch, new[] { Gamer.SignedInGamers[PlayerIndex.Two] }, 8, 0, properties);
        }

        /// <summary>Writes a shot (packet 2) as another console does; angles in 256ths of a turn.</summary>
        public static void WriteShot(PacketWriter writer, byte type, Vector3 position, byte leftright)
        {
            // A shot packet is 10 bytes: type, shot type and place.
            writer.Write((byte)2);
            writer.Write(type);
            WritePlace(writer, position, leftright);
        }

        /// <summary>Writes a ship (packet 1) as another console does.</summary>
        public static void WriteShip(PacketWriter writer, Vector3 position, byte leftright, bool active, byte model, byte skin)
        {
            // A ship packet is 12 bytes: type, place, active, model and skin.
            writer.Write((byte)1);
            WritePlace(writer, position, leftright);
            writer.Write((byte)(active ? 1 : 0));
            writer.Write(model);
            writer.Write(skin);
        }

        private static void WritePlace(PacketWriter writer, Vector3 position, byte leftright)
        {
            // Each coordinate is a 16-bit half, so a place takes 8 bytes: three halves, the angle
            // and a zero byte. 48.5 and 60 are exact as halves.
            foreach (float f in new[] { position.X, position.Y, position.Z })
                writer.Write(new HalfSingle(f).PackedValue);
            writer.Write(leftright);
            writer.Write((byte)0);
        }

        public void Dispose()
        {
            // The next Game of this process starts with no game controller open.
            typeof(GamePad).GetMethod("CloseDevices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Game.Dispose();
            // A copy is walked so that SignOut may change SignedInGamers during the loop.
            foreach (SignedInGamer gamer in new List<SignedInGamer>(Gamer.SignedInGamers))
                gamer.SignOut();
            // Tests that join matches switch trial mode off themselves.
            Guide.SimulateTrialMode = true;
            var sessions = (System.Collections.IList)typeof(NetworkSession).Assembly.GetType("Microsoft.Xna.Framework.Net.SessionCore").GetField("All").GetValue(null);
            // Emptying the list of all sessions keeps a host left by one test out of the next
            // test's searches.
            sessions.Clear();
        }

        private Color[] frame;
        private bool look;

        /// <summary>Captures the next frame the game draws.</summary>
        public IEnumerable<object> Look() => Steps(new[] { Do(() => look = true), Until(() => !look) });

        /// <summary>Whether the captured frame has a pixel near the colour in the area.</summary>
        public bool Shows(Color colour, Rectangle area)
        {
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                {
                    // Indexing assumes 800-pixel rows, so the area must lie inside 800 by 480.
                    // Calling this before any Look finds no frame and throws.
                    Color c = frame[y * 800 + x];
                    // Alpha is ignored. For example, (250, 160, 0) matches (255, 165, 0) at a
                    // distance of 10.
                    if (Math.Abs(c.R - colour.R) + Math.Abs(c.G - colour.G) + Math.Abs(c.B - colour.B) < 12)
                        return true;
                }
            return false;
        }

        private sealed class Script : DrawableGameComponent
        {
            private readonly IEnumerator<object> steps;
            private int wait;
            private Func<bool> until;
            private int waited;
            private int step;
            public Exception Failure;
            public bool Done;

            private readonly Play play;

            /// <summary>
            /// Order 1 runs the script after the pad, whose order is the default 0, in every frame.
            /// </summary>
            public Script(Play play, IEnumerator<object> steps) : base(play.Game) { this.play = play; this.steps = steps; UpdateOrder = 1; }

            public override void Draw(GameTime gameTime)
            {
                if (play.look)
                {
                    play.frame = new Color[800 * 480];
                    GraphicsDevice.GetBackBufferData(play.frame);
                    play.look = false;
                }
            }

            public override void Update(GameTime gameTime)
            {
                try
                {
                    if (until != null)
                    {
                        if (!until())
                        {
                            // A condition still false after 5000 frames fails the run. step counts
                            // every step from 1, actions included, and names the one waited on.
                            if (++waited > 5000)
                                throw new TimeoutException("Condition " + step + " of the script never came true");
                            return;
                        }
                        until = null;
                    }
                    // Wait(3) sets wait to 3: the next two frames return here and the third takes
                    // the next step. Wait(1) and Wait(0) both go on at the next frame. After a
                    // condition is met, wait is already at or below zero, so it falls through.
                    if (--wait > 0)
                        return;
                    // Every Action in a row runs in this same frame. The loop stops at the first
                    // wait or condition.
                    do
                    {
                        step++;
                        if (!steps.MoveNext())
                        {
                            Done = true;
                            Game.Exit();
                            return;
                        }
                        (steps.Current as Action)?.Invoke();
                    } while (steps.Current is Action);
                    if (steps.Current is int frames)
                        wait = frames;
                    else
                    {
                        // Any other kind of step fails this cast and ends the run as a failure.
                        until = (Func<bool>)steps.Current;
                        waited = 0;
                    }
                }
                catch (Exception e)
                {
                    // The first failure ends the game, and Run rethrows it as the inner exception.
                    Failure = e;
                    Game.Exit();
                }
            }
        }
    }
}
