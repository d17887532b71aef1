/*
 * Holds one split-screen player's view, input and movement state as an XNA game component. The
 * constructor builds an initial look-at matrix and two projections, and set_Viewport places the
 * player's region of the screen. Update reads the gamepad named by which, turns with the left
 * stick, always pushes forward, steers with the right stick, and rebuilds the view matrix.
 * Jump_Update is a separate per-frame call that counts down reload_time and lifts the camera while
 * a jump is running. Many public fields are not touched by these methods and only carry state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Frag_Your_Friends
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Camera : Microsoft.Xna.Framework.GameComponent
    {
        public    bool has_power=false;
        public    int fire_spot;
        public    int[] power;
        public    int power_time;
        public    int laser;
        public    int engine;
        public    int life;
        public    int death_time;
        public    bool play_death_sound = false;
        public    string killed_by;
        public    int player_model = 0;
        public    int player_skin = 0;
        public    bool death_particles = false;
        public Vector3 old_position;
        public bool uppress;
        public bool downpress;
        public bool apress;
        public bool bpress;
        public bool ypress;
        public bool xpress;
        public bool startpress;
        public bool inverted = false;
        public int points = 0;

        public GamePadState current;
        public GamePadState previous;
        public Gamer g;

        public Viewport viewport;
        public PlayerIndex which;
        public Texture2D picture;

        /// <summary>
        /// Rebuilt from the position and the two angles on each Update. Only this class can set it.
        /// </summary>
        public Matrix view { get; protected set; }
        public Matrix projection;
        public Matrix projection_skybox;
        public Vector3 cameraPosition;
        public Vector3 cameraDirection;
        public Vector3 cameraUp;
        /// <summary>
        /// Pitch and yaw in radians, applied as RotationX(updownRot) and then
        /// RotationY(leftrightRot). Both start at 0, which points the view down -Z.
        /// </summary>
        public float updownRot;
        public float leftrightRot;
        public bool active = false;



        public bool falling = true;
        // in frames (60 per second)
        public int jumping = 0;
        public int jump_max = 20;              // This is how many frames the jump is
        /// <summary>
        /// Counts down by one per Jump_Update call and stops at 0. Nothing in this class sets it.
        /// </summary>
        public int reload_time = 0;
        public int reload_max = 8;

        // Constraints
        public bool can_move_forward = true;
        public bool can_move_back = true;
        public bool can_move_left = true;
        public bool can_move_right = true;

        /// <summary>
        /// Radians turned per call at full left-stick deflection.
        /// </summary>
        public float rotationSpeed = 0.025f;

        /// <summary>
        /// Base step passed to AddToCameraPosition, which multiplies it by movement_speed. Forward
        /// motion is 0.025 × 2.5 = 0.0625 units per Update, and right-stick moves are half that.
        /// </summary>
        public float sensibility = 0.025f;
        public float movement_speed = 2.5f;

        /// <summary>
        /// The target shapes only the initial view. updownRot and leftrightRot are not derived from
        /// it, so the first Update turns the view to face -Z from pos.
        /// </summary>
        public Camera(Game game, Vector3 pos, Vector3 target, Vector3 up, PlayerIndex p)
            : base(game)
        {
            fire_spot = 0;
            // Three counters, each starting at 3.
            power = new int[3];
            power[0] = 3;
            power[1] = 3;
            power[2] = 3;

            which = p;

            cameraPosition = pos;
            cameraDirection = target - pos;
            cameraDirection.Normalize();
            cameraUp = up;

            CreateLookAt();

                // 45-degree field of view at the 5:3 ratio of the full 800x480 screen. The far
                // plane at 70 limits world drawing, while the skybox projection lets geometry
                // drawn with it reach 200.
                projection = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f),
                    800 / 480f, 0.10f,70.0f);

                projection_skybox = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f),
                    800 / 480f, 0.10f, 200.0f);

        }

        /// <summary>
        /// Player number 0 is the full screen. Numbers 1 to 4 are the top-left, top-right,
        /// bottom-left and bottom-right quadrants, and 5 and 6 are the top and bottom halves. Any
        /// other number leaves viewport as it was.
        /// </summary>
        public void set_Viewport(int player_number)
        {
            if (player_number == 0)
            {
                viewport = new Viewport();
                viewport.X = 0;
                viewport.Y = 0;
                viewport.Width = 800;
                viewport.Height = 480;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 1)
            {
                viewport = new Viewport();
                viewport.X = 0;
                viewport.Y = 0;
                viewport.Width = 400;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 2)
            {
                viewport = new Viewport();
                viewport.X = 400;
                viewport.Y = 0;
                viewport.Width = 400;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 3)
            {
                viewport = new Viewport();
                viewport.X = 0;
                viewport.Y = 240;
                viewport.Width = 400;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 4)
            {
                viewport = new Viewport();
                viewport.X = 400;
                viewport.Y = 240;
                viewport.Width = 400;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 5)
            {
                viewport = new Viewport();
                viewport.X = 0;
                viewport.Y = 0;
                viewport.Width = 800;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }
            if (player_number == 6)
            {
                viewport = new Viewport();
                viewport.X = 0;
                viewport.Y = 240;
                viewport.Width = 800;
                viewport.Height = 240;
                viewport.MinDepth = 0;
                viewport.MaxDepth = 1;

            }

        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Rotates the forward (0,0,-1) and up vectors by the current angles, so the view follows
        /// leftrightRot and updownRot whatever cameraDirection held before. Afterwards
        /// cameraDirection holds the look-at point one unit in front of cameraPosition, not a
        /// direction.
        /// </summary>
        private void UpdateViewMatrix()
        {
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);

            Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
            Vector3 cameraOriginalUp = new Vector3(0, 1, 0);

            Vector3 cameraRotatedTarget = Vector3.Transform(cameraOriginalTarget, cameraRotation);
            cameraDirection = cameraPosition + cameraRotatedTarget;

            cameraUp = Vector3.Transform(cameraOriginalUp, cameraRotation);

            view = Matrix.CreateLookAt(cameraPosition, cameraDirection, cameraUp);

        }

        /// <summary>
        /// Returns where AddToCameraPosition would put the camera for the same vector, without
        /// moving it, so a caller can test the spot first.
        /// </summary>
        public Vector3 future_position(Vector3 vectorToAdd)
        {
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            return cameraPosition + movement_speed * rotatedVector;
        }
        /// <summary>
        /// Same prediction without the movement_speed scale: vectorToAdd is rotated and added as
        /// given.
        /// </summary>
        public Vector3 future_position_set(Vector3 vectorToAdd)
        {
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            return cameraPosition + rotatedVector;
        }
        /// <summary>
        /// Moves in camera space. The vector is rotated by pitch and yaw, so forward follows where
        /// the view points, including up or down.
        /// </summary>
        public void AddToCameraPosition(Vector3 vectorToAdd)
        {
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            cameraPosition += movement_speed * rotatedVector;
            UpdateViewMatrix();

        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // The pad is read on every call, even while inactive. Only rotation and motion depend
            // on active.
            GamePadState currentState = GamePad.GetState(which);
            float leftrightRotationThing = currentState.ThumbSticks.Left.X;
            // Stick Y is negated here and then subtracted below, so pushing the stick up raises
            // updownRot and tilts the view up. inverted reverses this.
            float updownRotationThing = -(currentState.ThumbSticks.Left.Y);
            if (inverted == true)
            {
                updownRotationThing *= -1;
            }

            if (active == true)
            {
                leftrightRot -= rotationSpeed * leftrightRotationThing;
                updownRot -= rotationSpeed * updownRotationThing;
                // Pitch stops at ±1.3 rad, short of straight up or down. Yaw is not wrapped and
                // can grow without bound.
                if ((updownRot < -1.3f))
                {
                    updownRot = -1.30f;
                }

                if ((updownRot > 1.3f))
                {
                    updownRot = 1.30f;
                }
            }
            // Refreshes the view after turning even while inactive, so an inactive camera still
            // follows angles or a position set from outside.
            UpdateViewMatrix();

            if (active == true)
            {
                // Constant forward motion on every active call, applied before any right-stick
                // steering.
                AddToCameraPosition(new Vector3(0, 0, -sensibility));
                // 0.24 is the stick dead zone. Each axis moves half the forward step, rotated with
                // the view, so up and sideways follow the camera's pitch and yaw.
                if (currentState.ThumbSticks.Right.Y > 0.24f)
                {
                    AddToCameraPosition(new Vector3(0, sensibility * 0.5f, 0));
                }
                if (currentState.ThumbSticks.Right.Y < -0.24f)
                {
                    AddToCameraPosition(new Vector3(0, -sensibility * 0.5f, 0));
                }
                if (currentState.ThumbSticks.Right.X > 0.24f)
                {
                    AddToCameraPosition(new Vector3(sensibility * 0.5f, 0, 0));
                }
                if (currentState.ThumbSticks.Right.X < -0.24f)
                {
                    AddToCameraPosition(new Vector3(-sensibility * 0.5f, 0, 0));
                }
            }
            UpdateViewMatrix();

            base.Update(gameTime);
        }

        /// <summary>
        /// Reads cameraDirection as a direction added to the position. Only the constructor calls
        /// it, when cameraDirection holds the normalized direction toward the target.
        /// </summary>
        private void CreateLookAt()
        {
            view = Matrix.CreateLookAt(cameraPosition,
                cameraPosition + cameraDirection, cameraUp);
        }

        /// <summary>
        /// Update does not call this method, and it does nothing while the camera is inactive.
        /// </summary>
        public void Jump_Update()
        {
           
            if(active == true) 
            {
                if (reload_time > 0)
                {
                    reload_time--;
                }

                // falling is true whenever no jump is counting down.
                if (jumping == 0)
                {
                    falling = true;
                }
                else
                {
                    jumping--;
                    falling = false;
                    // Trace from jumping = 20 (jump_max): the first 4 calls (19 to 16) add 0.20,
                    // and the next 15 (15 to 1) add 0.11. That is a rise of 0.8 + 1.65 = 2.45
                    // units over 19 calls. The 20th call reaches 0, adds nothing and sets falling.
                    if (jumping > 15)
                    {
                        cameraPosition.Y += 0.20f;
                    }
                    else if (jumping > 10)
                    {
                        cameraPosition.Y += 0.11f;
                    }
                    else if (jumping > 5)
                    {
                        cameraPosition.Y += 0.11f;
                    }
                    else if (jumping > 0)
                    {
                        cameraPosition.Y += 0.11f;
                    }

                    if (jumping == 0)
                    {
                        falling = true;
                    }
                }

            }
        }

    }
}
