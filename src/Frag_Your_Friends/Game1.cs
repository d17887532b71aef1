/*
 * Runs a multiplayer flying shooter on XNA from one Game subclass: Update walks a chain of screens
 * (title, content load, storage load and save, menu, help and ship browser, match list, map build,
 * arena) and Draw renders whichever one the state fields select. Several fields use a handshake
 * where Update sets 0, Draw shows a status line and moves to 1, and the next Update does the
 * blocking work and sets 2, so the message is on screen before the frame stalls. The arena reuses
 * fixed pools of bullets, debris, bots and remote ships, collides them against a grid of 2-unit
 * blocks, and exchanges packed position and shot records over a network session.
 */
#region Using Statements
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
#endregion

namespace Frag_Your_Friends
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Frame countdown started at 30 by a hit that does not kill. Update plays the warning
        /// sound and starts full vibration on the frame it equals 30, stops vibration once it drops
        /// below 5, and lowers it by one per frame. While it is above zero, Draw jitters the
        /// cockpit model and swaps its texture.
        /// </summary>
        public int screen_shake = 0;

        /// <summary>
        /// Shared index with several roles: the help or ship page (0–6) on the browse screen, the
        /// ship highlighted while dead (0–2), and the purchase that Spawn applies. The menu and
        /// join paths set it to 4, which Spawn treats as "keep the current ship" before clearing it
        /// to 0.
        /// </summary>
        private int browse = 0;

        /// <summary>
        /// Storage handshake: 2 is idle, 0 asks Draw to show the "Saving..." line and move to 1,
        /// and at 1 Update finishes any pending load or save and returns to 2. Loads pass through
        /// the same screen, so its text also shows while points are being read.
        /// </summary>
        private int is_saving = 2;

        /// <summary>
        /// Toggled by Start during an open game; while set, Draw shows the quit prompt and a fresh
        /// A press in Update leaves to the menu.
        /// </summary>
        private bool ask_to_quit = false;

        /// <summary>
        /// These sounds, textures and the song are loaded by Load_Stuff, not LoadContent, so they
        /// stay null until loading reaches 3. Nothing in the arena may touch them earlier.
        /// </summary>
        SoundEffect warning;
        Texture2D flash;
        Song dance;

        SoundEffect shot;
        SoundEffect boom;
        SoundEffect hit;
        SoundEffect pop;

        /// <summary>
        /// sle and white are HUD sprites: white is stretched into bars, crosshair squares and the
        /// death panel, and sle is drawn under the three bars.
        /// </summary>
        Texture2D sle;
        Texture2D white;

        /// <summary>
        /// Writes the point total to the file "FYF_Points" in a container of the same name on
        /// device d. The frame blocks until the container opens. The shared result field ends up
        /// holding the open-container result, which Update later reads through IsCompleted to
        /// decide when the storage handshake is done.
        /// </summary>
        public void DoSaveGame(StorageDevice d, Camera c)
        {
            // Reuses the result field that also carries the storage selector's async result, so
            // after this call it no longer refers to the selector.
            result = d.BeginOpenContainer("FYF_Points", null, null);
            // EndOpenContainer needs a finished operation, so the frame waits here instead of
            // polling across frames.
            result.AsyncWaitHandle.WaitOne();
            StorageContainer container = d.EndOpenContainer(result);
            // Only the wait handle is closed; the container itself stays open until Dispose at the
            // end of the method.
            result.AsyncWaitHandle.Close();

            // Any old file is deleted so CreateFile below starts a new one.
            if (container.FileExists("FYF_Points"))
            {
                container.DeleteFile("FYF_Points");
            }

            // Save is a struct stored in a field, so this assignment changes the stored value
            // directly, and that value is what gets serialized next.
            Save.points = c.points;

            Stream stream = container.CreateFile("FYF_Points");
            using (stream)
            {
                // XmlSerializer writes the public fields of SaveGameData, which here is only
                // points.
                XmlSerializer s = new XmlSerializer(typeof(SaveGameData));
                s.Serialize(stream, Save);
            }
            // Disposing the container commits it. The using block above has already closed the
            // stream, which has to happen before this.
            container.Dispose();
        }

        /// <summary>
        /// Opens the same container as DoSaveGame and, only when the file exists, deserializes it
        /// into Save and copies its points onto c. With no file, Save and the camera's points are
        /// left as they were. Like the save path, it blocks the frame while the container opens and
        /// overwrites the shared result field.
        /// </summary>
        public void DoLoadGame(StorageDevice d, ref Camera c)
        {
            result = d.BeginOpenContainer("FYF_Points", null, null);
            result.AsyncWaitHandle.WaitOne();
            StorageContainer container = d.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            if (container.FileExists("FYF_Points"))
            {
                // The FileExists check above means the file is present, so OpenOrCreate with read
                // access just opens it.
                Stream stream = container.OpenFile("FYF_Points", FileMode.OpenOrCreate, FileAccess.Read);
                using (stream)
                {
                    XmlSerializer s = new XmlSerializer(typeof(SaveGameData));
                    Save = (SaveGameData)s.Deserialize(stream);
                }
                // Loaded points go straight onto the camera, which holds the live total that the
                // menu, the death panel and Spawn's purchases use.
                c.points = Save.points;
            }
            container.Dispose();
        }

        /// <summary>
        /// Frames left to show the message log. Add_Message sets it to 200, the arena lowers it by
        /// one per frame, and Draw fades the text once it falls below 100.
        /// </summary>
        int show_messages = 0;
        /// <summary>
        /// Message log with the newest line at index 0. Add_Message shifts older lines toward index
        /// 4, and the line at index 4 is dropped.
        /// </summary>
        string[] messages = new string[5];

        /// <summary>
        /// The current session, replaced by CreateSession or NetworkSession.Join and disposed when
        /// the player quits to the menu. The arena code reads it whenever camera.g is set and trial
        /// mode is off.
        /// </summary>
        NetworkSession networkSession;
        /// <summary>
        /// Result of NetworkSession.Find for the match list, disposed after a join attempt or
        /// before a new search.
        /// </summary>
        AvailableNetworkSessionCollection availableSessions;
        /// <summary>
        /// Highlighted row in availableSessions, reset to 0 on each search and kept in range by the
        /// list's up/down handlers.
        /// </summary>
        int selectedSessionIndex;

        /// <summary>
        /// Replaces any current session with a new one hosted by the first local gamer and starts
        /// it at once. Property 0 carries a random level number that Build_Level later reads back
        /// from SessionProperties, so anyone who joins builds the host's map. An online PlayerMatch
        /// for up to 8 gamers is made only outside trial mode with camera.g set; otherwise a
        /// one-gamer Local session is made, which has no remote gamers and so leaves bots enabled
        /// in the arena.
        /// </summary>
        public void CreateSession()
        {
            // The old session is disposed first so its events and slots are released before a new
            // one is created.
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }

            NetworkSessionProperties properties = new NetworkSessionProperties();
            Random rand = new Random();
            // Random.Next's upper bound is exclusive, so the level is 0, 1, 2 or 3, which are
            // exactly the levels Build_Level lays out.
            properties[0] = rand.Next(0, 4);

            if (!Guide.IsTrialMode && (camera.g != null))
            {
                networkSession = NetworkSession.Create
                    (NetworkSessionType.PlayerMatch, 1, 8, 0, properties);
            }
            else
            {
                networkSession = NetworkSession.Create
                    (NetworkSessionType.Local, 1, 1, 0, properties);
            }

            // Host migration lets the game survive the host leaving, and join-in-progress lets
            // other players enter a match that is already started, which is how the "Invade" menu
            // entry reaches a running game.
            networkSession.AllowHostMigration = true;
            networkSession.AllowJoinInProgress = true;

            // Handlers are attached here and after NetworkSession.Join, the two places the game
            // obtains a session.
            HookSessionEvents();

            // StartGame and one Update put the session straight into play; there is no lobby step.
            networkSession.StartGame();
            networkSession.Update();
        }

        public void HookSessionEvents()
        {
            networkSession.GamerJoined +=
                new EventHandler<GamerJoinedEventArgs>(networkSession_GamerJoined);

            networkSession.GamerLeft +=
                new EventHandler<GamerLeftEventArgs>(networkSession_GamerLeft);
        }

        /// <summary>
        /// Clears every remote ship slot whose g.Gamertag equals the leaving gamer's ToString()
        /// text, and posts a quit message for each. Cleared slots become null and are reused by
        /// Add_Temp_Camera. The loop does not stop at the first match, so duplicate entries are all
        /// cleared.
        /// </summary>
        public void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            for (int a = 0; a < temp_cameras.Count(); a++)
            {
                // Null slots are free entries and are skipped.
                if (temp_cameras[a] != null)
                {
                    if (temp_cameras[a].g.Gamertag == e.Gamer.ToString())
                    {
                        Add_Message(temp_cameras[a].g.Gamertag + " quit.");
                        // The ship is marked inactive before the slot is emptied. Draw only tracks
                        // deaths through slots that still exist, so no explosion or kill message
                        // follows.
                        temp_cameras[a].active = false;
                        temp_cameras[a] = null;
                    }
                }
            }

            e.Gamer.Tag = null;
        }

        /// <summary>
        /// Stores a Camera in the joining gamer's Tag. A remote gamer gets a fresh camera and a
        /// join message; a local gamer gets the result of GetPlayer. The ships drawn in the arena
        /// come from temp_cameras, which ReceiveNetworkData fills from the packets themselves.
        /// </summary>
        public void networkSession_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            if (!e.Gamer.IsLocal)
            {
                e.Gamer.Tag = new Camera(this, new Vector3(0, 0, 0), new Vector3(0, 0, 1), Vector3.Up, PlayerIndex.One);
                Add_Message(e.Gamer.ToString() + " joined the fight.");
            }
            else
            {
                e.Gamer.Tag = camera;
                e.Gamer.Tag = GetPlayer(e.Gamer.Gamertag);
            }
        }

        /// <summary>
        /// Returns the Tag, as a Camera, of the first signed-in gamer that passes the test. Outside
        /// trial mode the first gamer in SignedInGamers passes whatever its gamertag. In trial mode
        /// a gamer passes only with a matching gamertag, Live sign-in, a non-guest account and
        /// online-session privilege. If no gamer passes, a new default camera is returned. The "as"
        /// cast yields null when the Tag holds no Camera.
        /// </summary>
        private Camera GetPlayer(string gamertag)
        {
            foreach (SignedInGamer constantGamer in Gamer.SignedInGamers)
            {
                if (!Guide.IsTrialMode || (constantGamer.Gamertag == gamertag && !constantGamer.IsGuest && constantGamer.IsSignedInToLive && constantGamer.Privileges.AllowOnlineSessions))
                    return constantGamer.Tag as Camera;
            }
            return new Camera(this, new Vector3(0, 0, 0), new Vector3(0, 0, 1), Vector3.Up, PlayerIndex.One);
        }

        /// <summary>
        /// The data that persists between runs. DoSaveGame and DoLoadGame serialize it with
        /// XmlSerializer, which stores its one public field, the point total.
        /// </summary>
        public struct SaveGameData
        {
            public int points;
        }

        /// <summary>
        /// Filled by LoadModel with one entry per skybox mesh, then overwritten by Load_Stuff with
        /// six night textures. DrawSkybox uses them in mesh order.
        /// </summary>
        private Texture2D[] skyboxTextures;
        private Model skyboxModel;
        /// <summary>
        /// A single block model, drawn once per solid map cell and textured by the cell's value.
        /// </summary>
        Model blocks;

        /// <summary>
        /// Custom effect that LoadModel clones onto the skybox parts. DrawSkybox sets its
        /// "Textured" technique and its xWorld, xView, xProjection and xTexture parameters.
        /// </summary>
        private Effect effect;


        /// <summary>
        /// Debris entries pick their model and texture by index, and only index 0 exists.
        /// </summary>
        Model[] debris_model = new Model[1];
        Texture2D[] debris_image = new Texture2D[1];

        /// <summary>
        /// Index 0 is the cannon used for type-0 bots. Type-1 bots are drawn from ship and
        /// ship_image instead.
        /// </summary>
        Model[] bot_model = new Model[2];
        Texture2D[] bot_image = new Texture2D[2];

        /// <summary>
        /// Fixed pools. Entries are flagged inactive and overwritten in place by Add_Bullet,
        /// Add_Debris or a bot respawn, and the arrays never grow, so new entries are dropped once
        /// every slot is busy. LoadContent fills the first three with inactive placeholders so
        /// loops can test .active without null checks.
        /// </summary>
        Bot[] Bots = new Bot[10];
        Debris[] debris = new Debris[100];
        Bullet[] bullets = new Bullet[1000];
        /// <summary>
        /// Remote players' ships, matched by gamertag. A null slot is free. Slots are filled from
        /// type-1 packets, cleared when a gamer leaves, and all emptied when the local player quits
        /// to the menu.
        /// </summary>
        Camera[] temp_cameras = new Camera[30];

        /// <summary>
        /// Seconds gathered since the last state packet. A packet is sent once timer reaches delay,
        /// which limits sends to about 20 per second; delay is subtracted so the leftover time
        /// carries into the next interval.
        /// </summary>
        float timer = 0f;
        float delay = 0.05f;

        /// <summary>
        /// Set when a join throws, so the next "Listing Matches" screen also shows "Failed to
        /// Join". Cleared after the next search completes.
        /// </summary>
        bool fail_find = false;

        /// <summary>
        /// Reused for every packet. Shot records written to packetWriter stay buffered until the
        /// next state send, so one packet can hold several shot records followed by one state
        /// record.
        /// </summary>
        PacketReader packetReader = new PacketReader();
        PacketWriter packetWriter = new PacketWriter();

        /// <summary>
        /// Rebuilt at the start of each arena Draw from camera.view * camera.projection. The
        /// culling in Draw and draw_player reads it.
        /// </summary>
        BoundingFrustum Frustum;

        /// <summary>
        /// Scratch box reused for frustum tests: each test sets it to ±2 units around a block,
        /// ship, bullet, debris piece or bot before checking.
        /// </summary>
        public BoundingBox cube_bound = new BoundingBox(new Vector3(-2, -2, -2), new Vector3(2, 2, 2));

        /// <summary>
        /// Block grid indexed [x, y, z] in 2-unit cells; cell (a, b, c) is centred at world (2a,
        /// 2b, 2c). 0 means empty. Any n &gt; 0 is solid for collisions and is drawn with
        /// block_image[n - 1]. Build_Level replaces it with an 80×10×80 grid.
        /// </summary>
        int[,,] map = new int[100, 10, 100];

        /// <summary>
        /// Grid sizes in cells, kept as floats for the bounds tests in Update and Draw. Build_Level
        /// resets them from the new map.
        /// </summary>
        float max_x = 100;
        float max_y = 10;
        float max_z = 100;

        /// <summary>
        /// Number of cells drawn on each side of the camera. DrawModel puts the end of the fog at
        /// range * 2 = 70 world units, just inside the roughly 72-unit edge of the drawn area, so
        /// blocks fade to black before the edge would show.
        /// </summary>
        float range = 35f;

        /// <summary>
        /// Handshake fields where 2 is idle, 0 asks Draw to show a status message and move to 1,
        /// and 1 lets Update do the work and return to 2. new_level builds the map, finding_matches
        /// lists sessions, and joining_match joins the selected one.
        /// </summary>
        int new_level = 2;
        int finding_matches = 2;
        int joining_match = 2;

        /// <summary>
        /// Built from the signed-in gamer's profile picture at sign-in, and released together with
        /// ImageStream at sign-out.
        /// </summary>
        Texture2D gamer_picture;

        /// <summary>
        /// Selects the screen once the menu is closed: "browse" is help and ship preview, "find
        /// match" is the session list, and "open" (or the starting "single") runs the arena code.
        /// </summary>
        string game_type = "single";

        Model front;
        Texture2D orange;

        /// <summary>
        /// In-memory copy of the saved data. Written by DoLoadGame and read by DoSaveGame.
        /// </summary>
        SaveGameData Save = new SaveGameData();

        /// <summary>
        /// Scratch cell indices, reused in turn for the player, each bullet and each bot in Update
        /// and for the camera in Draw.
        /// </summary>
        int camera_x, camera_y, camera_z;

        /// <summary>
        /// Spin angle of the menu's ship model in radians. It grows by 0.01 per frame and wraps
        /// after 6.28, about one turn every 628 frames.
        /// </summary>
        float rotatey = 0f;

        /// <summary>
        /// True on the main menu. Set by any "back" action and by quitting a game.
        /// </summary>
        bool menu = true;

        /// <summary>
        /// Highlighted menu entry from 0 to 3 (New War, Invade, Help, Exit). Draw also uses it to
        /// place the menu ship beside that entry.
        /// </summary>
        int choice = 0;

        /// <summary>
        /// True once a storage selection has been started for the signed-in gamer. It stops the
        /// selector being opened again and is cleared on sign-out or on a failed save, so selection
        /// restarts.
        /// </summary>
        bool know_device = false;

        /// <summary>
        /// One-shot request to open the sign-in guide on the next arena-loop frame. It is cleared
        /// after that frame whether or not the guide opened.
        /// </summary>
        bool ask_once = false;

        /// <summary>
        /// Start-up stage: 0 is the title screen, 1 means Draw should show "Loading Content...", 2
        /// means Update should call Load_Stuff, and 3 means loaded. All game screens wait for 3.
        /// </summary>
        int loading = 0;

        Model[] bullet_model = new Model[1];
        Texture2D[] bullet_image = new Texture2D[3];

        Model[] ship = new Model[3];
        Texture2D[] ship_image = new Texture2D[3];

        Texture2D[] block_image = new Texture2D[8];

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        SpriteFont font;
        SpriteFont font2;

        /// <summary>
        /// Kept alive together with gamer_picture, since the texture was created from this stream.
        /// Both are disposed on sign-out.
        /// </summary>
        GamerProfile profile;
        Stream ImageStream;

        Camera camera;

        /// <summary>
        /// Pending storage jobs. Update carries them out only while is_saving is 1 and the selector
        /// result is complete, then clears them.
        /// </summary>
        bool GameSaveRequested = false;
        bool GameLoadRequested = false;

        /// <summary>
        /// Device chosen through the storage selector, kept for later saves. It is cleared when it
        /// disconnects or the player signs out.
        /// </summary>
        public StorageDevice Remember_Device;

        /// <summary>
        /// Shared async result, first from BeginShowSelector and then replaced by the container
        /// open in DoSaveGame or DoLoadGame. Update tests IsCompleted on whichever result it
        /// currently holds.
        /// </summary>
        IAsyncResult result;

        /// <summary>
        /// thePlayer becomes true once a pad presses A on the title screen, and myIndex records
        /// which pad. Sign-in events and vibration only concern that pad.
        /// </summary>
        bool thePlayer = false;
        PlayerIndex myIndex = PlayerIndex.One;

        public Game1()
            : base()
        {
            // The device manager must be created in the constructor so the graphics device exists
            // by the time LoadContent runs.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // GamerServicesComponent has to be registered for the Guide, SignedInGamer and
            // networking calls used later to work.
            Components.Add(new GamerServicesComponent(this));

            // These are static events, so they fire for every pad; the handlers filter on myIndex
            // and thePlayer.
            SignedInGamer.SignedOut +=
                new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
            SignedInGamer.SignedIn +=
                new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            NetworkSession.InviteAccepted +=
                new EventHandler<InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);
        }

        /// <summary>
        /// Reacts only when the claimed pad signs out. It drops camera.g and the profile picture
        /// and forgets the storage device. Setting ask_once makes the arena loop offer sign-in
        /// again, and clearing know_device makes the storage selector run again after the next
        /// sign-in.
        /// </summary>
        private void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (e.Gamer.PlayerIndex == myIndex && thePlayer)
            {
                camera.g = null;
                // ImageStream is disposed only with the picture, because both are created together
                // only for a qualifying gamer.
                if (gamer_picture != null)
                {
                    gamer_picture.Dispose();
                    ImageStream.Dispose();
                }
                ImageStream = null;
                profile = null;
                gamer_picture = null;
                know_device = false;
                Remember_Device = null;
                result = null;
                ask_once = true;
            }
        }

        /// <summary>
        /// Reacts only when the claimed pad signs in. The gamer is attached to camera.g and the
        /// profile picture is loaded only when signed in to Live, not a guest and allowed online
        /// sessions, the same test the title screen uses. Any other sign-in leaves camera.g null,
        /// which keeps the game in offline mode.
        /// </summary>
        private void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (e.Gamer.PlayerIndex == myIndex && thePlayer)
            {
                if (e.Gamer.IsSignedInToLive && !e.Gamer.IsGuest && e.Gamer.Privileges.AllowOnlineSessions)
                {
                    camera.g = e.Gamer;
                    profile = camera.g.GetProfile();
                    ImageStream = profile.GetGamerPicture();
                    gamer_picture = Texture2D.FromStream(GraphicsDevice, ImageStream);
                }
            }
        }

        private void NetworkSession_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (e.IsCurrentSession)
            {
            }
            else
            {
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Fonts and the camera load here rather than in Load_Stuff because the title screen
            // and the press-A handler use them before the main content is loaded.
            font = Content.Load<SpriteFont>("SpriteFont1");
            font2 = Content.Load<SpriteFont>("SpriteFont2");

            // The local player's camera, which the whole game reads and updates: position, angles,
            // pad state, life, ammo, points and ship choice.
            camera = new Camera(this, new Vector3(0, 0, 0), new Vector3(1, 0, 1), Vector3.Up, PlayerIndex.One);

            // All remote slots start empty; null is how Add_Temp_Camera recognises a free slot.
            for (int a = 0; a < temp_cameras.Count(); a++)
            {
                temp_cameras[a] = null;
            }

            // Placeholder entries let the pool loops read .active on every slot without null
            // checks; Add_Bullet, Add_Debris and the bot respawn overwrite them later.
            for (int a = 0; a < bullets.Count(); a++)
            {
                bullets[a] = new Bullet(null, 0, new Vector3(0, 0, 0), 0, 0);
                bullets[a].active = false;
            }

            for (int a = 0; a < debris.Count(); a++)
            {
                debris[a] = new Debris(new Vector3(0, 0, 0), 0, 0, 0, 0, 0, 0);
                debris[a].active = false;
            }

            for (int a = 0; a < Bots.Count(); a++)
            {
                Bots[a] = new Bot(0, new Vector3(0, 0, 0), 0, 0, 0,0,0);
                Bots[a].active = false;
            }
        }

        /// <summary>
        /// Loads all game assets once. Update calls it when loading is 2, which is only after Draw
        /// has shown the loading message for a frame. effect must load before LoadModel, which
        /// clones it onto the skybox. The six night textures are written to indices 0–5 of the
        /// array LoadModel sized by mesh count, so the skybox model needs at least six meshes. Ends
        /// by starting the looping music.
        /// </summary>
        private void Load_Stuff()
        {
            flash = Content.Load<Texture2D>("Models/flash");

            dance = Content.Load<Song>("dance");

            warning = Content.Load<SoundEffect>("warning");
            shot = Content.Load<SoundEffect>("shot_sound");
            boom = Content.Load<SoundEffect>("kaboom");
            hit = Content.Load<SoundEffect>("hit");
            pop = Content.Load<SoundEffect>("pop");
            sle = Content.Load<Texture2D>("sle");
            white = Content.Load<Texture2D>("white");

            // The laser model is shared by all bullet types. Draw picks image 0, 1 or 2 by bullet
            // type.
            bullet_model[0] = Content.Load<Model>("Models/laser");
            bullet_image[0] = Content.Load<Texture2D>("Models/red");
            bullet_image[1] = Content.Load<Texture2D>("Models/yellow");
            bullet_image[2] = Content.Load<Texture2D>("Models/purple");

            debris_model[0] = Content.Load<Model>("Models/debris");
            debris_image[0] = Content.Load<Texture2D>("Models/red");

            ship[0] = Content.Load<Model>("Models/ship");
            ship_image[0] = Content.Load<Texture2D>("Models/ship_image");

            ship[1] = Content.Load<Model>("Models/ship2");
            ship_image[1] = Content.Load<Texture2D>("Models/ship2_image");

            ship[2] = Content.Load<Model>("Models/ship3");
            ship_image[2] = Content.Load<Texture2D>("Models/ship3_image");

            bot_model[0] = Content.Load<Model>("Models/cannon");
            bot_image[0] = Content.Load<Texture2D>("Models/cannon_image");

            // Type-1 bots reuse the first ship's model and texture here.
            bot_model[1] = ship[0];
            bot_image[1] = ship_image[0];

            // block_image[n - 1] textures cells with map value n, so value 1 (the floor every
            // level lays down) uses grass_image and value 8 uses yellow_block.
            blocks = Content.Load<Model>("Models/blocks");
            block_image[0] = Content.Load<Texture2D>("Models/grass_image");
            block_image[1] = Content.Load<Texture2D>("Models/brick");
            block_image[2] = Content.Load<Texture2D>("Models/robot_image");
            block_image[3] = Content.Load<Texture2D>("Models/blue_block");
            block_image[4] = Content.Load<Texture2D>("Models/green_block");
            block_image[5] = Content.Load<Texture2D>("Models/orange_block");
            block_image[6] = Content.Load<Texture2D>("Models/red_block");
            block_image[7] = Content.Load<Texture2D>("Models/yellow_block");

            front = Content.Load<Model>("Models/front");

            orange = Content.Load<Texture2D>("Models/orange");

            effect = Content.Load<Effect>("effects");

            // LoadModel returns the model's own textures, which the next six lines replace, and
            // gives every mesh part a clone of effect.
            skyboxModel = LoadModel("skybox", out skyboxTextures);
            skyboxTextures[0] = Content.Load<Texture2D>("night_top");
            skyboxTextures[1] = Content.Load<Texture2D>("night_right");
            skyboxTextures[2] = Content.Load<Texture2D>("night_left");
            skyboxTextures[3] = Content.Load<Texture2D>("night_front");
            skyboxTextures[4] = Content.Load<Texture2D>("night_back");
            skyboxTextures[5] = Content.Load<Texture2D>("night_down");

            // Stop first so a song already playing does not carry on; IsRepeating then loops the
            // track.
            MediaPlayer.Stop();
            MediaPlayer.Play(dance);
            MediaPlayer.IsRepeating = true;
        }

        /// <summary>
        /// Loads a model and returns through textures the texture of each BasicEffect, in mesh
        /// order. It then gives every mesh part its own clone of the custom effect so each part can
        /// take its own parameters in DrawSkybox. textures is sized by mesh count but filled once
        /// per effect, so it suits models with one effect per mesh. The foreach casts each effect
        /// to BasicEffect, so the model must be loaded with basic effects.
        /// </summary>
        private Model LoadModel(string assetName, out Texture2D[] textures)
        {

            Model newModel = Content.Load<Model>(assetName);
            textures = new Texture2D[newModel.Meshes.Count];
            int i = 0;
            foreach (ModelMesh mesh in newModel.Meshes)
                foreach (BasicEffect currentEffect in mesh.Effects)
                    textures[i++] = currentEffect.Texture;

            foreach (ModelMesh mesh in newModel.Meshes)
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    meshPart.Effect = effect.Clone();

            return newModel;
        }

        /// <summary>
        /// Draws the skybox centred on the camera with depth testing off, so it sits behind
        /// everything drawn after it. Each mesh gets the "Textured" technique of the custom effect
        /// and the next texture from skyboxTextures. sky_num is not read. Depth testing is turned
        /// back on at the end because the blocks and models drawn next depend on it.
        /// </summary>
        private void DrawSkybox(Camera camera, int sky_num)
        {
            // Clamp addressing keeps texture edges from wrapping into the opposite side, which
            // would show seams where skybox faces meet.
            SamplerState ss = new SamplerState();
            ss.AddressU = TextureAddressMode.Clamp;
            ss.AddressV = TextureAddressMode.Clamp;
            graphics.GraphicsDevice.SamplerStates[0] = ss;
            // With the depth buffer off, the skybox neither hides anything nor is hidden by
            // anything, so it stays behind geometry drawn later.
            DepthStencilState dss = new DepthStencilState();
            dss.DepthBufferEnable = false;
            graphics.GraphicsDevice.DepthStencilState = dss;
            // Absolute bone transforms place each mesh correctly within the model before it is
            // moved to the camera.
            Matrix[] skyboxTransforms = new Matrix[skyboxModel.Bones.Count];
            skyboxModel.CopyAbsoluteBoneTransformsTo(skyboxTransforms);
            int i = 0;
            foreach (ModelMesh mesh in skyboxModel.Meshes)
            {
                foreach (Effect currentEffect in mesh.Effects)
                {
                    // Translating by the camera position keeps the box centred on the viewer, so
                    // the player can never fly up to its walls.
                    Matrix worldMatrix = skyboxTransforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(camera.cameraPosition);
                    currentEffect.CurrentTechnique = currentEffect.Techniques["Textured"];
                    currentEffect.Parameters["xWorld"].SetValue(worldMatrix);
                    currentEffect.Parameters["xView"].SetValue(camera.view);
                    // projection_skybox is kept separate from the normal projection. Its settings
                    // live in Camera.
                    currentEffect.Parameters["xProjection"].SetValue(camera.projection_skybox);
                    // i counts effects across all meshes, so textures are assigned in the order
                    // Load_Stuff filled them.
                    currentEffect.Parameters["xTexture"].SetValue(skyboxTextures[i++]);
                }
                mesh.Draw();
            }
            // Restores depth testing; everything drawn afterwards depends on it.
            dss = new DepthStencilState();
            dss.DepthBufferEnable = true;
            graphics.GraphicsDevice.DepthStencilState = dss;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Reads every packet waiting for the local gamer. A packet is a run of records, each led
        /// by a type byte. Type 2 is a shot (bullet type, three half-float coordinates, two angle
        /// bytes) and adds a local bullet. Type 1 is the sender's ship state and ends the packet,
        /// which matches the sender buffering shot records between sends and writing the state
        /// record last. Packets from local gamers are received but their contents are not read.
        /// </summary>
        public void ReceiveNetworkData(LocalNetworkGamer gamer, GameTime gameTime)
        {
            while (gamer.IsDataAvailable)
            {
                NetworkGamer remoteGamer;
                gamer.ReceiveData(packetReader, out remoteGamer);

                // Only remote senders are processed, so the local player's own packets never
                // create a second copy of its ship.
                if (remoteGamer != null && !remoteGamer.IsLocal)
                {
                    bool doneReading = false;

                    while (!doneReading)
                    {
                        // The loop keeps reading records until a type-1 record sets doneReading.
                        byte packetType = packetReader.ReadByte();

                        switch (packetType)
                        {
                            case 2:
                                {
                                    // Bullet type as written by the sender's firing code: 0–6,
                                    // which decides damage and, in Draw, the colour.
                                    int n_type = packetReader.ReadByte();

                                    Vector3 npos = new Vector3(0, 0, 0);
                                    HalfSingle hs = new HalfSingle(0);

                                    // Positions travel as 16-bit half floats. The map spans 160
                                    // world units, and between 128 and 256 half floats step by
                                    // 0.125, so a received coordinate there can be off by about
                                    // 0.06.
                                    hs.PackedValue = packetReader.ReadUInt16();
                                    npos.X = hs.ToSingle();

                                    hs.PackedValue = packetReader.ReadUInt16();
                                    npos.Y = hs.ToSingle();

                                    hs.PackedValue = packetReader.ReadUInt16();
                                    npos.Z = hs.ToSingle();
                                    byte val = packetReader.ReadByte();

                                    // Turns a byte back into an angle: val × 2π / 256. Example: 64
                                    // gives π/2 ≈ 1.571. Each step is about 0.0245 rad.
                                    float lr = val * (2 * (float)Math.PI) / 256;

                                    val = packetReader.ReadByte();

                                    float ud = val * (2 * (float)Math.PI) / 256;

                                    // The bullet's owner is the sender's ToString text. Hit tests
                                    // compare it with each ship's name, so this bullet cannot hit
                                    // the remote ship that fired it.
                                    Add_Bullet(remoteGamer.ToString(), n_type, npos, lr, ud);

                                    break;
                                }
                            case 1:
                                {
                                    if (remoteGamer != null)
                                    {
                                        // A throwaway camera holds the decoded state. It is stored
                                        // as a new ship only if the gamertag is unknown; otherwise
                                        // its fields are copied onto the existing entry.
                                        Camera receivedCamera = new Camera
                                        (this, new Vector3(0, 0, 0), new Vector3(0, 0, -1),
                                        Vector3.Up, PlayerIndex.One);

                                        HalfSingle hs = new HalfSingle(0);

                                        hs.PackedValue = packetReader.ReadUInt16();
                                        receivedCamera.cameraPosition.X = hs.ToSingle();

                                        hs.PackedValue = packetReader.ReadUInt16();
                                        receivedCamera.cameraPosition.Y = hs.ToSingle();

                                        hs.PackedValue = packetReader.ReadUInt16();
                                        receivedCamera.cameraPosition.Z = hs.ToSingle();
                                        byte val = packetReader.ReadByte();

                                        receivedCamera.leftrightRot = val * (2 * (float)Math.PI) / 256;

                                        val = packetReader.ReadByte();

                                        receivedCamera.updownRot = val * (2 * (float)Math.PI) / 256;

                                        Alpha8 myA8 = new Alpha8();

                                        // The active flag travels as one byte, 1 for alive. Any
                                        // other value counts as not active.
                                        myA8.PackedValue = packetReader.ReadByte();

                                        if (myA8.PackedValue == 1)
                                        {
                                            receivedCamera.active = true;
                                        }
                                        else
                                        {
                                            receivedCamera.active = false;
                                        }

                                        // Model and skin index the ship and ship_image arrays when
                                        // drawn, so out-of-range values from the wire are reset to
                                        // 0 below.
                                        receivedCamera.player_model = packetReader.ReadByte();
                                        receivedCamera.player_skin = packetReader.ReadByte();

                                        if (receivedCamera.player_model < 0 || receivedCamera.player_model >= ship.Length)
                                        {
                                            receivedCamera.player_model = 0;
                                        }

                                        if (receivedCamera.player_skin < 0 || receivedCamera.player_skin >= ship_image.Length)
                                        {
                                            receivedCamera.player_skin = 0;
                                        }

                                        // Giving the ship the sender's gamer makes later lookups
                                        // by gamertag, and the bullet-owner comparisons, work for
                                        // it.
                                        receivedCamera.g = remoteGamer;

                                        if (receivedCamera.active)
                                        {
                                            // Looks for an existing slot holding this sender's
                                            // ship.
                                            int find_camera = -1;

                                            for (int a = 0; a < temp_cameras.Count(); a++)
                                            {
                                                if (temp_cameras[a] != null)
                                                {
                                                    if (temp_cameras[a].g.Gamertag == receivedCamera.g.Gamertag)
                                                    {
                                                        find_camera = a;
                                                        break;
                                                    }
                                                }
                                            }


                                            // An unknown sender gets the first free slot. If all
                                            // 30 slots are taken, the state is dropped.
                                            if (find_camera == -1)
                                            {
                                                Add_Temp_Camera(receivedCamera);
                                            }
                                            else
                                            {
                                                // Only these fields are copied, so the slot keeps
                                                // its old_position, which Draw interpolates from,
                                                // and any killed_by set by local bullet hits.
                                                temp_cameras[find_camera].cameraPosition = receivedCamera.cameraPosition;
                                                temp_cameras[find_camera].updownRot = receivedCamera.updownRot;
                                                temp_cameras[find_camera].leftrightRot = receivedCamera.leftrightRot;
                                                temp_cameras[find_camera].active = receivedCamera.active;
                                                temp_cameras[find_camera].player_skin = receivedCamera.player_skin;
                                                temp_cameras[find_camera].player_model = receivedCamera.player_model;
                                            }

                                        }
                                        else
                                        {
                                            // An inactive state only flags a known ship as dead;
                                            // nothing is added for an unknown sender. Draw spots
                                            // the change on the next frame and plays the death
                                            // effects.
                                            for (int a = 0; a < temp_cameras.Count(); a++)
                                            {
                                                if (temp_cameras[a] != null)
                                                {
                                                    if (temp_cameras[a].g.Gamertag == receivedCamera.g.Gamertag)
                                                    {
                                                        temp_cameras[a].active = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // A state record always closes the packet; anything after it
                                    // is not read.
                                    doneReading = true;
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores camera in the first null slot. killed_by starts empty so the first death of that
        /// ship is not blamed on anyone. When every slot is full the camera is silently dropped.
        /// </summary>
        public void Add_Temp_Camera(Camera camera)
        {
            for (int a = 0; a < temp_cameras.Count(); a++)
            {
                if (temp_cameras[a] == null)
                {
                    temp_cameras[a] = camera;
                    temp_cameras[a].killed_by = "";
                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites the first inactive bullet slot with a new bullet and returns its index, or -1
        /// when all 1000 slots are in use. The firing code uses the index to read the new bullet's
        /// fields back for the shot packet, and skips the packet on -1.
        /// </summary>
        public int Add_Bullet(string game_tag_owner, int ntype, Vector3 npos, float lr, float ud)
        {
            for (int a = 0; a < bullets.Count(); a++)
            {
                if (!bullets[a].active)
                {
                    bullets[a] = new Bullet(game_tag_owner, ntype, npos, lr, ud);
                    return a;
                }
            }
            return -1;
        }

        /// <summary>
        /// Overwrites the first inactive debris slot. When all 100 are in use the piece is dropped
        /// and nothing is reported.
        /// </summary>
        public void Add_Debris(Vector3 npos, float lr, float ud, int ntype, int nlife, int model, int texture)
        {
            for (int a = 0; a < debris.Count(); a++)
            {
                if (!debris[a].active)
                {
                    debris[a] = new Debris(npos, lr, ud, ntype, nlife, model, texture);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces map with an 80×10×80 grid for levels 0–3. Each level first lays a floor of
        /// value 1 at y = 0 and a perimeter wall of a level-specific value at every height, then
        /// adds its structures. Any other level number leaves the previous map in place. It always
        /// ends with Spawn, so the ship is placed, and any pending purchase applied, only after the
        /// map exists.
        /// </summary>
        public void Build_Level(int level)
        {
            if (level == 0)
            {
                map = new int[80, 10, 80];
                // The float bounds must match the new grid or the collision and drawing bounds
                // tests would index outside it.
                max_x = map.GetLength(0);
                max_y = map.GetLength(1);
                max_z = map.GetLength(2);

                for (int a = 0; a < map.GetLength(0); a++)
                {
                    for (int c = 0; c < map.GetLength(2); c++)
                    {
                        for (int b = 0; b < map.GetLength(1); b++)
                        {
                            map[a, b, c] = 0;
                            if (b == 0)
                            {
                                map[a, b, c] = 1;
                            }
                            // The wall test comes after the floor test, so the edge cells at y = 0
                            // become wall rather than floor.
                            if (a == 0 || a == map.GetLength(0) - 1 || c == 0 || c == map.GetLength(2) - 1)
                            {
                                map[a, b, c] = 4;
                            }
                        }
                    }
                }

                // For a from 1 to 78 and c from 2 to 5 this writes 4-cell-wide bars in bands 10
                // cells apart: bars along x at height 5 at z offsets 2, 12, …, 62, and bars along
                // z at height 3 at the same x offsets. Example a = 10, c = 2: map[10, 5, 2] = 5
                // and map[2, 3, 10] = 7.
                for (int a = 1; a < map.GetLength(0) - 1; a++)
                {
                    {
                        for (int b = 5; b < 6; b++)
                        {
                            for (int c = 2; c < 6; c++)
                            {
                                map[a, b, c] = 5;
                                map[a, b, c + 10] = 8;
                                map[c, b - 2, a] = 7;
                                map[c + 10, b - 2, a] = 6;
                                map[a, b, c + 20] = 5;
                                map[c + 20, b - 2, a] = 8;
                                map[a, b, c + 30] = 7;
                                map[c + 30, b - 2, a] = 6;
                                map[a, b, c + 40] = 5;
                                map[c + 40, b - 2, a] = 8;
                                map[a, b, c + 50] = 5;
                                map[c + 50, b - 2, a] = 8;
                                map[a, b, c + 60] = 5;
                                map[c + 60, b - 2, a] = 8;
                            }
                        }
                    }
                }
            }

            if (level == 1)
            {
                map = new int[80, 10, 80];
                max_x = map.GetLength(0);
                max_y = map.GetLength(1);
                max_z = map.GetLength(2);

                for (int a = 0; a < map.GetLength(0); a++)
                {
                    for (int c = 0; c < map.GetLength(2); c++)
                    {
                        for (int b = 0; b < map.GetLength(1); b++)
                        {
                            map[a, b, c] = 0;
                            if (b == 0)
                            {
                                map[a, b, c] = 1;
                            }
                            if (a == 0 || a == map.GetLength(0) - 1 || c == 0 || c == map.GetLength(2) - 1)
                            {
                                map[a, b, c] = 5;
                            }
                        }
                    }
                }

                // Floor slab at y = 0 and roof slab at y = 5, value 6, covering cells x 30–39 and
                // z 30–39. The c loop runs once, with c = 0.
                for (int a = 30; a < 40; a++)
                {
                    for (int b = 30; b < 40; b++)
                    {
                        for (int c = 0; c < 1; c++)
                        {
                            map[a, c, b] = 6;
                            map[a, c + 5, b] = 6;
                        }
                    }
                }

                // Pillars at the four corners of that box, from height 1 to 7, so they stand two
                // cells above its roof.
                for (int a = 30; a < 40; a++)
                {
                    for (int c = 1; c < 8; c++)
                    {
                        map[30, c, 30] = 6;
                        map[39, c, 30] = 6;
                        map[39, c, 39] = 6;
                        map[30, c, 39] = 6;
                    }
                }

                // The same box shape at x 60–69, z 30–39, with corner pillars below. The next two
                // groups repeat it at x 60–69, z 60–69 and at x 30–39, z 60–69.
                for (int a = 60; a < 70; a++)
                {
                    for (int b = 30; b < 40; b++)
                    {
                        for (int c = 0; c < 1; c++)
                        {
                            map[a, c, b] = 6;
                            map[a, c + 5, b] = 6;
                        }
                    }
                }

                for (int a = 60; a < 70; a++)
                {
                    for (int c = 1; c < 8; c++)
                    {
                        map[60, c, 30] = 6;
                        map[69, c, 30] = 6;
                        map[69, c, 39] = 6;
                        map[60, c, 39] = 6;
                    }
                }
                for (int a = 60; a < 70; a++)
                {
                    for (int b = 60; b < 70; b++)
                    {
                        for (int c = 0; c < 1; c++)
                        {
                            map[a, c, b] = 6;
                            map[a, c + 5, b] = 6;
                        }
                    }
                }

                for (int a = 60; a < 70; a++)
                {
                    for (int c = 1; c < 8; c++)
                    {
                        map[60, c, 60] = 6;
                        map[69, c, 60] = 6;
                        map[69, c, 69] = 6;
                        map[60, c, 69] = 6;
                    }
                }

                for (int a = 30; a < 40; a++)
                {
                    for (int b = 60; b < 70; b++)
                    {
                        for (int c = 0; c < 1; c++)
                        {
                            map[a, c, b] = 6;
                            map[a, c + 5, b] = 6;
                        }
                    }
                }

                for (int a = 30; a < 40; a++)
                {
                    for (int c = 1; c < 8; c++)
                    {
                        map[30, c, 60] = 6;
                        map[39, c, 60] = 6;
                        map[39, c, 69] = 6;
                        map[30, c, 69] = 6;
                    }
                }

                // Two crossing walls of value 4, at x = 45 and at z = 45, spanning cells 30–59
                // from height 1 to 8.
                for (int c = 30; c < 60; c++)
                {

                    map[45, 1, c] = 4;
                    map[45, 2, c] = 4;
                    map[45, 3, c] = 4;
                    map[45, 4, c] = 4;
                    map[45, 5, c] = 4;
                    map[45, 6, c] = 4;
                    map[45, 7, c] = 4;
                    map[45, 8, c] = 4;

                    map[c, 1, 45] = 4;
                    map[c, 2, 45] = 4;

                    map[c, 3, 45] = 4;
                    map[c, 4, 45] = 4;
                    map[c, 5, 45] = 4;
                    map[c, 6, 45] = 4;
                    map[c, 7, 45] = 4;
                    map[c, 8, 45] = 4;

                    // Cuts 3-cell-wide, 2-high openings at heights 4–5 in both walls, at cells
                    // 40–42 and 51–53.
                    if ((c >= 40 && c <= 42) || (c >= 51 && c <= 53))
                    {
                        map[45, 4, c] = 0;
                        map[c, 4, 45] = 0;
                        map[45, 5, c] = 0;
                        map[c, 5, 45] = 0;
                    }

                }
            }

            if (level == 2)
            {
                map = new int[80, 10, 80];
                max_x = map.GetLength(0);
                max_y = map.GetLength(1);
                max_z = map.GetLength(2);

                for (int a = 0; a < map.GetLength(0); a++)
                {
                    for (int c = 0; c < map.GetLength(2); c++)
                    {
                        for (int b = 0; b < map.GetLength(1); b++)
                        {
                            map[a, b, c] = 0;
                            if (b == 0)
                            {
                                map[a, b, c] = 1;
                            }
                            if (a == 0 || a == map.GetLength(0) - 1 || c == 0 || c == map.GetLength(2) - 1)
                            {
                                map[a, b, c] = 8;
                            }
                        }
                    }
                }


                {
                    // Each block of this kind builds a 5×5 hollow box: full slabs at heights 4 and
                    // 8 and rim cells (first or last row or column) at heights 5–7. Example start
                    // (10, 10): x 10–14, z 10–14; cell (12, 12) is filled only at heights 4 and 8,
                    // while (10, 12) is filled at 4 through 8. The c loop runs once. The later
                    // blocks repeat this at other start corners.
                    int start_x = 10;
                    int start_y = 10;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;

                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 15;
                    int start_y = 65;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 65;
                    int start_y = 15;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 20;
                    int start_y = 20;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 30;
                    int start_y = 30;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 40;
                    int start_y = 40;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 50;
                    int start_y = 50;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 60;
                    int start_y = 60;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 70;
                    int start_y = 70;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 8; c < 9; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 7, b] = 6;
                                        map[a, 6, b] = 6;
                                        map[a, 5, b] = 6;
                                    }
                                    map[a, 8, b] = 6;
                                    map[a, 4, b] = 6;
                                }
                            }
                        }
                    }
                }

                {
                    // This second kind fills heights 1 and 5 fully and heights 2–4 on the rim, all
                    // with value 5. It writes both map[a, …, b] and map[b, …, a], so each box
                    // appears twice, mirrored across the x = z diagonal. Example start (30, 20):
                    // one box at x 30–34, z 20–24 and one at x 20–24, z 30–34.
                    int start_x = 30;
                    int start_y = 20;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 5; c < 6; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 4, b] = 5;
                                        map[a, 3, b] = 5;
                                        map[a, 2, b] = 5;
                                        map[b, 4, a] = 5;
                                        map[b, 3, a] = 5;
                                        map[b, 2, a] = 5;
                                    }
                                    map[b, 5, a] = 5;
                                    map[b, 1, a] = 5;

                                    map[a, 5, b] = 5;
                                    map[a, 1, b] = 5;

                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 40;
                    int start_y = 30;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 5; c < 6; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 4, b] = 5;
                                        map[a, 3, b] = 5;
                                        map[a, 2, b] = 5;
                                        map[b, 4, a] = 5;
                                        map[b, 3, a] = 5;
                                        map[b, 2, a] = 5;
                                    }
                                    map[b, 5, a] = 5;
                                    map[b, 1, a] = 5;

                                    map[a, 5, b] = 5;
                                    map[a, 1, b] = 5;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 50;
                    int start_y = 40;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 5; c < 6; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 4, b] = 5;
                                        map[a, 3, b] = 5;
                                        map[a, 2, b] = 5;
                                        map[b, 4, a] = 5;
                                        map[b, 3, a] = 5;
                                        map[b, 2, a] = 5;
                                    }
                                    map[b, 5, a] = 5;
                                    map[b, 1, a] = 5;

                                    map[a, 5, b] = 5;
                                    map[a, 1, b] = 5;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 60;
                    int start_y = 50;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 5; c < 6; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 4, b] = 5;
                                        map[a, 3, b] = 5;
                                        map[a, 2, b] = 5;
                                        map[b, 4, a] = 5;
                                        map[b, 3, a] = 5;
                                        map[b, 2, a] = 5;
                                    }
                                    map[b, 5, a] = 5;
                                    map[b, 1, a] = 5;

                                    map[a, 5, b] = 5;
                                    map[a, 1, b] = 5;
                                }
                            }
                        }
                    }
                }

                {
                    int start_x = 70;
                    int start_y = 60;

                    for (int a = start_x; a < start_x + 5; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 5; b++)
                            {
                                for (int c = 5; c < 6; c++)
                                {
                                    if ((a == start_x || a == start_x + 4) || (b == start_y || b == start_y + 4))
                                    {
                                        map[a, 4, b] = 5;
                                        map[a, 3, b] = 5;
                                        map[a, 2, b] = 5;
                                        map[b, 4, a] = 5;
                                        map[b, 3, a] = 5;
                                        map[b, 2, a] = 5;
                                    }
                                    map[b, 5, a] = 5;
                                    map[b, 1, a] = 5;

                                    map[a, 5, b] = 5;
                                    map[a, 1, b] = 5;
                                }
                            }
                        }
                    }
                }
            }

            if (level == 3)
            {
                map = new int[80, 10, 80];
                max_x = map.GetLength(0);
                max_y = map.GetLength(1);
                max_z = map.GetLength(2);

                for (int a = 0; a < map.GetLength(0); a++)
                {
                    for (int c = 0; c < map.GetLength(2); c++)
                    {
                        for (int b = 0; b < map.GetLength(1); b++)
                        {
                            map[a, b, c] = 0;
                            if (b == 0)
                            {
                                map[a, b, c] = 1;
                            }
                            if (a == 0 || a == map.GetLength(0) - 1 || c == 0 || c == map.GetLength(2) - 1)
                            {
                                map[a, b, c] = 7;
                            }
                        }
                    }
                }

                // For x 30–39: a wall at z = 30 and another at z = 35, both from height 1 to 4
                // (value 6), with a roof at height 5 over z 31–34 (value 8). The result is a
                // covered corridor running along x. The next groups repeat it at x 50–59, z 50–55,
                // and along z at x 30–35, z 50–59 and at x 50–55, z 30–39.
                for (int a = 30; a < 40; a++)
                {
                    for (int c = 30; c < 31; c++)
                    {
                        for (int b = 1; b < 5; b++)
                        {
                            map[a, b, c] = 6;
                            map[a, 5, c + 1] = 8;
                            map[a, 5, c + 2] = 8;
                            map[a, 5, c + 3] = 8;
                            map[a, 5, c + 4] = 8;
                            map[a, b, c + 5] = 6;
                        }
                    }
                }

                for (int a = 50; a < 60; a++)
                {
                    for (int c = 50; c < 51; c++)
                    {
                        for (int b = 1; b < 5; b++)
                        {
                            map[a, b, c] = 6;
                            map[a, 5, c + 1] = 8;
                            map[a, 5, c + 2] = 8;
                            map[a, 5, c + 3] = 8;
                            map[a, 5, c + 4] = 8;
                            map[a, b, c + 5] = 6;
                        }
                    }
                }

                for (int a = 30; a < 31; a++)
                {
                    for (int c = 50; c < 60; c++)
                    {
                        for (int b = 1; b < 5; b++)
                        {
                            map[a, b, c] = 6;
                            map[a + 1, 5, c] = 8;
                            map[a + 2, 5, c] = 8;
                            map[a + 3, 5, c] = 8;
                            map[a + 4, 5, c] = 8;
                            map[a + 5, b, c] = 6;
                        }
                    }
                }

                for (int a = 50; a < 51; a++)
                {
                    for (int c = 30; c < 40; c++)
                    {
                        for (int b = 1; b < 5; b++)
                        {
                            map[a, b, c] = 6;
                            map[a + 1, 5, c] = 8;
                            map[a + 2, 5, c] = 8;
                            map[a + 3, 5, c] = 8;
                            map[a + 4, 5, c] = 8;
                            map[a + 5, b, c] = 6;
                        }
                    }
                }

                {
                    // A 10×10 ring at x 40–49, z 40–49, from height 5 to 8. Its rim is solid at
                    // heights 5 and 8, while at heights 6–7 it is filled only where a or b is a
                    // multiple of 3, leaving windows. Example: on side a = 40 (40 % 3 = 1), only b
                    // = 42, 45 and 48 are filled at those heights.
                    int start_x = 40;
                    int start_y = 40;

                    for (int a = start_x; a < start_x + 10; a++)
                    {
                        {
                            for (int b = start_y; b < start_y + 10; b++)
                            {
                                for (int c = 5; c < 9; c++)
                                {
                                    if (((c == 5 || c == 8) && (a == start_x || a == start_x + 9 || b == start_y || b == start_y + 9)))
                                    {
                                        map[a, c, b] = 5;
                                    }
                                    else
                                    {
                                        if ((c > 5 && c < 8) && ((a % 3 == 0 || b % 3 == 0) && (a == start_x || a == start_x + 9 || b == start_y || b == start_y + 9)))
                                        {
                                            map[a, c, b] = 5;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs after any level, including an unknown number, so the ship is always reset once
            // a build is asked for.
            Spawn();
        }

        /// <summary>
        /// Respawns the local ship. It applies the purchase chosen in browse, resets power, ammo,
        /// life and death state, and drops the ship at a random spot. browse 1 costs 10 points for
        /// model 1, and browse 2 costs 40 for model 2. If points fall short, browse drops to 0,
        /// which resets to model 0. Example: 25 points with browse 2 fails, leaving model 0 and 25
        /// points. Other values, such as the 4 set from the menu, keep the current ship.
        /// </summary>
        public void Spawn()
        {
            Random rand = new Random();

            if (browse == 1 && camera.points >= 10)
            {
                camera.points -= 10;
                camera.player_model = 1;
                camera.player_skin = 1;
            }
            else
            {
                if (browse == 1)
                {
                    browse = 0;
                }
            }

            if (browse == 2 && camera.points >= 40)
            {
                camera.points -= 40;
                camera.player_model = 2;
                camera.player_skin = 2;
            }
            else
            {
                if (browse == 2)
                {
                    browse = 0;
                }
            }

            if (browse == 0)
            {
                camera.player_skin = 0;
                camera.player_model = 0;
            }

            // Clearing browse means the next death starts its ship selection at model 0.
            browse = 0;

            // 3 + 3 + 3 = 9, the total at which the X, A and B handlers in Update wrap the pressed
            // setting to 0.
            camera.power[0] = 3;
            camera.power[1] = 3;
            camera.power[2] = 3;

            camera.active = true;
            camera.killed_by = "";
            camera.death_time = 0;
            camera.movement_speed = 10f;
            camera.laser = 10;
            camera.engine = 10;
            camera.life = 50;
            // Next returns an integer from −7 to 6, so the starting heading is a whole number of
            // radians.
            camera.leftrightRot = rand.Next(-7, 7);
            camera.updownRot = 0f;
            // Next(30, map size − 30) gives X and Z from 30 to 49 world units on an 80-cell map. Y
            // 19 is just above the 18-unit ceiling that Update applies once the ship is active.
            camera.cameraPosition = new Vector3(rand.Next(30, map.GetLength(0) - 30), 19, rand.Next(30, map.GetLength(2) - 30));
        }

        /// <summary>
        /// Pushes nmess into slot 0 and moves older lines down one slot, dropping the line in slot
        /// 4. If the previous messages have fully timed out (show_messages is 0), the older slots
        /// are blanked instead, so only the new line shows. In both cases the display timer
        /// restarts at 200 frames.
        /// </summary>
        public void Add_Message(string nmess)
        {
            if (show_messages == 0)
            {
                messages[1] = "";
                messages[2] = "";
                messages[3] = "";
                messages[4] = "";
            }
            else
            {
                // The copy keeps slots 0–3 intact while 1–4 are written; shifting in place from
                // index 1 upward would overwrite each line before it was moved.
                string[] temp = new string[5];
                temp[0] = messages[0];
                temp[1] = messages[1];
                temp[2] = messages[2];
                temp[3] = messages[3];
                messages[1] = temp[0];
                messages[2] = temp[1];
                messages[3] = temp[2];
                messages[4] = temp[3];
            }
            show_messages = 200;
            messages[0] = nmess;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {

            // Title screen: the first pad to press A claims the game. The pads are tested in order
            // One to Four, each guarded by !thePlayer, so if several press in the same frame the
            // lowest index wins.
            if (!thePlayer)
            {
                if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed && !thePlayer)
                {
                    myIndex = PlayerIndex.One;
                    thePlayer = true;
                }
                if (GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed && !thePlayer)
                {
                    myIndex = PlayerIndex.Two;
                    thePlayer = true;
                }
                if (GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed && !thePlayer)
                {
                    myIndex = PlayerIndex.Three;
                    thePlayer = true;
                }
                if (GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed && !thePlayer)
                {
                    myIndex = PlayerIndex.Four;
                    thePlayer = true;
                }

                // The claimed pad's gamer is attached to the camera only with Live sign-in, a
                // non-guest account and online privilege; otherwise the game runs offline with
                // camera.g null.
                if (thePlayer)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[myIndex];
                    if (gamer != null)
                    {
                        if (gamer.IsSignedInToLive && !gamer.IsGuest && gamer.Privileges.AllowOnlineSessions)
                        {
                            camera.g = gamer;
                            profile = camera.g.GetProfile();
                            ImageStream = profile.GetGamerPicture();
                            gamer_picture = Texture2D.FromStream(GraphicsDevice, ImageStream);
                        }
                    }

                    // Seeding previous with the current state, where A is still held, keeps the
                    // next screen's edge checks from reading that same press as a new one.
                    camera.active = true;
                    camera.which = myIndex;
                    camera.previous = GamePad.GetState(myIndex);
                    camera.set_Viewport(0);
                    // ask_once brings up the sign-in guide once loading finishes. loading = 1 lets
                    // Draw show the loading message before Load_Stuff stalls a frame.
                    ask_once = true;
                    loading = 1;

                    camera.movement_speed = 5f;
                    camera.laser = 10;
                    camera.engine = 10;
                    camera.life = 50;
                    camera.cameraPosition = new Vector3(25, 10, 25);
                }
            }
            else
            {
                // At loading 1 nothing happens here; Update waits for Draw to show the message and
                // raise it to 2.
                if (loading < 3)
                {
                    if (loading == 2)
                    {
                        Load_Stuff();
                        loading = 3;
                    }
                }
                else
                {
                    if (screen_shake > 0)
                    {
                        // 30 is the value a hit sets, so the warning and vibration start only on
                        // the first frame of a shake.
                        if (screen_shake == 30)
                        {
                            warning.Play();
                            GamePad.SetVibration(myIndex, 1.0f, 1.0f);
                        }

                        if (screen_shake < 5)
                        {
                            GamePad.SetVibration(myIndex, 0f, 0f);
                        }
                        screen_shake -= 1;
                    }

                    // Pad state is read once per frame and copied into previous at the end of the
                    // frame, so every "pressed now, released before" check compares against the
                    // last frame.
                    camera.current = GamePad.GetState(camera.which);
                    // If the guide is open while no gamer is attached, ask_once is set again so
                    // sign-in is offered once the guide closes.
                    if (Guide.IsVisible)
                    {
                        if (camera.g == null)
                        {
                            ask_once = true;
                        }
                    }

                    if (ask_once)
                    {
                        // The sign-in guide opens only when nobody is signed in on the claimed pad
                        // and the guide is closed. know_device is cleared so storage selection
                        // restarts after the new sign-in.
                        SignedInGamer gamer = Gamer.SignedInGamers[myIndex];
                        if (gamer == null && !Guide.IsVisible)
                        {
                            Guide.ShowSignIn(1, true);
                            know_device = false;
                        }
                        ask_once = false;
                    }

                    if (is_saving < 2)
                    {
                        if (is_saving == 1)
                        {
                            // Work waits for a pending selector or container result and a device
                            // request; without them the handshake returns to idle.
                            if (result != null && know_device)
                            {
                                // A save needs a finished result and a connected device. If the
                                // device is gone, it is forgotten and sign-in is offered again,
                                // which also restarts device selection.
                                if (GameSaveRequested && result.IsCompleted)
                                {
                                    if (Remember_Device != null && Remember_Device.IsConnected)
                                        DoSaveGame(Remember_Device, camera);
                                    else
                                    {
                                        know_device = false;
                                        Remember_Device = null;
                                        result = null;
                                        ask_once = true;
                                    }

                                    GameSaveRequested = false;
                                }

                                // A load follows the storage selector: EndShowSelector returns the
                                // chosen device, which is kept for later saves before the points
                                // are read from it. A cancelled selector yields no device, and the
                                // load is skipped.
                                if (GameLoadRequested && result.IsCompleted)
                                {
                                    result.AsyncWaitHandle.WaitOne();
                                    StorageDevice d = StorageDevice.EndShowSelector(result);
                                    result.AsyncWaitHandle.Close();

                                    if (d != null && d.IsConnected)
                                    {
                                        Remember_Device = d;
                                        DoLoadGame(d, ref camera);
                                    }

                                    GameLoadRequested = false;
                                }

                                // Both requests cleared and no operation left running, so the
                                // handshake returns to idle and the game screens resume.
                                if (!GameSaveRequested && !GameLoadRequested && (result == null || result.IsCompleted == true))
                                {
                                    is_saving = 2;
                                }
                            }
                            else
                            {
                                is_saving = 2;
                            }
                        }
                    }
                    else
                    {
                        // First storage selection after a qualifying sign-in: the selector is
                        // opened and is_saving = 0 puts up the status screen. The load runs once
                        // the selector completes. know_device stops this from starting again each
                        // frame.
                        if (thePlayer && camera.g != null && !know_device)
                        {
                            if (!Guide.IsVisible)
                            {
                                if (!Guide.IsVisible)
                                {
                                    is_saving = 0;
                                    GameLoadRequested = true;
                                    result = StorageDevice.BeginShowSelector(myIndex, null, null);
                                }
                                know_device = true;

                                GameLoadRequested = true;

                            }
                        }

                        if (menu)
                        {
                            // Spins the menu ship one full turn every 628 frames.
                            rotatey += 0.01f;
                            if (rotatey > 6.28f)
                            {
                                rotatey = 0f;
                            }


                            // Up/down move only on a fresh crossing of the ±0.24 stick threshold
                            // or a fresh D-pad press. Example: the stick going from −0.1 to −0.5
                            // moves the choice once, and holding it at −0.5 does not repeat
                            // because previous is also past the threshold.
                            if (choice < 3)
                            {
                                if ((camera.current.ThumbSticks.Left.Y < -0.24f && camera.previous.ThumbSticks.Left.Y >= -0.24f) || (camera.current.DPad.Down == ButtonState.Pressed && camera.previous.DPad.Down == ButtonState.Released))
                                {
                                    choice++;
                                }
                            }

                            if (choice > 0)
                            {
                                if ((camera.current.ThumbSticks.Left.Y > 0.24f && camera.previous.ThumbSticks.Left.Y <= 0.24f) || (camera.current.DPad.Up == ButtonState.Pressed && camera.previous.DPad.Up == ButtonState.Released))
                                {
                                    choice--;
                                }
                            }

                            if ((camera.current.Buttons.Start == ButtonState.Pressed && camera.previous.Buttons.Start == ButtonState.Released) || (camera.current.Buttons.A == ButtonState.Pressed && camera.previous.Buttons.A == ButtonState.Released))
                            {
                                // New War: hosts a session, and new_level = 0 sends Draw and
                                // Update through the map build using the session's level number.
                                // browse = 4 makes Spawn keep the current ship.
                                if (choice == 0)
                                {
                                    menu = false;
                                    new_level = 0;
                                    browse = 4;
                                    game_type = "open";
                                    CreateSession();
                                }

                                // Invade needs an online, non-guest, non-trial gamer; otherwise
                                // the press is ignored and the menu stays open. finding_matches =
                                // 0 starts the session-list handshake.
                                if (choice == 1)
                                {
                                    SignedInGamer gamer = Gamer.SignedInGamers[myIndex];
                                    if (gamer != null)
                                    {
                                        if (gamer.IsSignedInToLive && !gamer.IsGuest && gamer.Privileges.AllowOnlineSessions && !Guide.IsTrialMode && (camera.g != null))
                                        {
                                            menu = false;
                                            game_type = "find match";
                                            finding_matches = 0;
                                            browse = 4;
                                        }
                                    }
                                }

                                // Opens the help and ship screen at page 0.
                                if (choice == 2)
                                {
                                    menu = false;
                                    game_type = "browse";
                                    browse = 0;
                                }

                                if (choice == 3)
                                {
                                    Exit();
                                }
                            }
                        }
                        else
                        {
                            if (joining_match < 2)
                            {
                                if (joining_match == 1)
                                {
                                    try
                                    {
                                        // Joins the highlighted session and hooks its events. The
                                        // list is released and new_level = 0 builds the host's map
                                        // from its level property.
                                        networkSession = NetworkSession.Join(availableSessions[selectedSessionIndex]);
                                        HookSessionEvents();

                                        availableSessions.Dispose();
                                        availableSessions = null;

                                        new_level = 0;
                                        game_type = "open";
                                        browse = 4;
                                    }
                                    catch (NetworkSessionJoinException)
                                    {
                                        // On a failed join the list is discarded and a new search
                                        // starts. fail_find makes the status screen say the join
                                        // failed.
                                        availableSessions.Dispose();
                                        availableSessions = null;
                                        finding_matches = 0;
                                        fail_find = true;
                                    }
                                    joining_match = 2;
                                }
                            }
                            else
                            {
                                if (finding_matches < 2)
                                {
                                    if (finding_matches == 1)
                                    {
                                        if (availableSessions != null)
                                        {
                                            availableSessions.Dispose();
                                        }
                                        // Searches for online player matches for one local gamer.
                                        // This blocks the frame, which is why Draw shows "Listing
                                        // Matches" first.
                                        availableSessions =
                                            NetworkSession.Find(NetworkSessionType.PlayerMatch,
                                                                1, null);
                                        selectedSessionIndex = 0;
                                        finding_matches = 2;
                                        fail_find = false;
                                    }
                                }
                                else
                                {
                                    if (new_level < 2)
                                    {
                                        if (new_level == 1)
                                        {
                                            // Bots are switched off and their respawn timers
                                            // reset, so in the new map they reappear one by one
                                            // after 200 frames each.
                                            for (int a = 0; a < Bots.Count(); a++)
                                            {
                                                Bots[a].active = false;
                                                Bots[a].dead_timer = 0;
                                            }

                                            // Level number read back from the session's property
                                            // 0, which the host set at random in CreateSession, so
                                            // host and joiners lay out the same map.
                                            Build_Level(networkSession.SessionProperties[0].Value);
                                            new_level = 2;
                                        }
                                    }
                                    else
                                    {
                                        if (game_type == "browse")
                                        {
                                            camera.active = true;

                                            // camera.Update runs here so the sticks turn the
                                            // camera; Draw uses its angles to rotate the previewed
                                            // ship.
                                            camera.Update(gameTime);

                                            // Right stick down or left, or D-pad down, goes to the
                                            // next page, wrapping from 6 to 0. The reverse inputs
                                            // below wrap from 0 to 6.
                                            if ((camera.current.ThumbSticks.Right.Y < -0.24f && camera.previous.ThumbSticks.Right.Y >= -0.24f) || (camera.current.ThumbSticks.Right.X < -0.24f && camera.previous.ThumbSticks.Right.X >= -0.24f) || (camera.current.DPad.Down == ButtonState.Pressed && camera.previous.DPad.Down == ButtonState.Released))
                                            {
                                                browse += 1;
                                                if (browse == 7)
                                                {
                                                    browse = 0;
                                                }
                                            }

                                            if ((camera.current.ThumbSticks.Right.Y > 0.24f && camera.previous.ThumbSticks.Right.Y <= 0.24f) || (camera.current.ThumbSticks.Right.X > 0.24f && camera.previous.ThumbSticks.Right.X <= 0.24f) || (camera.current.DPad.Up == ButtonState.Pressed && camera.previous.DPad.Up == ButtonState.Released))
                                            {
                                                browse -= 1;
                                                if (browse == -1)
                                                {
                                                    browse = 6;
                                                }
                                            }

                                            // Start, A or B each leave this screen for the menu.
                                            if ((camera.current.Buttons.Start == ButtonState.Pressed && camera.previous.Buttons.Start == ButtonState.Released) || (camera.current.Buttons.A == ButtonState.Pressed && camera.previous.Buttons.A == ButtonState.Released) || (camera.current.Buttons.B == ButtonState.Pressed && camera.previous.Buttons.B == ButtonState.Released))
                                            {
                                                menu = true;
                                            }
                                        }
                                        else
                                        {
                                            if (game_type == "find match")
                                            {
                                                // With sessions listed, up/down move the highlight
                                                // within the list bounds, A joins, and B goes back.
                                                // With none, X searches again and B goes back.
                                                if (availableSessions.Count > 0)
                                                {
                                                    if ((camera.current.DPad.Up == ButtonState.Pressed && camera.previous.DPad.Up == ButtonState.Released) || (camera.current.ThumbSticks.Left.Y > 0.24f && camera.previous.ThumbSticks.Left.Y <= 0.24f))
                                                    {
                                                        if (selectedSessionIndex > 0)
                                                        {
                                                            selectedSessionIndex--;
                                                        }
                                                    }
                                                    if ((camera.current.DPad.Down == ButtonState.Pressed && camera.previous.DPad.Down == ButtonState.Released) || (camera.current.ThumbSticks.Left.Y < -0.24f && camera.previous.ThumbSticks.Left.Y >= -0.24f))
                                                    {
                                                        if (selectedSessionIndex < availableSessions.Count - 1)
                                                        {
                                                            selectedSessionIndex++;
                                                        }
                                                    }

                                                    // A join starts only when the highlighted session
                                                    // has an open public slot. joining_match = 0 lets
                                                    // Draw show "Attempting to Join" before the blocking
                                                    // join.
                                                    if (availableSessions[selectedSessionIndex].OpenPublicGamerSlots > 0 && (camera.current.Buttons.A == ButtonState.Pressed && camera.previous.Buttons.A == ButtonState.Released))
                                                    {
                                                        joining_match = 0;
                                                    }

                                                    if (camera.current.Buttons.B == ButtonState.Pressed && camera.previous.Buttons.B == ButtonState.Released)
                                                    {
                                                        menu = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (camera.current.Buttons.X == ButtonState.Pressed && camera.previous.Buttons.X == ButtonState.Released)
                                                    {
                                                        finding_matches = 0;
                                                    }

                                                    if (camera.current.Buttons.B == ButtonState.Pressed && camera.previous.Buttons.B == ButtonState.Released)
                                                    {
                                                        menu = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (show_messages > 0)
                                                {
                                                    show_messages--;
                                                }

                                                // Networking runs only online and outside trial
                                                // mode, and only for the local network gamer whose
                                                // name matches camera.g's gamertag.
                                                if (camera.g != null && !Guide.IsTrialMode)
                                                {
                                                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                                                    {
                                                        if (gamer.ToString() == camera.g.Gamertag)
                                                        {
                                                            ReceiveNetworkData(gamer, gameTime);

                                                            // Example at 60 frames per second: each frame adds
                                                            // about 0.0167 s, so the 0.05 s threshold is reached
                                                            // roughly every third frame.
                                                            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                                                            if (timer >= delay)
                                                            {


                                                                // State record, mirrored by case 1 in
                                                                // ReceiveNetworkData: type byte 1, three half-float
                                                                // coordinates (2 bytes each), heading and pitch
                                                                // bytes, active byte, model byte, skin byte, 12
                                                                // bytes in all.
                                                                packetWriter.Write((byte)1);

                                                                HalfSingle hs = new HalfSingle(camera.cameraPosition.X);
                                                                packetWriter.Write(hs.PackedValue);
                                                                hs = new HalfSingle(camera.cameraPosition.Y);
                                                                packetWriter.Write(hs.PackedValue);
                                                                hs = new HalfSingle(camera.cameraPosition.Z);
                                                                packetWriter.Write(hs.PackedValue);

                                                                // Angle to byte: rot × 256 / 2π, with the fraction
                                                                // cut off by the cast. Example: π/2 gives 64, which
                                                                // the receiver turns back into π/2.
                                                                float temp = (camera.leftrightRot) * 256;
                                                                temp /= 2 * (float)(Math.PI);
                                                                packetWriter.Write((byte)temp);
                                                                temp = (camera.updownRot) * 256;
                                                                temp /= 2 * (float)(Math.PI);
                                                                packetWriter.Write((byte)temp);

                                                                Alpha8 myA8 = new Alpha8();

                                                                // Alpha8 simply carries the raw byte here; the
                                                                // receiver treats 1 as alive.
                                                                if (camera.active)
                                                                {
                                                                    myA8.PackedValue = 1;
                                                                }
                                                                else
                                                                {
                                                                    myA8.PackedValue = 0;
                                                                }

                                                                packetWriter.Write(myA8.PackedValue);

                                                                packetWriter.Write((byte)camera.player_model);
                                                                packetWriter.Write((byte)camera.player_skin);

                                                                // SendData sends everything in the writer, so any
                                                                // shot records buffered since the last send go out
                                                                // ahead of this state record. SendDataOptions.None
                                                                // asks for neither guaranteed nor ordered delivery.
                                                                gamer.SendData(packetWriter, SendDataOptions.None);

                                                                // The session is pumped right after sending, which
                                                                // is also when incoming data and join or leave
                                                                // events get processed.
                                                                networkSession.Update();

                                                                timer -= delay;
                                                            }
                                                        }
                                                    }
                                                }

                                                if (camera.active)
                                                {
                                                    // reload_time counts down one per frame; a new shot
                                                    // is allowed only once it reaches 0.
                                                    if (camera.reload_time > 0)
                                                    {
                                                        camera.reload_time -= 1;
                                                    }

                                                    // Firing needs the reload finished, the right
                                                    // trigger past 0.24 and at least one laser charge.
                                                    if (camera.reload_time == 0 && camera.current.Triggers.Right > 0.24f && camera.laser > 0)
                                                    {
                                                        shot.Play();
                                                        int ret = 0;

                                                        string player_name;

                                                        // Offline shots are owned by "You", the same name
                                                        // the bullet loop uses for the local player, so the
                                                        // player's own bullets never hit it.
                                                        if (camera.g == null)
                                                        {
                                                            player_name = "You";
                                                        }
                                                        else
                                                        {
                                                            player_name = camera.g.ToString();
                                                        }

                                                        // Each ship model has its own shot pattern: model 0
                                                        // fires type 0, model 1 alternates types 1 and 2,
                                                        // and model 2 cycles through types 3–6. fire_spot
                                                        // remembers the position in the cycle.
                                                        if (camera.player_model == 0)
                                                        {
                                                            ret = Add_Bullet(player_name, 0, camera.cameraPosition, camera.leftrightRot, camera.updownRot);
                                                        }
                                                        if (camera.player_model == 1)
                                                        {
                                                            if (camera.fire_spot == 0)
                                                            {
                                                                ret = Add_Bullet(player_name, 1, camera.cameraPosition, camera.leftrightRot, camera.updownRot);

                                                                camera.fire_spot = 1;
                                                            }
                                                            else
                                                            {
                                                                camera.fire_spot = 0;
                                                                ret = Add_Bullet(player_name, 2, camera.cameraPosition, camera.leftrightRot, camera.updownRot);
                                                            }
                                                        }
                                                        if (camera.player_model == 2)
                                                        {
                                                            if (camera.fire_spot == 0)
                                                            {
                                                                ret = Add_Bullet(player_name, 3, camera.cameraPosition, camera.leftrightRot, camera.updownRot);

                                                                camera.fire_spot = 1;
                                                            }
                                                            else
                                                            {
                                                                if (camera.fire_spot == 1)
                                                                {
                                                                    camera.fire_spot = 2;
                                                                    ret = Add_Bullet(player_name, 4, camera.cameraPosition, camera.leftrightRot, camera.updownRot);
                                                                }
                                                                else
                                                                {
                                                                    if (camera.fire_spot == 2)
                                                                    {
                                                                        camera.fire_spot = 3;
                                                                        ret = Add_Bullet(player_name, 5, camera.cameraPosition, camera.leftrightRot, camera.updownRot);
                                                                    }
                                                                    else
                                                                    {
                                                                        camera.fire_spot = 0;
                                                                        ret = Add_Bullet(player_name, 6, camera.cameraPosition, camera.leftrightRot, camera.updownRot);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Every shot restarts the reload delay and spends
                                                        // one laser charge; charges come back through the
                                                        // power cycle below.
                                                        camera.reload_time = camera.reload_max;
                                                        camera.laser -= 1;

                                                        // A shot record is buffered only when Add_Bullet
                                                        // found a slot and the game is online. It is read
                                                        // back from the created bullet, so the record
                                                        // matches what was spawned here.
                                                        if (ret >= 0 && camera.g != null && !Guide.IsTrialMode)
                                                        {
                                                            packetWriter.Write((byte)2);

                                                            packetWriter.Write((byte)bullets[ret].type);

                                                            HalfSingle hs = new HalfSingle(bullets[ret].pos.X);
                                                            packetWriter.Write(hs.PackedValue);
                                                            hs = new HalfSingle(bullets[ret].pos.Y);
                                                            packetWriter.Write(hs.PackedValue);
                                                            hs = new HalfSingle(bullets[ret].pos.Z);
                                                            packetWriter.Write(hs.PackedValue);

                                                            float temp = (bullets[ret].leftrightRot) * 256;
                                                            temp /= 2 * (float)(Math.PI);
                                                            packetWriter.Write((byte)temp);
                                                            temp = (bullets[ret].updownRot) * 256;
                                                            temp /= 2 * (float)(Math.PI);
                                                            packetWriter.Write((byte)temp);
                                                        }
                                                    }

                                                    // Converts a world position to a cell index: (X − X
                                                    // % 2) / 2 rounds down for positive X. Example: X =
                                                    // 13.4 gives (13.4 − 1.4) / 2 = 6. Cell 6's box
                                                    // spans 11–13, so 13.4 actually lies in cell 7's
                                                    // box, which is why the surrounding 3×3×3 cells are
                                                    // all tested.
                                                    camera_x = (int)((camera.cameraPosition.X - (camera.cameraPosition.X % 2)) / 2);
                                                    camera_y = (int)((camera.cameraPosition.Y - (camera.cameraPosition.Y % 2)) / 2);
                                                    camera_z = (int)((camera.cameraPosition.Z - (camera.cameraPosition.Z % 2)) / 2);

                                                    for (int a = camera_x - 1; a < camera_x + 2; a++)
                                                    {
                                                        for (int b = camera_y - 1; b < camera_y + 2; b++)
                                                        {
                                                            for (int c = camera_z - 1; c < camera_z + 2; c++)
                                                            {
                                                                if ((a >= 0 && a < max_x && b >= 0 && b < max_y && c >= 0 && c < max_z) && (map[a, b, c] > 0))
                                                                {
                                                                    {
                                                                        // Each block's box is ±1 in X and Z and ±1.25 in Y
                                                                        // around its centre; entering one kills the ship.
                                                                        // The break leaves only the innermost loop, but the
                                                                        // ship is already inactive.
                                                                        if ((camera.cameraPosition.Y >= b * 2 - 1.25f && camera.cameraPosition.Y <= b * 2 + 1.25f && camera.cameraPosition.X >= a * 2 - 1 && camera.cameraPosition.X <= a * 2 + 1 && camera.cameraPosition.Z >= c * 2 - 1 && camera.cameraPosition.Z <= c * 2 + 1))
                                                                        {
                                                                            camera.active = false;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Every 100 frames, power[0] is added to life
                                                    // (capped at 50) and power[1] to laser (capped at
                                                    // 10). Example: power[1] = 3 and laser 4 gives laser
                                                    // 7 after one cycle.
                                                    camera.power_time -= 1;
                                                    if (camera.power_time <= 0)
                                                    {
                                                        camera.power_time = 100;
                                                        if (camera.power[0] > 0)
                                                        {

                                                            camera.life += camera.power[0];

                                                            if (camera.life > 50)
                                                            {
                                                                camera.life = 50;
                                                            }
                                                        }

                                                        if (camera.power[1] > 0)
                                                        {
                                                            camera.laser += camera.power[1];

                                                            if (camera.laser > 10)
                                                            {
                                                                camera.laser = 10;
                                                            }
                                                        }
                                                    }

                                                    // Speed moves 0.1 per frame toward power[2] × 3 + 1.
                                                    // Example: power 3 aims at 10 and power 0 at 1, so
                                                    // cutting the engine from 10 slows the ship over
                                                    // about 90 frames.
                                                    if (camera.movement_speed < camera.power[2] * 3 + 1)
                                                    {
                                                        camera.movement_speed += 0.1f;
                                                    }

                                                    if (camera.movement_speed > (camera.power[2] * 3) + 1)
                                                    {
                                                        camera.movement_speed -= 0.1f;
                                                    }

                                                    // X, A and B each add one power to shields, lasers
                                                    // or engine. When the total is already 9, the
                                                    // pressed one drops to 0 instead. Example: from
                                                    // 3/3/3, X gives 0/3/3 (total 6), three presses of A
                                                    // give 0/6/3 (total 9), and a fourth A sets lasers
                                                    // to 0.
                                                    if (camera.current.Buttons.X == ButtonState.Pressed && camera.previous.Buttons.X == ButtonState.Released)
                                                    {
                                                        if (camera.power[0] + camera.power[1] + camera.power[2] == 9)
                                                        {
                                                            camera.power[0] = 0;
                                                        }
                                                        else
                                                        {
                                                            camera.power[0] += 1;
                                                        }
                                                    }

                                                    if (camera.current.Buttons.A == ButtonState.Pressed && camera.previous.Buttons.A == ButtonState.Released)
                                                    {
                                                        if (camera.power[0] + camera.power[1] + camera.power[2] == 9)
                                                        {
                                                            camera.power[1] = 0;
                                                        }
                                                        else
                                                        {
                                                            camera.power[1] += 1;
                                                        }
                                                    }

                                                    if (camera.current.Buttons.B == ButtonState.Pressed && camera.previous.Buttons.B == ButtonState.Released)
                                                    {
                                                        if (camera.power[0] + camera.power[1] + camera.power[2] == 9)
                                                        {
                                                            camera.power[2] = 0;
                                                        }
                                                        else
                                                        {
                                                            camera.power[2] += 1;
                                                        }
                                                    }

                                                    if (camera.current.Buttons.Y == ButtonState.Pressed && camera.previous.Buttons.Y == ButtonState.Released)
                                                    {
                                                        camera.power[0] = 3;
                                                        camera.power[1] = 3;
                                                        camera.power[2] = 3;
                                                    }
                                                }
                                                else
                                                {
                                                    // While dead, up and down pick the ship (0–2) that
                                                    // Spawn will try to buy.
                                                    if (browse < 2)
                                                    {
                                                        if ((camera.current.ThumbSticks.Left.Y < -0.24f && camera.previous.ThumbSticks.Left.Y >= -0.24f) || (camera.current.DPad.Down == ButtonState.Pressed && camera.previous.DPad.Down == ButtonState.Released))
                                                        {
                                                            browse++;
                                                        }
                                                    }

                                                    if (browse > 0)
                                                    {
                                                        if ((camera.current.ThumbSticks.Left.Y > 0.24f && camera.previous.ThumbSticks.Left.Y <= 0.24f) || (camera.current.DPad.Up == ButtonState.Pressed && camera.previous.DPad.Up == ButtonState.Released))
                                                        {
                                                            browse--;
                                                        }
                                                    }

                                                    // The dead ship is shown as model 0 until Spawn
                                                    // applies the chosen one.
                                                    camera.player_model = 0;
                                                    camera.player_skin = 0;

                                                    camera.death_time += 1;

                                                    // The explosion runs once: the ship is lifted 30
                                                    // units, which puts it above the 25-unit test, and
                                                    // it is pointed straight down.
                                                    if (camera.cameraPosition.Y <= 25.0f)
                                                    {
                                                        boom.Play();
                                                        // Fourteen pieces fly out at spread headings, all
                                                        // with pitch 1.57, and each lasts 100 frames.
                                                        Add_Debris(camera.cameraPosition, 0.0f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 0.785f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 1.57f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 2.35f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 3.92f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 5.49f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 6.28f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 0.333f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 1.18f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 1.90f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 2.75f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 4.32f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 5.79f, 1.57f, 0, 100, 0, 0);
                                                        Add_Debris(camera.cameraPosition, 6.58f, 1.57f, 0, 100, 0, 0);
                                                        camera.cameraPosition.Y += 30;
                                                        camera.updownRot = -1.57f;

                                                        // An empty killed_by means the death came from
                                                        // hitting a block, since only bullet hits set it.
                                                        if (camera.killed_by == "")
                                                        {
                                                            if (camera.g != null)
                                                            {
                                                                Add_Message(camera.g.ToString() + " smashed into a wall.");
                                                            }
                                                            else
                                                            {
                                                                Add_Message("You smashed into a wall.");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (camera.g != null)
                                                            {
                                                                Add_Message(camera.killed_by + " shot down  " + camera.g.ToString() + ".");
                                                            }
                                                            else
                                                            {
                                                                Add_Message("You were shot down by bots.");
                                                            }
                                                        }
                                                    }
                                                    // A slow spin while waiting to respawn.
                                                    camera.leftrightRot += 0.001f;

                                                    // 400 frames after death the ship respawns, using
                                                    // whatever was chosen in browse.
                                                    if (camera.death_time > 400)
                                                    {
                                                        Spawn();
                                                    }
                                                }

                                                for (int a = 0; a < bullets.Count(); a++)
                                                {
                                                    if (bullets[a].active)
                                                    {
                                                        bullets[a].Update();

                                                        // The local player's name as bullet owners record
                                                        // it: "You" offline, otherwise the gamer's ToString
                                                        // text.
                                                        string player_name = "You";

                                                        if (camera.g != null)
                                                        {
                                                            player_name = camera.g.ToString();
                                                        }

                                                        if ((camera.active) && (player_name != bullets[a].owner))
                                                        {
                                                            // Bot bullets use the smaller ±1 by ±1.25 box and
                                                            // deal their damage once; other players' bullets use
                                                            // a ±2 box and deal triple damage. Example: a bullet
                                                            // with damage d takes d life from a bot shot but 3d
                                                            // from a player's.
                                                            if (bullets[a].owner == "Bots")
                                                            {
                                                                if (bullets[a].pos.Y >= camera.cameraPosition.Y - 1.25f && bullets[a].pos.Y <= camera.cameraPosition.Y + 1.25f && bullets[a].pos.X >= camera.cameraPosition.X - 1 && bullets[a].pos.X <= camera.cameraPosition.X + 1 && bullets[a].pos.Z >= camera.cameraPosition.Z - 1 && bullets[a].pos.Z <= camera.cameraPosition.Z + 1)
                                                                {
                                                                    bullets[a].active = false;
                                                                    camera.life -= bullets[a].damage;
                                                                    if (bullets[a].owner != null)
                                                                    {
                                                                        camera.killed_by = bullets[a].owner.ToString();
                                                                    }
                                                                    else
                                                                    {
                                                                        camera.killed_by = "Bots";
                                                                    }
                                                                    // Life is floored at 0 when the ship dies. A hit
                                                                    // that does not kill starts a shake, but only when
                                                                    // none is running, so rapid hits do not restart it.
                                                                    if (camera.life <= 0)
                                                                    {
                                                                        camera.life = 0;
                                                                        camera.active = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (screen_shake == 0)
                                                                        {
                                                                            screen_shake = 30;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (bullets[a].pos.Y >= camera.cameraPosition.Y - 2 && bullets[a].pos.Y <= camera.cameraPosition.Y + 2 && bullets[a].pos.X >= camera.cameraPosition.X - 2 && bullets[a].pos.X <= camera.cameraPosition.X + 2 && bullets[a].pos.Z >= camera.cameraPosition.Z - 2 && bullets[a].pos.Z <= camera.cameraPosition.Z + 2)
                                                                {
                                                                    bullets[a].active = false;
                                                                    camera.life -= bullets[a].damage * 3;
                                                                    if (bullets[a].owner != null)
                                                                    {
                                                                        camera.killed_by = bullets[a].owner.ToString();
                                                                    }
                                                                    else
                                                                    {
                                                                        camera.killed_by = "Bots";
                                                                    }
                                                                    if (camera.life <= 0)
                                                                    {
                                                                        camera.life = 0;
                                                                        camera.active = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (screen_shake == 0)
                                                                        {
                                                                            screen_shake = 30;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (bullets[a].active)
                                                        {
                                                            // Hits on remote ships only record the shooter's
                                                            // name in killed_by and remove the bullet. The
                                                            // remote ship's life is not touched here; its own
                                                            // game decides when it dies, and Draw awards points
                                                            // on that death using killed_by.
                                                            for (int b = 0; b < temp_cameras.Count(); b++)
                                                            {
                                                                if (temp_cameras[b] != null)
                                                                {
                                                                    if (temp_cameras[b].active)

                                                                        if (bullets[a].owner != temp_cameras[b].g.ToString())
                                                                        {
                                                                            if (bullets[a].pos.Y >= temp_cameras[b].cameraPosition.Y - 2 && bullets[a].pos.Y <= temp_cameras[b].cameraPosition.Y + 2 && bullets[a].pos.X >= temp_cameras[b].cameraPosition.X - 2 && bullets[a].pos.X <= temp_cameras[b].cameraPosition.X + 2 && bullets[a].pos.Z >= temp_cameras[b].cameraPosition.Z - 2 && bullets[a].pos.Z <= temp_cameras[b].cameraPosition.Z + 2)
                                                                            {
                                                                                // Hit sounds play only when the impact is within 15
                                                                                // units of the local ship on the ground plane.
                                                                                if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(bullets[a].pos.X, bullets[a].pos.Z)) < 15f)
                                                                                {
                                                                                    pop.Play();
                                                                                }
                                                                                
                                                                                temp_cameras[b].killed_by = bullets[a].owner.ToString();
                                                                                bullets[a].active = false;
                                                                                Random rand = new Random();
                                                                                Add_Debris(bullets[a].pos, rand.Next(-7, 7), 1.57f, 0, 100, 0, 0);
                                                                                break;
                                                                            }
                                                                        }
                                                                }
                                                            }
                                                        }
                                                        if (bullets[a].active && bullets[a].owner != "Bots")
                                                        {
                                                            // Bots exist only offline, in trial mode or when no
                                                            // remote gamer is present, and only non-bot bullets
                                                            // are tested against them.
                                                            if (camera.g == null || Guide.IsTrialMode || networkSession.RemoteGamers.Count == 0)
                                                            {
                                                                for (int b = 0; b < Bots.Count(); b++)
                                                                {
                                                                    if (Bots[b].active)
                                                                    {
                                                                        if (bullets[a].pos.Y >= Bots[b].pos.Y - 1.25f && bullets[a].pos.Y <= Bots[b].pos.Y + 1.25f && bullets[a].pos.X >= Bots[b].pos.X - 1 && bullets[a].pos.X <= Bots[b].pos.X + 1 && bullets[a].pos.Z >= Bots[b].pos.Z - 1 && bullets[a].pos.Z <= Bots[b].pos.Z + 1)
                                                                        {
                                                                            bullets[a].active = false;
                                                                            Bots[b].life -= bullets[a].damage;
                                                                            // A bot kill is worth 1 point, and the bot bursts
                                                                            // into 14 debris pieces 1.5 units below its centre.
                                                                            // A hit that does not kill throws one piece.
                                                                            if (Bots[b].life <= 0)
                                                                            {
                                                                                if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(Bots[b].pos.X, Bots[b].pos.Z)) < 30f)
                                                                                {
                                                                                    hit.Play();
                                                                                }
                                                                                camera.points += 1;
                                                                                Bots[b].active = false;
                                                                                Vector3 temp1 = new Vector3(Bots[b].pos.X, Bots[b].pos.Y - 1.5f, Bots[b].pos.Z);
                                                                                Add_Debris(temp1, 0.0f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 0.785f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 1.57f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 2.35f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 3.92f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 5.49f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 6.28f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 0.333f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 1.18f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 1.90f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 2.75f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 4.32f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 5.79f, 1.57f, 0, 100, 0, 0);
                                                                                Add_Debris(temp1, 6.58f, 1.57f, 0, 100, 0, 0);
                                                                                break;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(bullets[a].pos.X, bullets[a].pos.Z)) < 15f)
                                                                                {
                                                                                    pop.Play();
                                                                                }
                                                                                Random rand = new Random();
                                                                                Add_Debris(bullets[a].pos, rand.Next(-7, 7), 1.57f, 0, 100, 0, 0);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (bullets[a].active)
                                                        {
                                                            // Same cell conversion as for the ship. A bullet
                                                            // touching any solid block within the surrounding
                                                            // cells is removed with one debris piece.
                                                            camera_x = (int)((bullets[a].pos.X - (bullets[a].pos.X % 2)) / 2);
                                                            camera_y = (int)((bullets[a].pos.Y - (bullets[a].pos.Y % 2)) / 2);
                                                            camera_z = (int)((bullets[a].pos.Z - (bullets[a].pos.Z % 2)) / 2);

                                                            bool done = false;

                                                            for (int d = camera_x - 1; d < camera_x + 2; d++)
                                                            {
                                                                for (int e = camera_y - 1; e < camera_y + 2; e++)
                                                                {
                                                                    for (int f = camera_z - 1; f < camera_z + 2; f++)
                                                                    {
                                                                        if ((d >= 0 && d < max_x && e >= 0 && e < max_y && f >= 0 && f < max_z) && (map[d, e, f] > 0))
                                                                        {
                                                                            {
                                                                                if ((bullets[a].pos.Y >= e * 2 - 1.25f && bullets[a].pos.Y <= e * 2 + 1.25f && bullets[a].pos.X >= d * 2 - 1 && bullets[a].pos.X <= d * 2 + 1 && bullets[a].pos.Z >= f * 2 - 1 && bullets[a].pos.Z <= f * 2 + 1))
                                                                                {
                                                                                    if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(bullets[a].pos.X, bullets[a].pos.Z)) < 15f)
                                                                                    {
                                                                                        pop.Play();
                                                                                    }
                                                                                    bullets[a].active = false;
                                                                                    Random rand = new Random();
                                                                                    Add_Debris(bullets[a].pos, rand.Next(-7, 7), 1.57f, 0, 100, 0, 0);
                                                                                    done = true;
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        if (done)
                                                                            break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                for (int a = 0; a < debris.Count(); a++)
                                                {
                                                    if (debris[a].active)
                                                    {
                                                        // Debris moves itself; Debris.Update ends each
                                                        // piece.
                                                        debris[a].Update();
                                                    }
                                                }

                                                if (camera.g == null || Guide.IsTrialMode || networkSession.RemoteGamers.Count == 0)
                                                {
                                                    Random rand = new Random();

                                                    for (int a = 0; a < Bots.Count(); a++)
                                                    {
                                                        if (Bots[a].active)
                                                        {

                                                            // Bots chase the live player; while the player is
                                                            // dead each bot moves toward its own stored target.
                                                            if (camera.active)
                                                            {
                                                                Bots[a].Update(camera.cameraPosition);
                                                            }
                                                            else
                                                            {
                                                                Bots[a].Update(Bots[a].target);
                                                            }

                                                            if (Bots[a].type == 0)
                                                            {
                                                                // A bot fires only when its decision value is 0, 3,
                                                                // 6 or 9 and its heading and pitch are both within
                                                                // 0.05 rad of its target angles.
                                                                if ((Bots[a].decision < 10) && (Bots[a].decision % 3 == 0))
                                                                {
                                                                    if (Bots[a].target_angle1 > Bots[a].leftrightRot - 0.05f && Bots[a].target_angle1 < Bots[a].leftrightRot + 0.05f && Bots[a].target_angle2 > Bots[a].updownRot - 0.05f && Bots[a].target_angle2 < Bots[a].updownRot + 0.05f)
                                                                    {
                                                                        string name = "Bots";
                                                                        Add_Bullet(name, 0, new Vector3(Bots[a].pos.X, Bots[a].pos.Y + 1, Bots[a].pos.Z), Bots[a].leftrightRot, Bots[a].updownRot);
                                                                    }
                                                                }
                                                            }

                                                            if (Bots[a].type == 1)
                                                            {
                                                                if ((Bots[a].decision < 10) && (Bots[a].decision % 3 == 0))
                                                                {
                                                                    if (Bots[a].target_angle1 > Bots[a].leftrightRot - 0.05f && Bots[a].target_angle1 < Bots[a].leftrightRot + 0.05f && Bots[a].target_angle2 > Bots[a].updownRot - 0.05f && Bots[a].target_angle2 < Bots[a].updownRot + 0.05f)
                                                                    {
                                                                        string name = "Bots";

                                                                        // Ship bots fire the same bullet families as the
                                                                        // player's ships: mod 0 fires type 0, mod 1 picks
                                                                        // type 1 or 2 at random, and mod 2 picks one of
                                                                        // types 3–6. Their heading is offset by −1.57 rad.
                                                                        if (Bots[a].mod == 0)
                                                                        {
                                                                            Add_Bullet(name, 0, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (Bots[a].mod == 1)
                                                                            {
                                                                                if (rand.Next(0, 2) == 1)
                                                                                {
                                                                                    Add_Bullet(name, 1, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                }
                                                                                else
                                                                                {
                                                                                    Add_Bullet(name, 2, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (Bots[a].mod == 2)
                                                                                {
                                                                                    int choice = rand.Next(0, 4);
                                                                                    if (choice == 0)
                                                                                    {
                                                                                        Add_Bullet(name, 3, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                    }
                                                                                    if (choice == 1)
                                                                                    {
                                                                                        Add_Bullet(name, 4, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                    }
                                                                                    if (choice == 2)
                                                                                    {
                                                                                        Add_Bullet(name, 5, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                    }
                                                                                    if (choice == 3)
                                                                                    {
                                                                                        Add_Bullet(name, 6, new Vector3(Bots[a].pos.X, Bots[a].pos.Y, Bots[a].pos.Z), Bots[a].leftrightRot - 1.57f, Bots[a].updownRot);
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // Same cell and box test as for the player: a bot
                                                                // that runs into a block is destroyed with the full
                                                                // debris burst, but no point is given.
                                                                camera_x = (int)((Bots[a].pos.X - (Bots[a].pos.X % 2)) / 2);
                                                                camera_y = (int)((Bots[a].pos.Y - (Bots[a].pos.Y % 2)) / 2);
                                                                camera_z = (int)((Bots[a].pos.Z - (Bots[a].pos.Z % 2)) / 2);

                                                                bool done = false;

                                                                for (int a1 = camera_x - 1; a1 < camera_x + 2; a1++)
                                                                {
                                                                    for (int b = camera_y - 1; b < camera_y + 2; b++)
                                                                    {
                                                                        for (int c = camera_z - 1; c < camera_z + 2; c++)
                                                                        {
                                                                            if ((a1 >= 0 && a1 < max_x && b >= 0 && b < max_y && c >= 0 && c < max_z) && (map[a1, b, c] > 0))
                                                                            {
                                                                                {
                                                                                    if ((Bots[a].pos.Y >= b * 2 - 1.25f && Bots[a].pos.Y <= b * 2 + 1.25f && Bots[a].pos.X >= a1 * 2 - 1 && Bots[a].pos.X <= a1 * 2 + 1 && Bots[a].pos.Z >= c * 2 - 1 && Bots[a].pos.Z <= c * 2 + 1))
                                                                                    {
                                                                                        if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(Bots[a].pos.X, Bots[a].pos.Z)) < 30f)
                                                                                        {
                                                                                            hit.Play();
                                                                                        }
                                                                                        Bots[a].active = false;
                                                                                        Vector3 temp1 = new Vector3(Bots[a].pos.X, Bots[a].pos.Y - 1.5f, Bots[a].pos.Z);
                                                                                        Add_Debris(temp1, 0.0f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 0.785f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 1.57f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 2.35f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 3.92f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 5.49f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 6.28f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 0.333f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 1.18f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 1.90f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 2.75f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 4.32f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 5.79f, 1.57f, 0, 100, 0, 0);
                                                                                        Add_Debris(temp1, 6.58f, 1.57f, 0, 100, 0, 0);
                                                                                        done = true;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                            if (done)
                                                                                break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Dead bots wait 200 frames, then respawn in the
                                                            // same slot as a random type.
                                                            Bots[a].dead_timer += 1;
                                                            if (Bots[a].dead_timer > 200)
                                                            {
                                                                Bots[a].dead_timer = 0;

                                                                int bot_type = rand.Next(0, 2);

                                                                Bots[a].active = true;

                                                                if (bot_type == 0)
                                                                {
                                                                    Bots[a] = new Bot(0, new Vector3(0, 0, 0), 0, 0, 20, 0, 0);
                                                                    Vector2 v2 = new Vector2(rand.Next(3, map.GetLength(0) - 3), rand.Next(3, map.GetLength(2) - 3));
                                                                    // Cannon bots sit on the highest solid cell in a
                                                                    // random column between cells 3 and 76. The column
                                                                    // is scanned from the top down, and the bot is
                                                                    // placed 2 units above that cell. Example: with only
                                                                    // the floor at b = 0, Y = 2.
                                                                    for (int b = map.GetLength(1) - 1; b > -1; b--)
                                                                    {
                                                                        if (map[(int)v2.X, b, (int)v2.Y] > 0)
                                                                        {
                                                                            Bots[a].pos.X = v2.X * 2;
                                                                            Bots[a].pos.Y = b * 2 + 2;
                                                                            Bots[a].pos.Z = v2.Y * 2;
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                if (bot_type == 1)
                                                                {
                                                                    // One random index picks both the ship model and its
                                                                    // texture.
                                                                    int random_ship = rand.Next(0, ship.GetLength(0));
                                                                    Bots[a] = new Bot(1, new Vector3(0, 0, 0), 0, 0, 20, random_ship, random_ship);
                                                                    Vector2 v2 = new Vector2(rand.Next(3, map.GetLength(0) - 3), rand.Next(3, map.GetLength(2) - 3));
                                                                    // Ship bots take the random cell numbers as world X
                                                                    // and Z and fly at height 18.
                                                                    Bots[a].pos.X = v2.X;
                                                                    Bots[a].pos.Z = v2.Y;
                                                                    Bots[a].pos.Y = 18;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // The camera moves after bots and bullets, so this
                                                // frame's hit tests used last frame's position.
                                                camera.Update(gameTime);

                                                if (camera.active)
                                                {
                                                    // Live ships are held at or below 18. Dead ships are
                                                    // not, which lets the 30-unit post-death lift stand.
                                                    if (camera.cameraPosition.Y > 18f)
                                                    {
                                                        camera.cameraPosition.Y = 18f;
                                                    }

                                                }
                                            }
                                        }

                                        // Start toggles the quit prompt, but only in a running
                                        // game.
                                        if (game_type == "open" && camera.current.Buttons.Start == ButtonState.Pressed && camera.previous.Buttons.Start == ButtonState.Released)
                                        {
                                            if (ask_to_quit)
                                            {
                                                ask_to_quit = false;
                                            }
                                            else
                                            {
                                                ask_to_quit = true;
                                            }
                                        }

                                        // Confirming the prompt returns to the menu: the session
                                        // is updated and disposed, and bullets, remote ships and
                                        // debris are cleared so the next game starts empty. Bots
                                        // are reset when the next map is built.
                                        if (ask_to_quit && camera.current.Buttons.A == ButtonState.Pressed && camera.previous.Buttons.A == ButtonState.Released)
                                        {
                                            ask_to_quit = false;
                                            menu = true;

                                            if (networkSession != null)
                                            {
                                                networkSession.Update();
                                                networkSession.Dispose();
                                                while (!networkSession.IsDisposed)
                                                {

                                                }
                                                networkSession = null;
                                            }

                                            for (int a = 0; a < bullets.Count(); a++)
                                            {
                                                bullets[a].active = false;
                                            }

                                            for (int a = 0; a < temp_cameras.Count(); a++)
                                            {
                                                if (temp_cameras[a] != null)
                                                {
                                                    temp_cameras[a] = null;
                                                }
                                            }

                                            for (int a = 0; a < debris.Count(); a++)
                                            {
                                                debris[a].active = false;
                                            }

                                            // Points are saved only when a storage device was
                                            // chosen; the save goes through the same status-screen
                                            // handshake as loading.
                                            if (know_device)
                                            {
                                                GameSaveRequested = true;
                                                is_saving = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Storing this frame's pad state gives the next frame's edge checks their
                    // baseline. This only happens once loading is done.
                    camera.previous = camera.current;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws a remote ship and its name tag when a ±2-unit box around it touches the view
        /// frustum. The frustum must already hold this frame's camera, which Draw sets first. The
        /// ship is pitched about Z, turned about Y by its heading plus a fixed 1.57, then moved to
        /// its position.
        /// </summary>
        public void draw_player(Camera player, Camera viewer)
        {
            Vector3 cube = new Vector3(player.cameraPosition.X - 2, player.cameraPosition.Y - 2, player.cameraPosition.Z - 2);
            cube_bound.Min = cube;

            cube = new Vector3(player.cameraPosition.X + 2, player.cameraPosition.Y + 2, player.cameraPosition.Z + 2);
            cube_bound.Max = cube;

            if (Frustum.Contains(cube_bound) != ContainmentType.Disjoint)
            {
                draw_name(player, viewer);
                DrawModel(ship[player.player_model], Matrix.Identity * Matrix.CreateRotationZ(player.updownRot) * Matrix.CreateRotationY(player.leftrightRot) * Matrix.CreateRotationY(1.57f) * Matrix.CreateTranslation(player.cameraPosition), viewer.view, viewer.projection, ship_image[player.player_skin], 1f);
            }
        }

        /// <summary>
        /// Writes the ship's gamertag above its projected screen position, centred horizontally and
        /// raised by three text heights. Render states are switched for sprite drawing and then
        /// reset to opaque, depth-on and wrapped sampling, which the 3D models drawn afterwards
        /// depend on. player.g must be set.
        /// </summary>
        public void draw_name(Camera player, Camera viewer)
        {
            // Project gives the point in the viewer's screen space, including the viewport's
            // offset.
            Vector3 screen_point = viewer.viewport.Project(player.cameraPosition, viewer.projection, viewer.view, Matrix.Identity);

            int x = ((int)font.MeasureString(player.g.Gamertag).X / 2);
            int y = ((int)font.MeasureString(player.g.Gamertag).Y * 3);

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;

            spriteBatch.Begin();

            // The viewport offset is subtracted because SpriteBatch draws relative to the current
            // viewport.
            spriteBatch.DrawString(font, player.g.Gamertag, new Vector2((int)screen_point.X - x - viewer.viewport.X, (int)screen_point.Y - y - viewer.viewport.Y), Color.White);

            spriteBatch.End();

            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clearing to black matches the fog colour, so fogged blocks fade into the background.
            GraphicsDevice.Clear(Color.Black);

            if (!thePlayer)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(font, "Air War", new Vector2(300, 100), Color.Orange);
                spriteBatch.DrawString(font, "Press A", new Vector2(300, 200), Color.Orange);
                spriteBatch.End();
            }
            else
            {
                // Points are capped at 300 here every frame, so the total can never exceed it on
                // screen or in a save.
                if (camera.points > 300)
                {
                    camera.points = 300;
                }

                // Shows the loading message once and raises loading to 2; the next Update then
                // runs the blocking Load_Stuff.
                if (loading < 3)
                {
                    if (loading == 1)
                    {
                        spriteBatch.Begin();
                        spriteBatch.DrawString(font, "Loading Content...", new Vector2(300, 100), Color.Orange);
                        spriteBatch.End();
                        loading = 2;
                    }
                }
                else
                {
                    // Status frame for the storage handshake: going from 0 to 1 here lets Update
                    // start the work only after the message has been drawn.
                    if (is_saving < 2)
                    {
                        spriteBatch.Begin();
                        spriteBatch.DrawString(font, "Saving...", new Vector2(300, 100), Color.Orange);
                        spriteBatch.End();
                        if (is_saving == 0)
                        {
                            is_saving = 1;
                        }
                    }
                    else
                    {
                        if (menu)
                        {
                            GraphicsDevice.BlendState = BlendState.Opaque;
                            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                            // A fixed camera for the menu, separate from the player's camera.
                            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 2.0f, 1.0f, 50f);
                            Matrix view = Matrix.CreateLookAt(new Vector3(0, 2.75f, 1), Vector3.Zero, Vector3.Up);

                            // The ship's depth follows the highlighted entry: Z = choice × 2 − 8,
                            // so −8 for New War and −2 for Exit.
                            DrawModel(ship[camera.player_model], Matrix.Identity * Matrix.CreateRotationX(rotatey) * Matrix.CreateTranslation(new Vector3(-1.9f, -15f, (choice * 2) - 8)), view, projection, ship_image[camera.player_skin], 1f);

                            spriteBatch.Begin();
                            spriteBatch.DrawString(font, "Air War", new Vector2(300, 50), Color.Orange);
                            // Without an attached gamer, or in trial mode, only local play is
                            // available, and the menu says so.
                            if (camera.g == null || Guide.IsTrialMode)
                            {
                                spriteBatch.DrawString(font, "(Offline/Trial Mode)", new Vector2(300, 90), Color.Yellow);
                            }
                            if (choice == 0)
                                spriteBatch.DrawString(font, "New War", new Vector2(450, 140), Color.Green);
                            else
                                spriteBatch.DrawString(font, "New War", new Vector2(450, 140), Color.Orange);
                            if (choice == 1)
                                spriteBatch.DrawString(font, "Invade", new Vector2(450, 200), Color.Green);
                            else
                                spriteBatch.DrawString(font, "Invade", new Vector2(450, 200), Color.Orange);
                            if (choice == 2)
                                spriteBatch.DrawString(font, "Help", new Vector2(450, 260), Color.Green);
                            else
                                spriteBatch.DrawString(font, "Help", new Vector2(450, 260), Color.Orange);
                            if (choice == 3)
                                spriteBatch.DrawString(font, "Exit", new Vector2(450, 320), Color.Green);
                            else
                                spriteBatch.DrawString(font, "Exit", new Vector2(450, 320), Color.Orange);

                            spriteBatch.DrawString(font2, "Points: " + camera.points, new Vector2(75, 75), Color.PaleTurquoise);
                            spriteBatch.End();
                        }
                        else
                        {
                            // Each of the next three blocks draws its status text once and
                            // advances its handshake to 1, so Update does the blocking join,
                            // search or map build on the following frame.
                            if (joining_match < 2)
                            {
                                if (joining_match == 0)
                                {
                                    spriteBatch.Begin();
                                    spriteBatch.DrawString(font, "Attempting to Join", new Vector2(200, 200), Color.Green);
                                    spriteBatch.End();
                                    joining_match = 1;
                                }
                            }
                            else
                            {
                                if (finding_matches < 2)
                                {
                                    if (finding_matches == 0)
                                    {
                                        spriteBatch.Begin();
                                        if (fail_find)
                                        {
                                            spriteBatch.DrawString(font, "Failed to Join", new Vector2(200, 200), Color.Green);
                                            spriteBatch.DrawString(font, "Listing Matches", new Vector2(200, 300), Color.Green);
                                        }
                                        else
                                        {
                                            spriteBatch.DrawString(font, "Listing Matches", new Vector2(200, 200), Color.Green);
                                        }
                                        spriteBatch.End();
                                        finding_matches = 1;
                                    }
                                }
                                else
                                {
                                    if (new_level < 2)
                                    {
                                        if (new_level == 0)
                                        {
                                            new_level = 1;
                                            spriteBatch.Begin();
                                            spriteBatch.DrawString(font, "Creating New Map", new Vector2(200, 50), Color.Orange);
                                            spriteBatch.End();
                                        }
                                    }
                                    else
                                    {
                                        if (game_type == "browse")
                                        {
                                            GraphicsDevice.BlendState = BlendState.Opaque;
                                            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                                            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                                            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 2.0f, 1.0f, 50f);
                                            Matrix view = Matrix.CreateLookAt(new Vector3(0, 2.75f, 1), Vector3.Zero, Vector3.Up);

                                            // Pages 0–2 preview the matching ship, turned by the
                                            // camera's angles; pages 3–6 show help text only.
                                            if (browse < 3)
                                            {
                                                DrawModel(ship[browse], Matrix.Identity * Matrix.CreateRotationX(-1.57f) * Matrix.CreateRotationY(camera.updownRot) * Matrix.CreateRotationZ(camera.leftrightRot) * Matrix.CreateTranslation(new Vector3(0, -5f, -2.5f)), view, projection, ship_image[browse], 1f);
                                            }

                                            spriteBatch.Begin();

                                            if (browse < 3)
                                            {
                                                spriteBatch.DrawString(font2, "Left Stick: Rotate", new Vector2(75, 50), Color.White);
                                                spriteBatch.DrawString(font2, "Right Stick: Change", new Vector2(75, 80), Color.White);
                                            }
                                            else
                                            {
                                                spriteBatch.DrawString(font2, "Right Stick: Change Help", new Vector2(75, 80), Color.White);
                                            }

                                            if (browse == 0)
                                            {
                                                spriteBatch.DrawString(font, "Model T90 - Single Blaster (5 Dmg)", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "Named after a motor vehicle in the", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "19th centure that was mass", new Vector2(75, 310), Color.White);
                                                spriteBatch.DrawString(font, "produced at a similar rate.", new Vector2(75, 340), Color.White);
                                            }

                                            if (browse == 1)
                                            {
                                                spriteBatch.DrawString(font, "Cobra - Twin Blasters (7 Dmg)", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "The weapon systems on the", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "cobra are spaced to cover", new Vector2(75, 310), Color.White);
                                                spriteBatch.DrawString(font, "more area on attack.", new Vector2(75, 340), Color.White);
                                            }

                                            if (browse == 2)
                                            {
                                                spriteBatch.DrawString(font, "Scorpion - Quad Blasters (10 Dmg)", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "Every pilot fears the purple", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "lasers of a Scorpion bearing", new Vector2(75, 310), Color.White);
                                                spriteBatch.DrawString(font, "down on them.", new Vector2(75, 340), Color.White);
                                            }

                                            if (browse == 3)
                                            {
                                                spriteBatch.DrawString(font, "Controls", new Vector2(150, 100), Color.Orange);
                                                spriteBatch.DrawString(font, "Right Trigger - Shoot", new Vector2(75, 130), Color.White);
                                                spriteBatch.DrawString(font, "Left Stick - Rotate", new Vector2(75, 160), Color.White);
                                                spriteBatch.DrawString(font, "Right Stick - Drift", new Vector2(75, 190), Color.White);
                                                spriteBatch.DrawString(font, "X - Adjust Shield Recharge", new Vector2(75, 220), Color.White);
                                                spriteBatch.DrawString(font, "A - Adjust Laser Recharge", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "B - Adjust Engine Power", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "Y - Reset Power Settings", new Vector2(75, 310), Color.White);
                                            }

                                            if (browse == 4)
                                            {
                                                spriteBatch.DrawString(font, "Power Cycling", new Vector2(150, 100), Color.Orange);
                                                spriteBatch.DrawString(font, "You can put more than 3 power in", new Vector2(75, 130), Color.White);
                                                spriteBatch.DrawString(font, "shields, lasers, or engines by", new Vector2(75, 160), Color.White);
                                                spriteBatch.DrawString(font, "first reducing power in one of", new Vector2(75, 190), Color.White);
                                                spriteBatch.DrawString(font, "the three choices. Cutting the", new Vector2(75, 220), Color.White);
                                                spriteBatch.DrawString(font, "engine will reduce your speed,", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "and you can use this to stop", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "suddenly in battle.", new Vector2(75, 310), Color.White);
                                            }
                                            if (browse == 5)
                                            {
                                                spriteBatch.DrawString(font, "Points", new Vector2(150, 100), Color.Orange);
                                                spriteBatch.DrawString(font, "You can change your ship after", new Vector2(75, 130), Color.White);
                                                spriteBatch.DrawString(font, "dying by hovering over the new", new Vector2(75, 160), Color.White);
                                                spriteBatch.DrawString(font, "ship you want when dead. You", new Vector2(75, 190), Color.White);
                                                spriteBatch.DrawString(font, "will then spawn as the ship.", new Vector2(75, 220), Color.White);
                                                spriteBatch.DrawString(font, "Better ships cost points, and", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "you earn 1 point per bot or", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "10 points per player killed.", new Vector2(75, 310), Color.White);
                                            }

                                            if (browse == 6)
                                            {
                                                spriteBatch.DrawString(font, "Invading", new Vector2(150, 100), Color.Orange);
                                                spriteBatch.DrawString(font, "Any player can invade your game", new Vector2(75, 130), Color.White);
                                                spriteBatch.DrawString(font, "as long as it is online. You", new Vector2(75, 160), Color.White);
                                                spriteBatch.DrawString(font, "must be online and not in a", new Vector2(75, 190), Color.White);
                                                spriteBatch.DrawString(font, "trial game. Invasions will", new Vector2(75, 220), Color.White);
                                                spriteBatch.DrawString(font, "remove all bots until the", new Vector2(75, 250), Color.White);
                                                spriteBatch.DrawString(font, "game returns to having only", new Vector2(75, 280), Color.White);
                                                spriteBatch.DrawString(font, "one player.", new Vector2(75, 310), Color.White);
                                            }

                                            spriteBatch.End();
                                        }
                                        else
                                        {
                                            if (game_type == "find match")
                                            {
                                                if (availableSessions.Count > 0)
                                                {
                                                    spriteBatch.Begin();
                                                    spriteBatch.DrawString(font, "A to Join, B to Go Back", new Vector2(150, 100), Color.White);

                                                    // Shows up to five sessions around the highlight,
                                                    // from index − 2 to + 2. Example: index 5 of 10
                                                    // shows sessions 3–7. Full sessions are red, the
                                                    // highlighted open one green, and other open ones
                                                    // cyan.
                                                    int where = 0;
                                                    for (int i = selectedSessionIndex - 2; i < selectedSessionIndex + 3; i++)
                                                    {
                                                        if ((i >= 0) && (i < availableSessions.Count))
                                                        {
                                                            if (i == selectedSessionIndex)
                                                            {
                                                                if ((availableSessions[i].OpenPublicGamerSlots == 0))
                                                                {
                                                                    spriteBatch.DrawString(font, availableSessions[i].HostGamertag + ": " + availableSessions[i].CurrentGamerCount + "/8 Players", new Vector2(75, where * 30 + 130), Color.Red);
                                                                }
                                                                else
                                                                {
                                                                    spriteBatch.DrawString(font, availableSessions[i].HostGamertag + ": " + availableSessions[i].CurrentGamerCount + "/8 Players", new Vector2(75, where * 30 + 130), Color.Green);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if ((availableSessions[i].OpenPublicGamerSlots == 0))
                                                                {
                                                                    spriteBatch.DrawString(font, availableSessions[i].HostGamertag + ": " + availableSessions[i].CurrentGamerCount + "/8 Players", new Vector2(75, where * 30 + 130), Color.Red);
                                                                }
                                                                else
                                                                {
                                                                    spriteBatch.DrawString(font, availableSessions[i].HostGamertag + ": " + availableSessions[i].CurrentGamerCount + "/8 Players", new Vector2(75, where * 30 + 130), Color.Cyan);
                                                                }
                                                            }
                                                            where++;
                                                        }
                                                    }
                                                    spriteBatch.End();
                                                }
                                                else
                                                {
                                                    spriteBatch.Begin();

                                                    spriteBatch.DrawString(font, "No Matches Found", new Vector2(200, 200), Color.Red);

                                                    spriteBatch.DrawString(font, "X - Try Again", new Vector2(150, 250), Color.Orange);
                                                    spriteBatch.DrawString(font, "B - Back to Menu", new Vector2(150, 300), Color.Orange);

                                                    spriteBatch.End();
                                                }
                                            }
                                            else
                                            {
                                                // The frustum is built before any culling this
                                                // frame, including the culling in draw_player.
                                                Frustum = new BoundingFrustum(camera.view * camera.projection);
                                                GraphicsDevice.BlendState = BlendState.Opaque;
                                                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                                                GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                                                // The skybox goes first because it writes no depth;
                                                // everything drawn after it covers it.
                                                DrawSkybox(camera, 3);

                                                camera_x = (int)((camera.cameraPosition.X - (camera.cameraPosition.X % 2)) / 2);
                                                camera_y = (int)((camera.cameraPosition.Y - (camera.cameraPosition.Y % 2)) / 2);
                                                camera_z = (int)((camera.cameraPosition.Z - (camera.cameraPosition.Z % 2)) / 2);

                                                // Scans x and z within range + 1 cells of the
                                                // camera's cell, at every height. Example: camera
                                                // cell x 20 covers a from −16 to 56, and negative or
                                                // out-of-grid indices are skipped.
                                                for (int a = camera_x - (int)range - 1; a < camera_x + range + 2; a++)
                                                {
                                                    for (int b = 0; b < max_y; b++)
                                                    {
                                                        for (int c = camera_z - (int)range - 1; c < camera_z + range + 2; c++)
                                                        {
                                                            if ((a >= 0 && a < max_x && c >= 0 && c < max_z) && (map[a, b, c] > 0))
                                                            {
                                                                {
                                                                    // Culling uses a ±2-unit box around the cell centre,
                                                                    // a little larger than the block, so blocks at the
                                                                    // frustum edge are not dropped early.
                                                                    Vector3 temp = new Vector3(a * 2 - 2, b * 2 - 2, c * 2 - 2);
                                                                    cube_bound.Min = temp;

                                                                    temp = new Vector3(a * 2 + 2, b * 2 + 2, c * 2 + 2);
                                                                    cube_bound.Max = temp;

                                                                    if (Frustum.Contains(cube_bound) != ContainmentType.Disjoint)
                                                                    {
                                                                        // The cell value picks the texture: value n uses
                                                                        // block_image[n − 1].
                                                                        DrawModel(blocks, Matrix.Identity * Matrix.CreateTranslation(a * 2, b * 2, c * 2), camera.view, camera.projection, block_image[map[a, b, c] - 1], 1f);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                if (camera.active)
                                                {
                                                    // Places the cockpit model relative to the camera
                                                    // using camera.future_position_set.
                                                    Vector3 offset = camera.future_position_set(new Vector3(0, -0.5f, -2f));

                                                    if (screen_shake > 0)
                                                    {
                                                        // The cockpit offset follows screen_shake: modulo 10
                                                        // above 7 moves it left, else modulo 7 above 3 moves
                                                        // it right, otherwise it dips slightly. Examples: 29
                                                        // (9) is left, 25 (5, then 4) is right, 21 (1, then
                                                        // 0) dips. While shaking it is drawn with the flash
                                                        // texture.
                                                        if (screen_shake % 10 > 7)
                                                        {
                                                            offset = camera.future_position_set(new Vector3(-0.05f, -0.5f, -2f));
                                                        }
                                                        else
                                                        {
                                                            if (screen_shake % 10 <= 7 && screen_shake % 7 > 3)
                                                            {
                                                                offset = camera.future_position_set(new Vector3(0.05f, -0.5f, -2f));
                                                            }
                                                            else
                                                            {
                                                                offset = camera.future_position_set(new Vector3(0, -0.45f, -2f));
                                                            }
                                                        }

                                                        DrawModel(front, Matrix.Identity * Matrix.CreateRotationZ(-camera.updownRot) * Matrix.CreateRotationY(camera.leftrightRot - 1.57f) * Matrix.CreateTranslation(offset), camera.view, camera.projection, flash, 1f);
                                                    }
                                                    else
                                                    {
                                                        DrawModel(front, Matrix.Identity * Matrix.CreateRotationZ(-camera.updownRot) * Matrix.CreateRotationY(camera.leftrightRot - 1.57f) * Matrix.CreateTranslation(offset), camera.view, camera.projection, orange, 1f);
                                                    }
                                                }

                                                if (camera.g != null && !Guide.IsTrialMode)
                                                {
                                                    for (int a = 0; a < temp_cameras.Count(); a++)
                                                    {
                                                        if (temp_cameras[a] != null)
                                                        {
                                                            if (temp_cameras[a].active)
                                                            {
                                                                Vector3 real_position = temp_cameras[a].cameraPosition;
                                                                // Remote ships are drawn 20% of the way from their
                                                                // last drawn spot to the latest received one.
                                                                // Example: old x 0, received 10 draws at 2, then
                                                                // 3.6, then 5.12, smoothing out the gaps between
                                                                // packets.
                                                                Vector3 temp_position = Vector3.Lerp(temp_cameras[a].old_position, temp_cameras[a].cameraPosition, 0.2f);
                                                                temp_cameras[a].old_position = temp_position;
                                                                // The smoothed position is swapped in only for
                                                                // drawing and the received one restored after, so
                                                                // the next frame interpolates toward real data.
                                                                temp_cameras[a].cameraPosition = temp_position;
                                                                draw_player(temp_cameras[a], camera);
                                                                temp_cameras[a].cameraPosition = real_position;
                                                                // death_time stays 0 while alive, so the first
                                                                // inactive frame can be told apart.
                                                                temp_cameras[a].death_time = 0;
                                                            }
                                                            else
                                                            {
                                                                temp_cameras[a].death_time += 1;
                                                                // Death effects run only on the first frame after
                                                                // the ship goes inactive.
                                                                if (temp_cameras[a].death_time == 1)
                                                                {
                                                                    if (Vector2.Distance(new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z), new Vector2(temp_cameras[a].cameraPosition.X, temp_cameras[a].cameraPosition.Z)) < 30f)
                                                                    {
                                                                        boom.Play();
                                                                    }
                                                                    if (temp_cameras[a].killed_by == "")
                                                                    {
                                                                        Add_Message(temp_cameras[a].g.ToString() + " smashed into a wall.");
                                                                    }
                                                                    else
                                                                    {
                                                                        // A kill credited to the local gamer's name is worth
                                                                        // 10 points.
                                                                        if (temp_cameras[a].killed_by == camera.g.ToString())
                                                                        {
                                                                            camera.points += 10;
                                                                        }
                                                                        Add_Message(temp_cameras[a].killed_by + " shot down  " + temp_cameras[a].g.ToString() + ".");
                                                                    }

                                                                    // killed_by is cleared so the next death of this
                                                                    // ship is not credited to the same shooter.
                                                                    temp_cameras[a].killed_by = "";

                                                                    Vector3 temp_pos = temp_cameras[a].cameraPosition;
                                                                    // Positions above 25 are lowered by 30, the same
                                                                    // distance the local death path lifts a ship, before
                                                                    // the debris is spawned.
                                                                    if (temp_pos.Y > 25f)
                                                                        temp_pos.Y -= 30f;
                                                                    Add_Debris(temp_pos, 0.0f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 0.785f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 1.57f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 2.35f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 3.92f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 5.49f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 6.28f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 0.333f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 1.18f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 1.90f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 2.75f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 4.32f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 5.79f, 1.57f, 0, 100, 0, 0);
                                                                    Add_Debris(temp_pos, 6.58f, 1.57f, 0, 100, 0, 0);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                for (int a = 0; a < bullets.Count(); a++)
                                                {
                                                    if (bullets[a].active)
                                                    {
                                                        Vector3 temp = new Vector3(bullets[a].pos.X - 2, bullets[a].pos.Y - 2, bullets[a].pos.Z - 2);
                                                        cube_bound.Min = temp;

                                                        temp = new Vector3(bullets[a].pos.X + 2, bullets[a].pos.Y + 2, bullets[a].pos.Z + 2);
                                                        cube_bound.Max = temp;

                                                        if (Frustum.Contains(cube_bound) != ContainmentType.Disjoint)
                                                        {
                                                            // Type 0 bullets are red, types 1–2 yellow, and
                                                            // types 3 and up purple.
                                                            if (bullets[a].type == 0)
                                                            {
                                                                DrawModel(bullet_model[0], Matrix.Identity * Matrix.CreateRotationX(bullets[a].updownRot) * Matrix.CreateRotationY(bullets[a].leftrightRot) * Matrix.CreateTranslation(bullets[a].pos), camera.view, camera.projection, bullet_image[0], 1f);
                                                            }
                                                            else
                                                            {
                                                                if (bullets[a].type < 3)
                                                                {
                                                                    DrawModel(bullet_model[0], Matrix.Identity * Matrix.CreateRotationX(bullets[a].updownRot) * Matrix.CreateRotationY(bullets[a].leftrightRot) * Matrix.CreateTranslation(bullets[a].pos), camera.view, camera.projection, bullet_image[1], 1f);
                                                                }
                                                                else
                                                                {
                                                                    DrawModel(bullet_model[0], Matrix.Identity * Matrix.CreateRotationX(bullets[a].updownRot) * Matrix.CreateRotationY(bullets[a].leftrightRot) * Matrix.CreateTranslation(bullets[a].pos), camera.view, camera.projection, bullet_image[2], 1f);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                for (int a = 0; a < debris.Count(); a++)
                                                {
                                                    if (debris[a].active)
                                                    {
                                                        Vector3 temp = new Vector3(debris[a].pos.X - 2, debris[a].pos.Y - 2, debris[a].pos.Z - 2);
                                                        cube_bound.Min = temp;

                                                        temp = new Vector3(debris[a].pos.X + 2, debris[a].pos.Y + 2, debris[a].pos.Z + 2);
                                                        cube_bound.Max = temp;

                                                        if (Frustum.Contains(cube_bound) != ContainmentType.Disjoint)
                                                        {
                                                            // Debris picks its model and texture by its own
                                                            // indices, and both arrays have a single entry.
                                                            DrawModel(debris_model[debris[a].model_type], Matrix.Identity * Matrix.CreateRotationX(debris[a].updownRot) * Matrix.CreateRotationY(debris[a].leftrightRot) * Matrix.CreateTranslation(debris[a].pos), camera.view, camera.projection, debris_image[debris[a].texture_type], 1f);
                                                        }
                                                    }
                                                }

                                                // Bots are drawn under the same condition that lets
                                                // them update.
                                                if (camera.g == null || Guide.IsTrialMode || networkSession.RemoteGamers.Count == 0)
                                                {
                                                    for (int a = 0; a < Bots.Count(); a++)
                                                    {
                                                        if (Bots[a].active)
                                                        {
                                                            Vector3 temp = new Vector3(Bots[a].pos.X - 2, Bots[a].pos.Y - 2, Bots[a].pos.Z - 2);
                                                            cube_bound.Min = temp;

                                                            temp = new Vector3(Bots[a].pos.X + 2, Bots[a].pos.Y + 2, Bots[a].pos.Z + 2);
                                                            cube_bound.Max = temp;

                                                            if (Frustum.Contains(cube_bound) != ContainmentType.Disjoint)
                                                            {
                                                                // Cannon bots use bot_model by type; ship bots (type
                                                                // 1) use the ship arrays by their mod and skin.
                                                                if (Bots[a].type != 1)
                                                                {
                                                                    DrawModel(bot_model[Bots[a].type], Matrix.Identity * Matrix.CreateRotationX(Bots[a].updownRot) * Matrix.CreateRotationY(Bots[a].leftrightRot) * Matrix.CreateTranslation(Bots[a].pos), camera.view, camera.projection, bot_image[Bots[a].type], 1f);
                                                                }
                                                                else
                                                                {
                                                                    DrawModel(ship[Bots[a].mod], Matrix.Identity * Matrix.CreateRotationX(Bots[a].updownRot) * Matrix.CreateRotationY(Bots[a].leftrightRot) * Matrix.CreateTranslation(Bots[a].pos), camera.view, camera.projection, ship_image[Bots[a].skin], 1f);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                spriteBatch.Begin();

                                                if (camera.active)
                                                {
                                                    // Radar square 100×100 pixels at (350, 300); its
                                                    // centre (400, 350) is the player.
                                                    spriteBatch.Draw(bullet_image[0], new Rectangle(350, 300, 100, 100), Color.Blue * 0.5f);

                                                    Vector2 origin = new Vector2(camera.cameraPosition.X, camera.cameraPosition.Z);

                                                    for (int a = 0; a < temp_cameras.Count(); a++)
                                                    {
                                                        if (temp_cameras[a] != null)
                                                        {
                                                            if (temp_cameras[a].active)
                                                            {
                                                                Vector2 destination = new Vector2(temp_cameras[a].cameraPosition.X, temp_cameras[a].cameraPosition.Z);

                                                                // Angle to the target plus the player's heading
                                                                // turns the radar with the ship. World distance maps
                                                                // 1:1 to pixels, and the dot is clamped to the
                                                                // square. Example: a target 30 units away at angle 0
                                                                // lands at (430, 350); one 80 units away is pinned
                                                                // to the edge.
                                                                double theta = Math.Atan2((destination.Y - origin.Y), (destination.X - origin.X));

                                                                theta += camera.leftrightRot;

                                                                float distance = Vector2.Distance(origin, destination);

                                                                Vector2 rotation_point = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
                                                                rotation_point.Normalize();

                                                                Vector2 flipped_point = new Vector2(400f, 350f);
                                                                flipped_point += rotation_point * distance;

                                                                if (flipped_point.X < 350)
                                                                {
                                                                    flipped_point.X = 350;
                                                                }
                                                                if (flipped_point.X > 450)
                                                                {
                                                                    flipped_point.X = 450;
                                                                }
                                                                if (flipped_point.Y < 300)
                                                                {
                                                                    flipped_point.Y = 300;
                                                                }
                                                                if (flipped_point.Y > 400)
                                                                {
                                                                    flipped_point.Y = 400;
                                                                }

                                                                spriteBatch.Draw(bullet_image[0], new Rectangle((int)flipped_point.X - 2, (int)flipped_point.Y - 2, 4, 4), Color.Red * 0.5f);
                                                            }
                                                        }
                                                    }
                                                    // Bots appear on the radar only when they are active
                                                    // in this mode.
                                                    if (camera.g == null || Guide.IsTrialMode || networkSession.RemoteGamers.Count == 0)
                                                    {
                                                        for (int a = 0; a < Bots.Count(); a++)
                                                        {
                                                            if (Bots[a].active)
                                                            {
                                                                Vector2 destination = new Vector2(Bots[a].pos.X, Bots[a].pos.Z);

                                                                double theta = Math.Atan2((destination.Y - origin.Y), (destination.X - origin.X));

                                                                theta += camera.leftrightRot;

                                                                float distance = Vector2.Distance(origin, destination);

                                                                Vector2 rotation_point = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
                                                                rotation_point.Normalize();

                                                                Vector2 flipped_point = new Vector2(400f, 350f);
                                                                flipped_point += rotation_point * distance;

                                                                if (flipped_point.X < 350)
                                                                {
                                                                    flipped_point.X = 350;
                                                                }
                                                                if (flipped_point.X > 450)
                                                                {
                                                                    flipped_point.X = 450;
                                                                }
                                                                if (flipped_point.Y < 300)
                                                                {
                                                                    flipped_point.Y = 300;
                                                                }
                                                                if (flipped_point.Y > 400)
                                                                {
                                                                    flipped_point.Y = 400;
                                                                }

                                                                spriteBatch.Draw(bullet_image[0], new Rectangle((int)flipped_point.X - 2, (int)flipped_point.Y - 2, 4, 4), Color.Red * 0.5f);
                                                            }
                                                        }
                                                    }

                                                    // Bars grow up from y 355: life × 2 (50 gives 100
                                                    // px), laser × 10 (10 gives 100 px) and speed × 3
                                                    // (10 gives 30 px).
                                                    int bar_height = camera.life * 2;

                                                    spriteBatch.Draw(white, new Rectangle(475, 355 - bar_height, 7, bar_height), Color.Green * 0.5f);

                                                    bar_height = camera.laser * 10;
                                                    spriteBatch.Draw(white, new Rectangle(499, 355 - bar_height, 7, bar_height), Color.Red * 0.5f);

                                                    bar_height = (int)camera.movement_speed * 3;
                                                    spriteBatch.Draw(white, new Rectangle(523, 355 - bar_height, 7, bar_height), Color.Yellow * 0.5f);

                                                    spriteBatch.Draw(sle, new Rectangle(475, 360, 72, 20), Color.White * 0.5f);
                                                    spriteBatch.Draw(bullet_image[0], new Rectangle(475, 385, 65, 40), Color.Blue * 0.5f);

                                                    // The power settings are printed under the matching
                                                    // bars: shields, lasers and engine.
                                                    spriteBatch.DrawString(font, camera.power[0].ToString(), new Vector2(475, 385), Color.YellowGreen);
                                                    spriteBatch.DrawString(font, camera.power[1].ToString(), new Vector2(499, 385), Color.YellowGreen);
                                                    spriteBatch.DrawString(font, camera.power[2].ToString(), new Vector2(523, 385), Color.YellowGreen);

                                                    // Crosshair marks follow the ship: one square for
                                                    // model 0, two for model 1, four small ones for
                                                    // model 2.
                                                    if (camera.player_model == 0)
                                                        spriteBatch.Draw(white, new Rectangle(390, 235, 20, 20), Color.Orange * 0.5f);
                                                    else
                                                        if (camera.player_model == 1)
                                                        {
                                                            spriteBatch.Draw(white, new Rectangle(380, 230, 20, 20), Color.YellowGreen * 0.5f);
                                                            spriteBatch.Draw(white, new Rectangle(400, 230, 20, 20), Color.YellowGreen * 0.5f);
                                                        }
                                                        else
                                                        {
                                                            spriteBatch.Draw(white, new Rectangle(385, 230, 10, 10), Color.Purple * 0.5f);
                                                            spriteBatch.Draw(white, new Rectangle(405, 230, 10, 10), Color.Purple * 0.5f);
                                                            spriteBatch.Draw(white, new Rectangle(385, 240, 10, 10), Color.Purple * 0.5f);
                                                            spriteBatch.Draw(white, new Rectangle(405, 240, 10, 10), Color.Purple * 0.5f);
                                                        }
                                                }
                                                else
                                                {
                                                    // Ship choice panel while dead: the highlighted ship
                                                    // shows red when the points are short, matching the
                                                    // cost checks in Spawn.
                                                    spriteBatch.Draw(white, new Rectangle(75, 75, 550, 170), Color.Blue * 0.5f);

                                                    if (browse == 0)
                                                        spriteBatch.DrawString(font, "Model T90", new Vector2(200, 100), Color.YellowGreen);
                                                    else
                                                        spriteBatch.DrawString(font, "Model T90", new Vector2(200, 100), Color.WhiteSmoke);

                                                    if (browse == 1)
                                                        if (camera.points < 10)
                                                        {
                                                            spriteBatch.DrawString(font, "Cobra (10 points)", new Vector2(200, 150), Color.Red);
                                                        }
                                                        else
                                                        {
                                                            spriteBatch.DrawString(font, "Cobra (10 points)", new Vector2(200, 150), Color.YellowGreen);
                                                        }
                                                    else
                                                        spriteBatch.DrawString(font, "Cobra (10 points)", new Vector2(200, 150), Color.WhiteSmoke);

                                                    if (browse == 2)
                                                        if (camera.points < 40)
                                                        {
                                                            spriteBatch.DrawString(font, "Scorpion (40 points)", new Vector2(200, 200), Color.Red);
                                                        }
                                                        else
                                                        {
                                                            spriteBatch.DrawString(font, "Scorpion (40 points)", new Vector2(200, 200), Color.YellowGreen);
                                                        }
                                                    else
                                                        spriteBatch.DrawString(font, "Scorpion (40 points)", new Vector2(200, 200), Color.WhiteSmoke);
                                                }

                                                if (show_messages > 0)
                                                {
                                                    for (int a = 0; a < messages.Count(); a++)
                                                    {
                                                        // Messages are fully opaque above 100 frames and
                                                        // then fade, alpha = 0.01 × show_messages. Example:
                                                        // 50 gives 0.5.
                                                        if (show_messages > 100)
                                                        {
                                                            spriteBatch.DrawString(font2, messages[a], new Vector2(50, 280 + a * 20), Color.White);
                                                        }
                                                        else
                                                        {
                                                            spriteBatch.DrawString(font2, messages[a], new Vector2(50, 280 + a * 20), Color.White * (0.01f * show_messages));
                                                        }
                                                    }
                                                }

                                                if (ask_to_quit)
                                                    spriteBatch.DrawString(font, "Press A to Quit", new Vector2(200, 250), Color.Orange);

                                                spriteBatch.DrawString(font2, "Points: " + camera.points, new Vector2(75, 75), Color.PaleTurquoise);
                                                spriteBatch.End();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draw the model, using the effects set on its meshes
        /// </summary>
        /// <param name="model">Model to be drawn</param>
        /// <param name="world">World matrix</param>
        /// <param name="view">View matrix</param>
        /// <param name="projection">Projection matrix</param>
        private void DrawModel(Model model, Matrix world, Matrix view, Matrix projection, Texture2D model_texture, float scale)
        {
            // Draws every mesh of a model with the given texture and matrices, turning on black
            // fog from range × 2 − 5 = 65 to 70 units so distant geometry blends into the black
            // clear colour. The foreach casts each effect to BasicEffect, so models whose effects
            // LoadModel replaced, like the skybox, cannot be drawn through here without an invalid
            // cast.
            if (scale > 1)
            {
                world *= Matrix.CreateScale(scale);
            }

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Fog settings are written on every draw because the effects are shared by all
                    // instances of a model.
                    effect.FogEnabled = true;
                    effect.FogColor = Color.Black.ToVector3();
                    effect.FogStart = range * 2.0f - 5;
                    effect.FogEnd = range * 2.0f;
                    effect.TextureEnabled = true;
                    // The texture is set per call, so one block model can show any of the eight
                    // block textures.
                    effect.Texture = model_texture;
                    effect.World = world * Matrix.CreateScale(scale);
                    effect.View = view;
                    effect.Projection = projection;
                }
                mesh.Draw();
            }
        }
    }
}
