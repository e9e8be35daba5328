/*
 * Drives a single gun model that follows the player's ship each frame and fires through a separate
 * shot component. While all_e.get_jiki_flg() is true, move advances a fire cooldown and a recoil
 * counter. Depending on selected_flg, it either raises the gun into a firing pose (larger,
 * untilted) and fires on input bit 0, or lowers it (normal size, tilted on X). The gun's position
 * is then rebuilt from jiki_pos plus a selection offset and a recoil offset along the ship's
 * heading. Damage checks are forwarded to the shot component, and rendering goes through draw_sub
 * rather than Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;        //Advanced

namespace jalvaNex
{
    class GUN_12 : GUN_BASE
    {
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;


        private All_effect all_e;

        private GUN_12_SHOT01 shot01;
        private float shot_timer;
        /// <summary>
        /// Recoil counter: set to shot_deray on firing and counted down by 1 per frame to 0. move
        /// turns shot_nock / shot_deray into a backward offset of up to 1 unit.
        /// </summary>
        private float shot_nock;
        private float shot_deray = 20;

        /// <summary>
        /// Rest scale captured in the constructor. The easing in move targets 1.5 times it when
        /// selected and 1 times it otherwise.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];

        public GUN_12(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX,Random_Seed)
        {
            all_e = AL;

            mod_name[0] = "MODEL/jiki/body/jiki_gun_12";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100;

                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];

                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }

            // The shot pool is its own component registered with the game, so it updates and draws
            // on its own schedule. Dispose disposes it along with this gun.
            shot01 = new GUN_12_SHOT01(game, E, AL, Random_Seed);                            // ゲーム加える
            game.Components.Add(shot01);

            this.DrawOrder = 50;
            this.UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            // shot01 lives in game.Components, so it is disposed here explicitly before the base
            // cleanup.
            shot01.Dispose();

            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

               
                // Cooldown, recoil countdown, selection and firing all pause while this flag is
                // false. The position update below still runs every frame.
                if (all_e.get_jiki_flg())
                {

                  
                    shot_timer++;
                    shot_nock--;
                    if (shot_nock < 0)
                    {
                        shot_nock = 0;
                    }
                

                    if (selected_flg)
                    {
                        select_timer += 10;
                        if (select_timer > 100)
                        {
                            select_timer = 100;
                        }

                        // Bit 0 of the newest key log entry counts as fire held: holding it lowers
                        // action_timer by 5 per frame down to 0, and releasing it raises
                        // action_timer by 2 per frame up to 100.
                        if ((all_e.key.get_key_log(0) & 1) == 1)
                        {
                            action_timer -= 5;
                            if (action_timer < 0)
                            {
                                action_timer = 0;
                            }

                            // shot_timer must exceed shot_deray, so with 20 at least 21 frames
                            // pass between shots. Resetting it and setting shot_nock starts both
                            // the next cooldown and a full recoil.
                            if (shot_timer > shot_deray)
                            {
                                shot_timer = 0;

                                all_e.se.play_se_shot(4);
                                Vector3 add = new Vector3(0,4,0);

                                // The muzzle offset is rotated by the ship's Z angle so shots
                                // spawn 4 units ahead along its facing. For example, at
                                // jiki_roll.Z = 90, (0,4,0) becomes (-4,0,0).
                                add = Vector3.Transform(add, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                                shot01.set_obj(pos[i] + add, jiki_roll);

                                shot_nock = shot_deray;

                            }
                        }
                        else
                        {
                            action_timer += 2;
                            if (action_timer > 100)
                            {
                                action_timer = 100;
                            }

                        }

                        // Subtract the target, shrink the remainder by 0.8, then add the target
                        // back, so the gap closes 20% per frame. From the rest scale 2 toward 3
                        // this gives 2, 2.2, 2.36 and so on.
                        scale[i] = scale[i] - scale_def[i] * 1.5f;
                        scale[i] *= 0.8f;
                        scale[i] = scale[i] + scale_def[i] * 1.5f;

                        roll[i] = roll[i] - new Vector3(0,0,0);
                        roll[i] *= 0.8f;
                        roll[i] = roll[i] + new Vector3(0, 0, 0);
                    }
                    else
                    {
                        select_timer-=2;         
                        if (select_timer < 0)
                        {
                            select_timer = 0;
                        }

                        scale[i] = scale[i] - scale_def[i] * 1;
                        scale[i] *= 0.8f;
                        scale[i] = scale[i] + scale_def[i] * 1;

                        // Same easing, toward -160 degrees on X, so the model tilts away while not
                        // selected.
                        roll[i] = roll[i] - new Vector3(-160,0,0);
                        roll[i] *= 0.8f;
                        roll[i] = roll[i] + new Vector3(-160, 0, 0);
                    }

                }


                // Offset of up to 1 unit along the ship's rotated -Y, scaled by (100 -
                // select_timer) / 100, so it vanishes once select_timer reaches 100.
                Vector3 disp = new Vector3(0 ,- 1,0);

                disp = Vector3.Transform(disp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
             
                disp *= ((100-select_timer) / 100);


                Vector3 s_d = new Vector3(0, -1, 0);

                s_d = Vector3.Transform(s_d, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                // shot_nock / shot_deray is 1 right after a shot and drops by 1/20 per frame. For
                // example, it is 0.5 ten frames later.
                s_d *= (shot_nock / shot_deray);



                pos[i] = jiki_pos + disp + s_d;
            }
        }

        /// <summary>
        /// D is passed on to the shots, and the summed damage is scaled by the X component of
        /// all_e.get_resist().
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0;

            ret += shot01.hit_check_damage(P, H, D);

            ret *= (all_e.get_resist().X);

            return ret;
        }


        /// <summary>
        /// Left empty, so the framework's Draw call renders nothing for this component. The model
        /// is drawn only through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX();

        }

        protected void draw_ramber_EX()
        {
            for (int i = 0; i < MAX; i++)
            {

                if (flg[i])
                {


                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart mesh_part in mesh.MeshParts)
                        {
                            // Parts whose EmissiveColor vector is longer than 1 use technique pass
                            // 0, and all others use pass 1.
                            int pass = 1;

                            if (mesh_part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                pass = 0;
                            }


                            mesh_part.Effect.Begin();
                            mesh_part.Effect.CurrentTechnique.Passes[pass].Begin();

                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                            GraphicsDevice.VertexDeclaration = mesh_part.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            mesh_part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mesh_part.Effect.Parameters["View"].SetValue(eye.get_view());

                            mesh_part.Effect.Parameters["alfa"].SetValue(1f);

                            Matrix Local_World = Matrix.Identity;
                            Matrix Local_r = Matrix.Identity;

                            // XNA multiplies row vectors, so this order applies scale first, then
                            // the gun's own roll, then the ship's roll, with translation last.
                            Local_World = Local_World * Matrix.CreateScale(scale[i]);
                            Local_World = Local_World * Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            Local_World = Local_World * Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            Local_World = Local_World * Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                            Local_World = Local_World * Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            Local_World = Local_World * Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            Local_World = Local_World * Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // Inverse of scale and rotation only, taken before translation is
                            // appended, and handed to set_effect_paramater_Lumber_i.
                            Local_r = Matrix.Invert(Local_World);


                            Local_World = Local_World * Matrix.CreateTranslation(pos[i]);
                            mesh_part.Effect.Parameters["World"].SetValue(Local_World);

                            set_effect_paramater_Lumber_i(mesh_part, Local_r);

                            // Parameters were set after the pass began, so CommitChanges is needed
                            // for the draw to use them.
                            mesh_part.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh_part.BaseVertex, 0, mesh_part.NumVertices, mesh_part.StartIndex, mesh_part.PrimitiveCount);
                            mesh_part.Effect.CurrentTechnique.Passes[pass].End();
                            mesh_part.Effect.End();

                        }
                    }
                }
            }
        }


    }
}
