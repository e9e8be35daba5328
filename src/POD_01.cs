/*
 * Keeps a single pod at the player's position. It fires one jiki_shot_03 per key press, paid for
 * through item_cost(100), and draws its model with a chosen effect pass. The constructor fills the
 * POD_BASE per-unit arrays, then creates the shot and registers it with the game so that it
 * updates and draws on its own. move() each frame places the pod, decides whether to fire and
 * sends the pod position to the shot. hit_check takes its damage from the shot and scales it by
 * the resist factor. Draw is empty, so the model is rendered only through draw_sub.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class POD_01 : POD_BASE
    {
        /// <summary>
        /// Passed to the base constructor as the unit count and also used to size scale_def; the
        /// loops index scale_def up to MAX, so the two counts must agree.
        /// </summary>
        private const int JIKI_MAX = 1;
        private const int MOD_MAX = 1;

        /// <summary>
        /// Edge detector for the fire bit: true while the bit was already set last frame, so
        /// holding the key fires only on the first frame of the press.
        /// </summary>
        private bool pushed_key = false;

        /// <summary>
        /// Remembers each unit's starting scale, which the constructor sets to (2,2,2).
        /// </summary>
        private Vector3[] scale_def = new Vector3[POD_01.JIKI_MAX];
        private All_effect all_e;
        private jiki_shot_03 shot01;

        public POD_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, POD_01.JIKI_MAX, POD_01.MOD_MAX, Random_Seed)
        {
            all_e = AL;

            mod_name[0] = @"MODEL/jiki/body/jiki_pod_01";

            // Every unit starts at the origin, unrolled, inactive (flg false) and with 100 HP.
            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2;
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                hit_size[i] = new Vector4(0.5f, 0f, 0f, 1f);
            }

            gage_k = 1f;

            // Adding the shot to game.Components hands its update and draw calls to the framework;
            // this pod only sends it spawn requests and positions.
            shot01 = new jiki_shot_03(game, E, AL,Random_Seed);
            game.Components.Add(shot01);

            // XNA runs components in ascending order of these values, so they decide where the pod
            // falls relative to other components.
            DrawOrder = 50;
            UpdateOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            // The shot was created here, so it is disposed here before the base cleanup.
            shot01.Dispose();
            base.Dispose(disposing);
        }

        protected override void move()
        {
            for (int i = 0; i < MAX; i++)
            {
                timer[i]++;

                if (all_e.get_jiki_flg())
                {
                    if (all_e.get_jiki_flg())
                    {
                        // Tests bit 0x4 of the first key log entry; an edge is seen when the bit
                        // is set and pushed_key is still false.
                        if ((all_e.key.get_key_log(0) & 0x4) == 0x4)
                        {
                            // Because && short-circuits, item_cost(100) is called only on a new
                            // press, and a shot spawns only when it returns true.
                            if (pushed_key == false && all_e.item_cost(100))
                            {
                                all_e.se.play_se_shot(1);
                                shot01.set_obj(pos[i]);
                            }
                            // Set even when the cost was refused, so a held key does not retry the
                            // purchase every frame; the player must release and press again.
                            pushed_key = true;
                        }
                        else
                        {
                            pushed_key = false;
                        }
                    }
                    else
                    {
                        action_timer += 2f;
                        if (action_timer > 100) { action_timer = 100; }
                    }


                    roll[i] -= new Vector3(0, 0, 0);
                    // Each frame scales any roll by 0.8, so a tilt of 10 goes to 8, then 6.4,
                    // easing back to zero.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0, 0, 0);

                }


                //位置はすべて共通
                Vector3 p = new Vector3(0f, 0f, 0f);
                // The offset is rotated by the ship's Z roll in degrees; with the zero offset
                // here, pos ends up equal to jiki_pos.
                p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + p;


                //弾の処理
                shot01.set_jiki_pos(pos[i]);
            }
        }

        //--------------------------------------------------
        //自機の当たり判定 0=元気
        //_RES   自機の位置
        //_R     自機の当たり判定
        //_D     ダメージ量
        //戻り値 被ダメージ　 0=食らわない0以上=食らう
        //--------------------------------------------------
        public override float hit_check(Vector3 P, Vector4 H , float D)
        {
            // Damage comes only from the shot's test and is then scaled by the X of get_resist(),
            // e.g. 150 with a resist X of 0.5 returns 75.
            float f = 0f;

            f += shot01.hit_check_damage(P, H, D);

            f *= all_e.get_resist().X;

            return f;
        }


        /// <summary>
        /// Left empty so the framework's draw call renders nothing; the model appears only when
        /// draw_sub is called.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }



        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        //テクスチャがランバートのに未対応のときに使う
        protected void draw_ramber_EX()
        {
            // Only active units (flg true) are drawn, one indexed draw per mesh part, each wrapped
            // in its own effect Begin/End and pass Begin/End.
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    int pass_k;
                    Matrix worldMatrix, worldMatrix_inv;

                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            pass_k = 1;
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0, all
                            // others pass 1; e.g. (1,1,0,0) has length 1.41 and picks pass 0.
                            if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f) { pass_k = 0; }

                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[pass_k].Begin();

                            base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            base.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            base.GraphicsDevice.Indices = mesh.IndexBuffer;

                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());
                            part.Effect.Parameters["alfa"].SetValue(1f);

                            // The world matrix applies scale, then the unit's own X/Y/Z roll, then
                            // the ship's X/Y/Z roll, all in degrees. Its inverse is taken before
                            // translation is added, so the matrix passed to
                            // set_effect_paramater_Lumber_i carries no translation.
                            worldMatrix = Matrix.Identity;
                            worldMatrix_inv = Matrix.Identity;

                            worldMatrix *= Matrix.CreateScale(scale[i]);
                            worldMatrix *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            worldMatrix *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            worldMatrix *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            worldMatrix *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            worldMatrix *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            worldMatrix *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            worldMatrix_inv = Matrix.Invert(worldMatrix);
                            worldMatrix *= Matrix.CreateTranslation(pos[i]);

                            part.Effect.Parameters["World"].SetValue(worldMatrix);
                            set_effect_paramater_Lumber_i(part, worldMatrix_inv);
                            // Parameters were changed after the pass began, so CommitChanges is
                            // needed before the draw call for them to take effect.
                            part.Effect.CommitChanges();

                            base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0,
                                part.NumVertices, part.StartIndex, part.PrimitiveCount);

                            part.Effect.CurrentTechnique.Passes[pass_k].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }
    }
}
