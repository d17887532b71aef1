/*
 * Models a short-lived fragment that counts down its life on each Update and turns inactive once
 * life reaches 0. Type 0 also tips its pitch down and drifts forward, so it arcs downward; other
 * types only count down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Frag_Your_Friends
{
    internal class Debris
    {
        
        public Vector3 pos;        //x,y,z
        public float leftrightRot;   //can be 0 to 6.28 (360 degrees)
        public float updownRot;      //can be -1.57 to 1.57 (-90deg to 90deg)
        public bool active;        //is still being drawn?
        public int type;
        public int life;
        public int model_type;
        public int texture_type;

        public Debris( Vector3 npos, float lr, float ud, int ntype, int nlife, int model, int texture)
        {
            active = true;
            type = ntype;
            pos = npos;
            leftrightRot = lr;
            updownRot = ud;
            life = nlife;
            model_type = model;
            texture_type = texture;
        }

        public void Update()
        {
            
            // life is counted in Update calls, so a fragment created with life 1 goes inactive on
            // its first Update.
            life--;
            if ( type == 0)
            {
                // Pitch drops 0.03 per call until it passes -1.57. From level this takes 53 calls
                // and settles at about -1.59, just past straight down, while the fragment moves
                // 0.1 units per call along its heading.
                if (updownRot > -1.57f)
                {
                    updownRot -= 0.03f;
                }
                Matrix RotationMatrix = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
                Vector3 targetarrow = Vector3.Transform(new Vector3(0, 0, -1), RotationMatrix);
                pos += 0.1f * targetarrow;
                
            }



            if (life <= 0)
            {
                active = false;
            }
        }
    }
}
