/*
 * Models a projectile that spawns ahead of its shooter and travels in a straight line. The
 * constructor picks damage by type and pushes the start point out along a rotated offset, so types
 * 1 to 6 appear beside, above or below the centre line. Update then moves the bullet 1.5 units per
 * call along the facing given by leftrightRot and updownRot, using the same rotation as the Camera
 * view. It clears active once the bullet climbs above a height of 30.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Frag_Your_Friends
{
    internal class Bullet
    {
        public int damage;
        public string owner;
        public Vector3 pos;        //x,y,z
        public float leftrightRot;   //can be 0 to 6.28 (360 degrees)
        public float updownRot;      //can be -1.57 to 1.57 (-90deg to 90deg)
        public bool active;        //is still being drawn?
        public int type;

        /// <summary>
        /// Type selects the spawn offset and the damage: type 0 does 5, types 1 and 2 do 7, and
        /// types 3 to 6 do 10. Any other type leaves damage at 0 and pos exactly where it was
        /// given.
        /// </summary>
        public Bullet(string game_tag_owner, int ntype, Vector3 npos, float lr, float ud)
        {
            active = true;
            owner = game_tag_owner;
            pos = npos;
            leftrightRot = lr;
            updownRot = ud;
            type = ntype;
            Matrix RotationMatrix;
            Vector3 targetarrow;
            //--------------TYPE 0 BUILD--------------
            if (type == 0)
            {
               
                damage = 5;
                // Spawn example with both angles at 0: (0, -0.25, -1) times 2 moves the start by
                // (0, -0.5, -2), which is two units ahead and half a unit low.
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                targetarrow = Vector3.Transform(new Vector3(0, -0.25f, -1), RotationMatrix);
                pos += 2.0f * targetarrow;
               


            }
            if (type == 1)
            {
               
                damage = 7;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                // Types 1 and 2 mirror each other on X. With no rotation they start one unit left
                // or right of centre, two units ahead.
                targetarrow = Vector3.Transform(new Vector3(-0.5f, 0, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
            if (type == 2)
            {
                

                damage = 7;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                targetarrow = Vector3.Transform(new Vector3(0.5f, 0, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
            if (type == 3)
            {
                

                damage = 10;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                // Types 3 to 6 combine the side offset with a vertical one, placing the start at
                // the four diagonal corners around the centre line.
                targetarrow = Vector3.Transform(new Vector3(-0.5f, -0.25f, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
            if (type == 4)
            {
                

                damage = 10;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                targetarrow = Vector3.Transform(new Vector3(0.5f, -0.25f, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
            if (type == 5)
            {
                

                damage = 10;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                targetarrow = Vector3.Transform(new Vector3(0.5f, 0.25f, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
            if (type == 6)
            {
                

                damage = 10;
                RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                targetarrow = Vector3.Transform(new Vector3(-0.5f, 0.25f, -1), RotationMatrix);
                pos += 2.0f * targetarrow;

            }
        }

        public void Update()
        {
            Matrix RotationMatrix;
            Vector3 targetarrow;
            // Every type below 7 moves, negative values included. Type 7 and above stay where they
            // spawned.
            if (type < 7)
            {
            RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            targetarrow = Vector3.Transform(new Vector3(0, 0, -1), RotationMatrix);
            pos += 1.5f*targetarrow;
            }
            
            // Update clears active only when the bullet is above this height. A bullet that never
            // climbs past 30 stays active as far as this class is concerned.
            if (pos.Y > 30.0f)
            {
                active = false;
            }
            
        }

    }
}
