/*
 * Drives an enemy bot toward a player position passed in each frame, with one of two behaviours
 * picked by type. Type 0 stays in place and turns: every 120 calls it samples the player position
 * and works out a yaw and pitch goal. It eases toward that goal for about half the cycle and holds
 * its aim for the rest. Type 1 re-aims on every call, turns more slowly, and always flies forward
 * along its heading at 0.1 units per call. Headings use the same RotationX-then-RotationY order as
 * Camera and Bullet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System;

namespace Frag_Your_Friends
{
    internal class Bot
    {
        public int type;
        public Vector3 pos;        //x,y,z
        public float life;
        public float leftrightRot;   //can be 0 to 6.28 (360 degrees)
        public float updownRot;      //can be -1.57 to 1.57 (-90deg to 90deg)
        public bool active;       
        public int dead_timer;

        /// <summary>
        /// Countdown in Update calls. A new bot starts at 0, so type 0 re-aims on its first Update.
        /// </summary>
        public int decision;             //every x frames change desicion
        public Vector3 target;
        /// <summary>
        /// Yaw and pitch goals, in radians, that leftrightRot and updownRot are stepped toward.
        /// </summary>
        public float target_angle1;
        public float target_angle2;
        public int mod;
        public int skin;

        public Bot(int ntype, Vector3 npos, float lr, float ud, float lif, int nmod, int nskin)
        {
            decision = 0;
            type = ntype;
            active = true;
            pos = npos;
            leftrightRot = lr;
            updownRot = ud;
            life = lif;
            dead_timer = 0;
            mod = nmod;
            skin = nskin;
        }

        /// <summary>
        /// player is the world position to aim at. All turning and movement happen in fixed steps
        /// per call.
        /// </summary>
        public void Update(Vector3 player)
        {
            if (type == 0)
            {
                if (leftrightRot >= 6.28f)//if goes to full left or right loop it over
                {
                    leftrightRot = 0;
                }
                if (leftrightRot <= -6.28f)
                {
                    leftrightRot = 0;
                }
                if (updownRot > 1.57f)//clamp looking up or down
                {
                    updownRot = 1.57f;
                }
                if (updownRot < -1.57f)
                {
                    updownRot = -1.57f;
                }
                target_angle1 = leftrightRot + MathHelper.WrapAngle(target_angle1 - leftrightRot);//turn the short way, and stay on aim when the heading loops over
                
                // Cycle for type 0: decision is reset to 120. Calls with decision 119 down to 61
                // turn (59 steps, at most 1.18 rad of yaw). Calls with 60 down to 1 hold the aim.
                decision--;
                if (decision <= 0)
                {
                    decision = 120;
                    target = player;
                    Vector2 direction = new Vector2(target.X, target.Z);
                    // Yaw comes from the offset on the ground plane. Example: bot at the origin
                    // and player at (10, 0, 0) gives Atan2(0, 10) = 0, so target_angle1 = -1.57.
                    // With that yaw, the rotated (0,0,-1) points along +X, straight at the player.
                    double angleToDirection = Math.Atan2(direction.Y - pos.Z, direction.X - pos.X);
                    target_angle1 = -(float)(angleToDirection) -1.57f;
                    // Pitch is Atan2 of the height difference over the horizontal distance. The
                    // reused direction vector holds (distance, target height).
                    float distance = Vector2.Distance( new Vector2(pos.X,pos.Z),direction);
                    direction = new Vector2( distance, target.Y);
                    angleToDirection = Math.Atan2( direction.Y-pos.Y, direction.X);
                    target_angle2 = (float)angleToDirection ;
                }
                else if (decision > 60)
                {
                    // Each step size also works as a dead band. Within one step of the goal the
                    // angle is left alone, so it does not flip back and forth around the target.
                    if (target_angle1 > leftrightRot + 0.02f)
                    {
                        leftrightRot += 0.02f;
                    }
                    if (target_angle1 < leftrightRot - 0.02f)
                    {
                        leftrightRot -= 0.02f;
                    }
                    if (target_angle2 > updownRot + 0.03f)
                    {
                        updownRot += 0.03f;
                    }
                    if (target_angle2 < updownRot - 0.03f)
                    {
                        updownRot -= 0.03f;
                    }

                }

            }
            // Type 1 has no wrap of yaw or clamp of pitch. Its angles move only by stepping toward
            // goals that are recomputed on every call.
            if (type == 1)
            {
                decision -- ;
                if (decision <= 0)
                {
                    decision = 80;
                }
                    target = player;
                    Vector2 direction = new Vector2(target.X, target.Z);
                    double angleToDirection = Math.Atan2(direction.Y - pos.Z, direction.X - pos.X);
                    // There is no 1.57 shift here; the movement rotation below applies it instead.
                    // In the example above this gives a goal of 0, and 0 - 1.57 again heads along
                    // +X.
                    target_angle1 = -(float)(angleToDirection);
                    float distance = Vector2.Distance(new Vector2(pos.X, pos.Z), direction);
                    direction = new Vector2(distance, target.Y);
                    angleToDirection = Math.Atan2(direction.Y - pos.Y, direction.X);
                    target_angle2 = (float)angleToDirection;
                      
                    target_angle1 = leftrightRot + MathHelper.WrapAngle(target_angle1 - leftrightRot);//turn the short way
                    // Steps are smaller than type 0 (0.005 yaw and 0.01 pitch per call), so the
                    // bot arcs toward a moving player instead of snapping onto it.
                    if (target_angle1 > leftrightRot + 0.005f)
                    {
                        leftrightRot += 0.005f;
                    }
                    if (target_angle1 < leftrightRot - 0.005f)
                    {
                        leftrightRot -= 0.005f;
                    }
                    if (target_angle2 > updownRot + 0.01f)
                    {
                        updownRot += 0.01f;
                    }
                    if (target_angle2 < updownRot - 0.01f)
                    {
                        updownRot -= 0.01f;
                    }


                    // Moves 0.1 units per call along the current heading, not straight at the
                    // player, even while the turn has not yet caught up.
                    Matrix RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY((leftrightRot - 1.57f));
                    Vector3 targetarrow = Vector3.Transform(new Vector3(0, 0, -1), RotationMatrix);
                    pos += 0.1f * targetarrow;

            }
        }

        
    }
}
