/*
 * Models one spinning enemy bullet. set_obj loads its state, and each update call moves it speed
 * units along its heading and then turns that heading.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class A03_shot_03_obj
    {
        public float speed = 0;
        public Vector3 pos = Vector3.Zero;

        public float roll_z = 0;
        public float alfa = 1;
        public int index = 0;

        public Vector2 move_roll = Vector2.Zero;

        public void set_obj(float S, Vector3 P,float R, Vector2 M, float A)
        {
            speed = S;
            pos = P;
            roll_z = R;
            move_roll = M;
            alfa = A;
        }

        public void update()
        {
            Vector3 m = new Vector3(0, -1, 0);
            // The heading is in degrees. At roll_z 0 the step is (0, -speed, 0), and at 90 it is
            // (speed, 0, 0).
            m = Vector3.Transform(m, Matrix.CreateRotationZ(MathHelper.ToRadians(roll_z)));
            pos += m * speed;

            // Turning 15 degrees per call after the move curls the path into a loop of 24 steps.
            // The modulo keeps a non-negative roll_z below 360.
            roll_z += 15;
            roll_z %= 360;
        }
    }
}
