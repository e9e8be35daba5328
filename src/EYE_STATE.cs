/*
 * Holds a camera for a top-down view along negative Z, builds its view and projection matrices,
 * and keeps the static Sandbox box sized to what that camera sees. Callers pick a destination with
 * move_eye, move_eye_def or move_eye_add, and each shake_update call eases eye_pos toward it and
 * plays any shake started by set_shake. set_view is the one place that writes view and Sandbox, so
 * every path that changes eye_pos or shake_pos ends by calling it. Render code reads the results
 * through get_view and get_projection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex    {
    public class EYE_STATE
    {
        private GraphicsDeviceManager graphics;


        protected Microsoft.Xna.Framework.Matrix projection = Matrix.Identity;
        protected Microsoft.Xna.Framework.Matrix view = Matrix.Identity;
        protected Vector3 eye_pos;
        protected Vector3 eye_pos_def;

        /// <summary>
        /// Destination that shake_update eases eye_pos toward; target_eye_K is the share of the
        /// remaining gap kept each call, so 1 never moves and smaller values arrive faster.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_K;

        private float shake_timer;
        private bool shake_flg;
        private Vector3 shake_pos = Vector3.Zero;
        private Vector3 shake_power = Vector3.Zero;
        private Vector3 shake_attenuation = Vector3.Zero;

        private System.Random rnd;


        public EYE_STATE(GraphicsDeviceManager GRF)
        {
            // Fixed seed 0 gives the same sequence of shake directions on every run, and re_set
            // reseeds it so a restart repeats that sequence.
            rnd = new System.Random(0);
            graphics = GRF;

            eye_pos = new Vector3(0f, 0f, 55f);
            eye_pos_def = eye_pos;
            target_eye_pos = eye_pos;
            target_eye_K = 1f;
            set_view_projection_def();

            // Sandbox half-height is 0.45 of the eye height: at Z = 55, B = 49.5, so Y spans
            // ±24.75 and X spans ±24.75 times the aspect ratio, about ±44 at 16:9.
            float A = graphics.GraphicsDevice.Viewport.AspectRatio;
            float B = eye_pos.Z - (eye_pos.Z * .1f);
            Sandbox.Min.X = (B * -0.5f) * A;
            Sandbox.Min.Y = (B * -0.5f);
            Sandbox.Max.X = (B *  0.5f) * A;
            Sandbox.Max.Y = (B *  0.5f);
        }
        public void re_set()
        {
            rnd = new Random(0);
            eye_pos = eye_pos_def;
            target_eye_pos = eye_pos;
            target_eye_K = 1f;
            shake_pos = Vector3.Zero;
            shake_power = Vector3.Zero;
            shake_attenuation = Vector3.Zero;
            shake_timer = 0f;
            shake_flg = false;

            set_view_projection_def();

            float A = graphics.GraphicsDevice.Viewport.AspectRatio;
            float B = eye_pos.Z - (eye_pos.Z * .1f);
            Sandbox.Min.X = (B * -0.5f) * A;
            Sandbox.Min.Y = (B * -0.5f);
            Sandbox.Max.X = (B *  0.5f) * A;
            Sandbox.Max.Y = (B *  0.5f);
        }
        public void set_view_projection_def()
        {
            set_view();
            // 45-degree vertical field of view, near plane 0.1 and far plane 600, with the aspect
            // ratio taken from the current viewport size.
            projection = Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f),
                    graphics.GraphicsDevice.Viewport.Width /
                    (float)graphics.GraphicsDevice.Viewport.Height,
                    0.1f, 600.0f);
        }
        public void set_view()
        {

            // Eye and look-at point share X and Y and get the same shake offset, so the camera
            // stays pointed straight down negative Z and a shake moves the whole picture without
            // tilting it.
            view = Matrix.CreateLookAt(eye_pos + shake_pos, new Vector3(eye_pos.X, eye_pos.Y, 0f) + shake_pos, new Vector3(0f, 1f, 0f));

            float A = graphics.GraphicsDevice.Viewport.AspectRatio;
            float B = eye_pos.Z - (eye_pos.Z * .1f);
            Sandbox.Min.X = (B * -0.5f) * A;
            Sandbox.Min.Y = (B * -0.5f);
            Sandbox.Max.X = (B * 0.5f) * A;
            Sandbox.Max.Y = (B * 0.5f);
        }

        /// <summary>
        /// Static, so every EYE_STATE shares one box, rewritten by whichever instance last ran
        /// set_view.
        /// </summary>
        public static BoundingBox Sandbox = new BoundingBox();

        /// <summary>
        /// Returns a world-space edge of the visible area: 0 right, 1 left, 2 top, 3 bottom, each
        /// scaled by k and shifted by the eye's X or Y; any other i gives 100. With eye X = 10,
        /// Max.X = 44 and k = 0.5, index 0 gives 32.
        /// </summary>
        public float get_sand_box(int i, float k = 1f)
        {
            if (i == 0){
                return (Sandbox.Max.X * k) + eye_pos.X;
            }
            else if (i == 1){
                 return (Sandbox.Min.X * k) + eye_pos.X;
            } 
            else if (i == 2){
                return (Sandbox.Max.Y * k) + eye_pos.Y;
            }
            else if (i == 3){
                 return (Sandbox.Min.Y * k) + eye_pos.Y;
            }
            return 100;
        }
        public void set_shake(float F, float K)
        {
            // Only a request stronger than the current shake power starts a new shake, so a weak
            // hit during a strong shake does not cut it short.
            if (shake_power.Length() < F) 
            {
                shake_timer = 0;
                int k = 2;
                int z = -1;
                // Next(-1, 2) yields -1, 0 or 1 per axis. The nudge is added to the old direction,
                // then normalized and scaled to F. If the sum cancels to zero, the direction falls
                // back to +X.
                shake_power += new Vector3(rnd.Next(z, k), rnd.Next(z, k), 0f);
                if (shake_power.Length() != 0){
                    shake_power.Normalize();
                    shake_power *= F;
                }
                else{
                    shake_power = new Vector3(1f, 0f, 0f);
                    shake_power *= F;
                }
                shake_attenuation = Vector3.One * K;
                shake_flg = true;
            }

        }
        public void shake_update()
        {
            if (shake_flg)
            {
                // 20 degrees per call gives one cosine cycle every 18 calls while power shrinks by
                // the attenuation factor each call; with F = 0.5 and K = 0.8 the amplitude is
                // about 0.054 after 10 calls.
                shake_timer += 20;
                if (shake_timer >= 360){
                    shake_timer = 0;
                }
                shake_pos = shake_power * (float)Math.Cos(MathHelper.ToRadians(shake_timer));
                shake_power *= shake_attenuation;
                // The flag clears only when the computed offset has a length of exactly zero.
                if (shake_pos.Length() == 0)
                {
                    shake_flg = false;
                }
                set_view();
            }
            // Sets eye_pos to target + (eye_pos - target) * K: a gap of 10 with K = 0.9 becomes 9,
            // then 8.1, and the eye snaps onto the target once the gap is under 0.1.
            if (eye_pos != target_eye_pos)
            {
                eye_pos -= target_eye_pos;
                eye_pos *= target_eye_K;
                eye_pos += target_eye_pos;
                set_view();
                if ((eye_pos - target_eye_pos).Length() < 0.1f){
                    eye_pos = target_eye_pos;
                }
            }
        }
        public void move_eye(Vector3 P, float k)
        {
            target_eye_pos = P;
            target_eye_K = k;
            // eye_pos is unchanged here; the move itself happens over later shake_update calls.
            set_view();
        }
        public void move_eye_def(float k)
        {
            target_eye_pos = eye_pos_def;
            target_eye_K = k;
            set_view();
        }
        public Vector3 get_eye_dif()
        {
            return eye_pos - eye_pos_def;
        }
        public void move_eye_add(Vector3 P, float k)
        {
            target_eye_pos = eye_pos_def + P;
            target_eye_K = k;
            set_view();
        }
        /// <summary>
        /// X and Y jump to the default at once while Z keeps easing toward the default at rate K.
        /// </summary>
        public void rapid_def_eye_pos(float K)
        {
            eye_pos.X = eye_pos_def.X;
            eye_pos.Y = eye_pos_def.Y;
            target_eye_pos = eye_pos_def;
            target_eye_K = K;
            set_view();
        }
        /// <summary>
        /// Zoom ratio against the default height: 1 at the start, 2 if Z has moved from 55 to 110.
        /// </summary>
        public float get_eye_space()
        {
            return eye_pos.Z / eye_pos_def.Z;
        }
        public Vector3 get_eye_pos()
        {
            return eye_pos;
        }
        /// <summary>
        /// Keeps only the eye height, dropping X and Y, then adds the shake offset.
        /// </summary>
        public Vector3 get_eye_pos_shake()
        {
            Vector3 eye_k = eye_pos;
            eye_k.X = 0f;
            eye_k.Y = 0f;
            return eye_k + shake_pos;
        }
        public Vector3 get_eye_pos_def_shake()
        {
            return eye_pos_def + shake_pos;
        }
        public Vector3 get_eye_pos_def()
        {
            return eye_pos_def;
        }
        public Matrix get_projection()
        {
            return projection;
        }
        public Matrix get_view()
        {
            return view;
        }
        public Vector3 get_def_pos()
        {
            return eye_pos_def;
        }
        public Vector3 get_target_eye_pos()
        {
            return target_eye_pos;
        }
    }
}
