/*
 * Makes a gun model that follows the player and fires bullets. Each frame, move eases the model's
 * scale and roll toward one target when the gun is selected and toward another when it is not.
 * While the gun is selected and bit 1 of the first key log is held, it fires a shot through its
 * own jiki_shot_01 pool every sixth frame. It then places the model relative to jiki_pos, using
 * select_timer to set how far away it sits. Draw does nothing, so rendering happens only when a
 * caller invokes draw_sub. hit_check sums the damage from the owned shot pool and scales it by the
 * resist X factor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DirectX = Microsoft.DirectX;
using DirectXInput = Microsoft.DirectX.DirectInput;

namespace jalvaNex
{
    class GUN_01 : GUN_BASE
    {
        /// <summary>
        /// Passed to the base as MAX, so the loops below handle a single gun object; scale_def is
        /// sized from it too.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;
        /// <summary>
        /// This pool belongs to the gun: it is registered with Game.Components in the constructor
        /// and disposed in Dispose.
        /// </summary>
        private jiki_shot_01 shot01;
        /// <summary>
        /// Counts the frames the fire key has been held. It is reset to 0 on release, so the first
        /// shot comes on the sixth held frame and the next ones come on frames 12, 18, and so on.
        /// </summary>
        private float shot_timer;
        /// <summary>
        /// Holds the rest scale of each object, so the easing in move can aim at a multiple of it
        /// no matter what scale currently holds.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];
        private All_effect all_e;
        public GUN_01(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            // Only slot 0 is filled, which matches MOD_MAX = 1.
            mod_name[0] = "MODEL/jiki/body/jiki_gun_01";
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2;
                // Saves the starting scale of 2 as the reference for later easing.
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }
            // The shot pool is added to the game's components so it updates and draws on its own,
            // apart from this gun.
            shot01 = new jiki_shot_01(game, E, AL, Random_Seed);
            Game.Components.Add(shot01);
            this.DrawOrder = 50;
            base.UpdateOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                // The selection, firing and easing only run while get_jiki_flg() is true; the
                // position update after this block runs every frame regardless.
                if (all_e.get_jiki_flg())
                {
                    if (selected_flg == true)
                    {
                        // select_timer climbs 10 per frame while selected, so it goes from 0 to
                        // 100 in ten frames. When deselected it drops 2 per frame, taking fifty
                        // frames to go back down.
                        select_timer += 10;
                        if (select_timer > 100) { select_timer = 100; }
                        // Tests bit 0 of key log 0 as the fire button.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            // action_timer falls 5 per frame while firing and rises 2 per frame
                            // otherwise, and is clamped to 0..100 in both directions.
                            action_timer -= 5;
                            if (action_timer < 0) { action_timer = 0; }
                            shot_timer = shot_timer + 1;
                            if (shot_timer % 6 == 0)
                            {
                                all_e.se.play_se_shot(2);
                                // Rotates the muzzle offset (0,5,0) by the player's Z roll in
                                // degrees; at a roll of 90 it becomes about (-5,0,0), so shots
                                // leave from the rotated nose.
                                Vector3 MP = new Vector3(0, 5, 0);
                                MP = Vector3.Transform(MP, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                shot01.set_obj(pos[i] + MP, jiki_roll);
                            }
                        }
                        else
                        {
                            action_timer += 2;
                            if (action_timer > 100) { action_timer = 100; }
                            shot_timer = 0;
                        }
                        // Exponential easing: s = (s - t) * 0.8 + t with t = 1.5 * scale_def. Each
                        // frame closes 20% of the gap, so a scale of 2 moves toward 3 as 2.2,
                        // 2.36, 2.49, and so on.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;
                        // Eases roll toward zero in the same way while selected.
                        roll[i] -= new Vector3(0, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);
                    }
                    else
                    {
                        select_timer -= 2;
                        if (select_timer < 0) { select_timer = 0; }
                        scale[i] -= scale_def[i] * 1f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1f;
                        // While deselected, roll eases toward an X angle of -160 degrees and scale
                        // eases back toward scale_def.
                        roll[i] -= new Vector3(-160, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0, 0);
                    }
                }
                // Offsets the gun one unit along the player's rotated -Y axis. The factor (100 -
                // select_timer) / 100 removes the offset when select_timer is 100 and gives the
                // full offset when it is 0.
                Vector3 MX = new Vector3(0, -1f, 0);
                MX = Vector3.Transform(MX, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                MX *= ((100 - select_timer) / 100);
                pos[i] = jiki_pos + MX;
            }
        }
        /// <summary>
        /// Only shot01's hits count here, and the D argument is forwarded unchanged. The summed
        /// damage is multiplied by the X component of get_resist().
        /// </summary>
        public override float hit_check(Vector3 P,Vector4 H,float D)
        {
            float x = 0;
            x += shot01.hit_check_damage(P, H, D);
            x *= all_e.get_resist().X;
            return x;
        }
        /// <summary>
        /// Left empty on purpose so the component loop draws nothing; the model is drawn through
        /// draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }
        /// <summary>
        /// Draws each active object mesh part by mesh part with the part's own effect, setting the
        /// camera and world parameters for every part.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // Uses pass 1 by default and switches to pass 0 when the part's
                            // EmissiveColor vector is longer than 1.
                            int TG = 1;
                            if(part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length()>1){TG = 0;}
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[TG].Begin();
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer,
                                part.StreamOffset, part.VertexStride);
                            GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f);
                            // Builds the world matrix as scale, then the object's own X/Y/Z roll,
                            // then the player's X/Y/Z roll, all in degrees, with translation last.
                            Matrix mWorld = Matrix.Identity;
                            Matrix mWorld2 = Matrix.Identity;
                            {
                                mWorld *= Matrix.CreateScale(scale[i]);
                                mWorld *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                mWorld *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                mWorld *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                                mWorld *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                mWorld *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                mWorld *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                                // mWorld2 is the inverse of the rotation-and-scale matrix, taken
                                // before translation is added, and is passed on to
                                // set_effect_paramater_Lumber_i.
                                mWorld2 = Matrix.Invert(mWorld);
                                mWorld *= Matrix.CreateTranslation(pos[i]);
                            }
                            part.Effect.Parameters["World"].SetValue(mWorld);
                            set_effect_paramater_Lumber_i(part, mWorld2);
                            // Parameters set after a pass has begun have to be committed before
                            // drawing, or the draw would use stale values.
                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList, part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            // Ends the pass and then the effect, the reverse of the order in which
                            // they were begun.
                            part.Effect.CurrentTechnique.Passes[TG].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }
    }
}
