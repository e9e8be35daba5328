/*
 * Drives one gun attachment that follows jiki_pos and jiki_roll. Each update, move() eases the
 * gun's scale and tilt toward a selected pose or a stowed pose. While bit 0 of key log entry 0 is
 * set, it spawns shots into a separate shot component. It also places the model relative to
 * jiki_pos. Collision with the shots is delegated to that component, and the result is scaled by
 * the resist X factor. Draw does nothing, so the model is rendered only through draw_sub, which
 * sets up the effect for each mesh part and issues the indexed draw itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class GUN_04 : GUN_BASE
    {

        /// <summary>
        /// Both counts go to the GUN_BASE constructor. scale_def below is sized from JIKI_MAX while
        /// the loops run to MAX, so MAX must not exceed JIKI_MAX.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        All_effect all_e;

        jiki_gun_04_shot shot01;

        /// <summary>
        /// Counts the frames the fire input has been held and resets to 0 on release. Because a
        /// shot fires on every fourth count, the first shot of a new press comes on its fourth held
        /// frame.
        /// </summary>
        float shot_timer = 0f;

        /// <summary>
        /// Rest scale per slot, captured in the constructor. move() eases scale toward 1.5 times
        /// this value when selected and toward 1 times it otherwise.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];


        public GUN_04(Game game,EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game,E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            this.all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_04";

            for (int i = 0; i < MAX; i++)
            {

                this.HP[i] = 100f;
                this.pos[i] = Vector3.Zero;
                this.roll[i] = Vector3.Zero;
                // Rest size is 2 on every axis. scale_def keeps this value so the easing in move()
                // always has a fixed target.
                this.scale[i] = Vector3.One * 2f;
                this.scale_def[i] = this.scale[i];

                this.timer[i] = 0;
                this.dead_timer[i] = 0;

                this.flg[i] = false;

                this.hit_size[i] = new Vector4(0.5f, 0f, 0f, 1.0f);
            }

            // The shots live in their own registered game component. This class only feeds it
            // through set_obj and queries it in hit_check.
            shot01 = new jiki_gun_04_shot(game,E,AL,Random_Seed);
            game.Components.Add(shot01);

            // XNA processes components with lower UpdateOrder and DrawOrder values first.
            DrawOrder = 50;
            UpdateOrder = 20;

        }

        protected override void Dispose(bool disposing)
        {

            // The shot component this gun created is disposed before the base cleanup runs.
            shot01.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs once per update for each slot. Pose and firing change only while get_jiki_flg() is
        /// true, but the position is recomputed on every call, so the gun keeps following jiki_pos.
        /// </summary>
        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg() == true)
                {
                   
                    if (selected_flg == true)
                    {

                        // Selection fades in at 10 per frame, so select_timer goes from 0 to 100
                        // in ten frames. It fades out at only 2 per frame in the else branch,
                        // taking fifty frames.
                        select_timer += 10f;

                        if (select_timer > 100)
                        {
                            select_timer = 100f;
                        }

                        // Bit 0 of key log entry 0 is the fire input. While it is set,
                        // action_timer drains by 5 down to 0; after release it refills by 2 up to
                        // 100.
                        if ((all_e.key.get_key_log(0) & 0x01) == 1)
                        {
                            action_timer -= 5f;

                            if (action_timer < 0f)
                            {
                                action_timer = 0f;
                            }

                            shot_timer++;

                            // Fires when shot_timer reaches 4, 8, 12 and so on, that is, every
                            // fourth held frame.
                            if (shot_timer % 4F == 0f)
                            {
                                all_e.se.play_se_shot(2);

                                // The muzzle offset is 2.5 units along local +Y, turned by the Z
                                // roll only, so shots spawn ahead of the gun within the rotation
                                // plane.
                                Vector3 rgt = new Vector3(0f, 2.5f, 0f);

                                rgt = Vector3.Transform(rgt, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                shot01.set_obj(pos[i] + rgt, jiki_roll);
                            }

                        }
                        else
                        {
                            action_timer += 2f;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                            shot_timer = 0f;

                        }

                        // Exponential ease: the gap to the target of 1.5 × scale_def shrinks by
                        // 20% each frame. With scale_def 2 the target is 3, so a scale of 2
                        // becomes (2 − 3) × 0.8 + 3 = 2.2, then 2.36.
                        scale[i] -= scale_def[i] * (1f + 0.5f);
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * (1f + 0.5f);

                        // The same easing is applied to the tilt, with a target of zero, so a
                        // selected gun straightens out.
                        roll[i] -= new Vector3(0f, 0f, 0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(0f, 0f, 0f);

                    }
                    else
                    {
                        select_timer -= 2f;

                        if (select_timer < 0f)
                        {
                            select_timer = 0f;

                        }

                        scale[i] -= scale_def[i] * 1f;
                        scale[i] *= 0.8f;
                        scale[i] += scale_def[i] * 1f;

                        // When not selected, the tilt eases toward −160 degrees about X. For
                        // example, a tilt of 0 becomes (0 + 160) × 0.8 − 160 = −32 on the first
                        // frame.
                        roll[i] -= new Vector3(-160f, 0f, 0f);
                        roll[i] *= 0.8f;
                        roll[i] += new Vector3(-160f, 0f, 0f);


                    }

                }

                // Pulls the gun back along local −Y by (100 − select_timer)/100 units. That is 1
                // unit when select_timer is 0, 0.5 at 50, and none at 100.
                Vector3 vc = new Vector3(0f, -1f, 0f);

                vc = Vector3.Transform(vc, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                vc *= (100f - select_timer) / 100f;

                pos[i] = jiki_pos + vc;

            }
        }

        /// <summary>
        /// Tests the gun's live shots against a target at P with hit size H and returns their
        /// summed damage multiplied by get_resist().X. The gun body itself adds nothing.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H,float D)
        {
            float damage = 0f;

            damage += shot01.hit_check_damage(P, H,D);

            damage *= all_e.get_resist().X;

            return damage;
        }

        /// <summary>
        /// Left empty, so nothing is drawn here. The model appears only when draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
                   
        }

        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Renders each active slot's model one part at a time. It opens and closes the effect and
        /// pass itself, so the caller does not wrap it in Begin and End.
        /// </summary>
        protected void draw_ramber_EX()
        {

            for (int i = 0; i < MAX; i++)
            {

                if (flg[i] == false)
                {
                    continue;
                }

                foreach (ModelMesh mesh in mod[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        int mesh_num = 1;

                        // Parts whose EmissiveColor vector is longer than 1 use pass 0; all other
                        // parts use pass 1.
                        if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                        {
                            mesh_num = 0;
                        }

                        // The Begin calls for the effect and the pass must be matched by the End
                        // calls after the draw, in reverse order.
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[mesh_num].Begin();


                        //ここから
                        this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        // The vertex stream, declaration and index buffer are bound per part,
                        // because each part supplies its own stride, offset and declaration.
                        this.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        this.GraphicsDevice.Indices = mesh.IndexBuffer;
                        //ここまで

                        part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                        part.Effect.Parameters["View"].SetValue(eye.get_view());

                        part.Effect.Parameters["alfa"].SetValue(1.0f);

                        Matrix world = Matrix.Identity;

                        Matrix c = Matrix.Identity;

                        // XNA matrices compose left to right for row vectors. Scale is applied
                        // first, then the gun's own roll, then jiki_roll about X, Y and Z.
                        world = Matrix.CreateScale(scale[i]);
                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                        world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                        world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                        world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                        // The inverse is taken before translation is added, so c undoes only the
                        // scale and rotations. It is handed to set_effect_paramater_Lumber_i
                        // together with the part.
                        c = Matrix.Invert(world);

                        world *= Matrix.CreateTranslation(pos[i]);

                        part.Effect.Parameters["World"].SetValue(world);

                        set_effect_paramater_Lumber_i(part, c);


                        // Parameter changes made inside an active pass reach the device only after
                        // CommitChanges.
                        part.Effect.CommitChanges();




                        this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);


                        part.Effect.CurrentTechnique.Passes[mesh_num].End();
                        part.Effect.End();


                    }



                }
            }
        }



    }
}
