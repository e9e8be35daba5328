/*
 * Moves, fires and draws a rotating gun model that follows jiki_pos. Each frame move() eases the
 * gun's scale, tilt and offset toward a selected pose or a stowed pose. While the low input bit is
 * held it spins up gat_roll_speed, and once the speed passes 20 it requests shots and effects from
 * the components it owns. The spin angle, heat and timers are fields shared between move() and
 * draw_ramber_EX, which turns the later mesh parts by gat_roll. The constructor adds three child
 * components to the game, and Dispose releases them before the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class GUN_13 : GUN_BASE
    {
        /// <summary>
        /// JIKI_MAX sizes scale_def and is passed to the base together with MOD_MAX.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        private All_effect all_e;                   // エフェクト

        private jiki_gun_13_shot_01 shot01;

        /// <summary>
        /// Rest scale captured in the constructor; move() eases scale toward 1.5 times this value
        /// when selected and 1 times it otherwise.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        private float shot_timer = 0;

        /// <summary>
        /// Spin angle in degrees; it is added to the rotation of mesh parts after the second part
        /// of each mesh and wrapped above 180 by subtracting 360.
        /// </summary>
        private float gat_roll;
        private float gat_roll_speed;

        /// <summary>
        /// Rises by 1 per firing frame and falls by 1 per released frame, clamped to 0..over_heat;
        /// while not selected it decays by 1.5% per frame instead.
        /// </summary>
        private float heat = 0;
        /// <summary>
        /// move() sets this to 240 at the start of every call, so the 0 from the constructor never
        /// limits heat.
        /// </summary>
        private float over_heat = 0;

        /// <summary>
        /// Set while the input is released and cleared on the first pressed frame.
        /// </summary>
        bool charge_se_flg = false;

        jiki_gun_13_effect_01 wave_ef;
        jiki_gun_13_effect_02 ring_ef;

        /// <summary>
        /// Builds one gun slot at rest and creates the shot and effect components that move()
        /// drives.
        /// </summary>
        public GUN_13(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_13";

            // jiki初期値
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;

                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                // The starting scale of 2 is copied into scale_def so that the easing in move()
                // returns to this size.
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;

                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            gat_roll = 0;
            gat_roll_speed = 0;

            over_heat = 0;
            heat = 0;

            charge_se_flg = false;

            // Children are added to Game.Components so the framework updates and draws them; this
            // class only feeds them through set_obj.
            shot01 = new jiki_gun_13_shot_01(game, E, AL, Random_Seed);
            this.Game.Components.Add(shot01);

            wave_ef = new jiki_gun_13_effect_01(game, E,Random_Seed);
            this.Game.Components.Add(wave_ef);

            ring_ef = new jiki_gun_13_effect_02(game, E, AL, Random_Seed);
            this.Game.Components.Add(ring_ef);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        /// <summary>
        /// Releases the three child components created in the constructor before the base class
        /// disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();

            wave_ef.Dispose();
            ring_ef.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once per update; the selected and released branches below only act while
        /// all_e.get_jiki_flg() is true, but timer and pos change every call.
        /// </summary>
        protected override void move()
        {
            over_heat = 240;

            //動かす
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg()) // 出てる状態なら
                {
                    if (selected_flg) // 選択状態
                    {
                        // select_timer rises by 10 per frame, so it goes from 0 to its cap of 100
                        // in 10 frames.
                        select_timer += 10;
                        if (select_timer > 100) { select_timer = 100; }

                        // Bit 0 of key log entry 0 selects the firing branch.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            // Muzzle offset of 6 units turned by the facing angle; for example, at
                            // jiki_roll.Z = 90 degrees, (0,6,0) becomes about (-6,0,0).
                            Vector3 gun_box_pos = new Vector3(0, 6, 0);
                            gun_box_pos = Vector3.Transform(gun_box_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                            if (charge_se_flg)
                            {
                                charge_se_flg = false;
                            }

                            // Spin-up grows with speed: at 20 it adds 0.5 + 0.2 = 0.7. It can pass
                            // 120 by less than one step, for example 119.9 + 1.699 = 121.6, and
                            // the next frame sets it back to 120.
                            if (gat_roll_speed < 120)
                            {
                                gat_roll_speed += 0.5f + gat_roll_speed * 0.01f;
                            }
                            else
                            {
                                gat_roll_speed = 120;
                            }


                            // Falls by 5 per firing frame and has a floor of 0.
                            action_timer -= 5;
                            if (action_timer < 0) { action_timer = 0; }
                            // Shots start only after spin speed passes 20; below that, only a glow
                            // effect in a different colour is spawned.
                            if (gat_roll_speed > 20)
                            {
                                heat++;
                                if (heat > over_heat)
                                {
                                    heat = over_heat;
                                }

                                shot_timer++;
                                // Three shot requests per firing frame, all with the same origin
                                // and facing.
                                for (int j = 0; j < 3; j++)
                                {
                                    shot01.set_obj(pos[i] + gun_box_pos, jiki_roll, 2, 4);
                                }

                                all_e.bom_ef.set_obj_4(pos[i] + gun_box_pos + Vector3.Zero, 1, 30, 4, -0.15f, Vector3.Zero, new Vector4(1.2f, 0.25f, 0.6f, 0.5f));

                                // A debris chip at speed 0.65, aimed opposite the facing plus
                                // rnd.Next(-60, 60), which is -60 to 59 degrees.
                                Vector3 chip_v = new Vector3(0, 0.65f, 0);
                                chip_v = Vector3.Transform(chip_v, Matrix.CreateRotationZ(MathHelper.ToRadians((jiki_roll.Z - 180) + (rnd.Next(-60, 60)))));
                                all_e.bom_ef.set_obj_4(pos[i] + gun_box_pos + Vector3.Zero, 1, 20, 3, -0.05f, chip_v, new Vector4(1.2f, 0.25f, 0.6f, 1f));

                                // timer[i] increases on every move() call, so a ring effect
                                // appears on every fifth firing frame.
                                if (timer[i] % 5 == 0)
                                {
                                    ring_ef.set_obj(pos[i] + gun_box_pos, 30
                                        , Vector3.Zero
                                        , jiki_roll + new Vector3(0,0,rnd.Next(-45,+45))
                                        , new Vector3(rnd.Next(-5, 6), rnd.Next(-2, 3), 0)
                                        , 3.5f, -0.1f
                                        , new Vector4(1f, 0.1f, 0.25f, 1));
                                }

                            }
                            else
                            {
                                all_e.bom_ef.set_obj_4(pos[i] + gun_box_pos + Vector3.Zero, 1, 30, 4, -0.15f, Vector3.Zero, new Vector4(1f, 0.4f, 0.8f, 0.5f));
                            }
                        }
                        else
                        {
                            // On release, spin speed loses 10% per frame, action_timer rises by 2
                            // up to 100, and heat cools by 1 with a floor of 0.
                            gat_roll_speed *= 0.9f;

                            action_timer += 2;
                            if (action_timer > 100) { action_timer = 100; }

                            shot_timer = 0;


                            charge_se_flg = true;
                            heat--;

                            if (heat < 0)
                            {
                                heat = 0;
                            }
                        }


                        // Eases scale toward the target t with x = (x - t) * 0.8 + t; going from 2
                        // toward 3, one frame gives 2.2 and the next gives 2.36.
                        scale[i] -= scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1.5f;

                        // The same easing with a target of zero, so each frame the roll shrinks to
                        // 80%.
                        roll[i] -= new Vector3(0, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0, 0, 0);

                        // Wraps the angle; for example, 170 + 120 = 290 becomes -70.
                        gat_roll += gat_roll_speed;
                        if (gat_roll > 180)
                        {
                            gat_roll -= 360;
                        }

                    }
                    else
                    {
                        // While not selected, select_timer falls by 2 per frame, taking 50 frames
                        // to go from 100 to 0.
                        select_timer -= 2;
                        if (select_timer < 0) { select_timer = 0; }

                        scale[i] -= scale_def[i] * 1;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1;

                        // Eases the tilt toward -160 degrees about X, which is the stowed pose.
                        roll[i] -= new Vector3(-160, 0, 0);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160, 0, 0);

                        // The spin angle eases back toward 0 and the spin speed loses 20% per
                        // frame.
                        gat_roll *= 0.95f;
                        gat_roll_speed *= 0.8f;

                        heat *= 0.985f;
                        
                    }
                }

                // At select_timer 100 the offset is (0,-0.5,0), and at 0 it is (0,-1,0), before it
                // is turned by jiki_roll.Z.
                Vector3 select_pos = new Vector3(0, 1, 0);
                select_pos *= ((select_timer - 100) / 100);
                select_pos.Y -= select_timer / 100 * 0.5f;
                select_pos = Vector3.Transform(select_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // The gun is placed at jiki_pos plus this offset on every frame, whatever
                // get_jiki_flg returns.
                pos[i] = jiki_pos + select_pos;
            }
        }

        /// <summary>
        /// Sums the damage reported by the shot component for the target P, H, D, then scales the
        /// sum by the X component of all_e.get_resist().
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ans = 0;

            ans += shot01.hit_check_damage_sord(P, H, D);
            ans *= all_e.get_resist().X;

            return ans;
        }

        /// <summary>
        /// Left empty; rendering goes through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Draws each mesh part of every slot whose flg is true, setting the vertex and index
        /// buffers by hand.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i] == true)
                {

                    foreach (ModelMesh me in mod[i].Meshes)
                    {
                        // n counts the parts within the current mesh and starts again at 0 for
                        // each mesh.
                        int n = 0;
                        foreach (ModelMeshPart mp in me.MeshParts)
                        {
                            // Uses pass 0 for parts whose EmissiveColor vector is longer than 1,
                            // and pass 1 for all others.
                            int cnt = 1;
                            if (mp.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                cnt = 0;
                            }
                            mp.Effect.Begin();
                            mp.Effect.CurrentTechnique.Passes[cnt].Begin();


                            // デバイスの頂点バッファとインデックスバッファを設定
                            GraphicsDevice.Vertices[0].SetSource(
                                me.VertexBuffer,
                                mp.StreamOffset,
                                mp.VertexStride
                            );
                            GraphicsDevice.VertexDeclaration = mp.VertexDeclaration;
                            GraphicsDevice.Indices = me.IndexBuffer;

                            // ワールド行列、ビュー行列、プロジェクション行列を設定する
                            mp.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mp.Effect.Parameters["View"].SetValue(eye.get_view());
                            mp.Effect.Parameters["alfa"].SetValue(1f);
                            Matrix m_Local = Matrix.Identity;
                            Matrix m_Local_roll = Matrix.Identity;
                            // XNA multiplies with row vectors, so the steps apply in this order:
                            // scale, spin, local roll, facing roll, then translation.
                            m_Local *= Matrix.CreateScale(scale[i]);
                            // Only the third and later parts of a mesh spin by gat_roll.
                            if (n > 1)
                            {
                                m_Local *= Matrix.CreateRotationY(MathHelper.ToRadians(gat_roll));
                            }
                            m_Local *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            m_Local *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            m_Local *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            {
                                m_Local *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                m_Local *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                m_Local *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                                // Inverted before translation, so it undoes only the scale and the
                                // rotations.
                                m_Local_roll = Matrix.Invert(m_Local);
                            }

                            m_Local *= Matrix.CreateTranslation(pos[i]);

                            mp.Effect.Parameters["World"].SetValue(m_Local);

                            set_effect_paramater_Lumber_i(mp,m_Local_roll);


                            // Parameters set after the pass has begun reach the GPU only after
                            // CommitChanges.
                            mp.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                mp.BaseVertex,
                                0,
                                mp.NumVertices,
                                mp.StartIndex,
                                mp.PrimitiveCount
                            );
                            mp.Effect.CurrentTechnique.Passes[cnt].End();
                            mp.Effect.End();

                            n++;
                        }
                    }

                }
            }

        }

    }
}
