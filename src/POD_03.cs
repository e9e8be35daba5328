/*
 * Drives a pod attached to the player ship that switches a boost mode on and off and owns a child
 * shot component. The constructor sets up one pod and registers the child shot with the game's
 * components. move turns each press of key bit 0x4 into a boost toggle, pays the boost cost every
 * frame, emits two effect particles and passes the pod's position to the child shot. Damage checks
 * go to the child shot and are scaled by the player's resistance. The model is drawn through
 * draw_sub, not Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class POD_03 : POD_BASE
    {
        //自機の数
        private const int JIKI_MAX = 1;
        //モデル数
        private const int MOD_MAX = 1;

        /// <summary>
        /// Shared hub for keys, sound, the item cost check, the speed and attack bonuses and the
        /// particle effects.
        /// </summary>
        private All_effect all_e;

        //子ポッド
        private jiki_pod_02_shot_01 shot01;
        /// <summary>
        /// Key state from the previous frame, so a held key toggles boost once per press.
        /// </summary>
        private bool pushed_key;
        /// <summary>
        /// True while boost is on; a second press or a failed per-frame cost clears it.
        /// </summary>
        private bool boost_flg;

        /// <summary>
        /// Copy of each pod's starting scale, filled in the constructor.
        /// </summary>
        private Vector3[] scale_def = new Vector3[JIKI_MAX];
        public POD_03(Game game,
            EYE_STATE E,
            All_effect AL,
            int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            // Only slot 0 is named because MOD_MAX is 1.
            mod_name[0] = "MODEL/jiki/body/jiki_pod_03";

            for (int i = 0; i < MAX; i++)
            {
                //自機のHP
                HP[i] = 100.0f;
                //自機の位置
                pos[i] = Vector3.Zero;
                //自機の傾き
                roll[i] = Vector3.Zero;
                //自機の大きさ
                scale[i] = Vector3.One*2;
                //自機の大きさリセット
                scale_def[i] = scale[i];
                //タイマーを0に
                timer[i] = 0;
                dead_timer[i] = 0;
                flg[i] = false;
                //当たり判定の設定
                hit_size[i] = new Vector4(0.5f, 0.0f, 0.0f, 1.0f);
            }

            boost_flg = false;

            //子ポッド0の追加
            shot01 = new jiki_pod_02_shot_01(game, E, AL, Random_Seed);
            // Adding the child to game.Components puts it in the game's own update and draw;
            // Dispose below disposes it again.
            game.Components.Add(shot01);
            gage_k = 1.0f;
            //描画順
            DrawOrder = 50;
            //移動順
            UpdateOrder = 20;
            
 
        }

        protected override void Dispose(bool disposing)
        {
            // The child shot was created by this pod, so it is disposed before the base class.
            shot01.Dispose();
            base.Dispose(disposing);
        }

        protected override void move()
        {

            for (int i = 0; i < MAX; i++)
            {

                // The timer counts every frame, whether the ship is alive or not.
                timer[i]++;

                //生きているなら
                if (all_e.get_jiki_flg())
                {
                    if (all_e.get_jiki_flg())
                    {


                        // Bit 0x4 of the newest key log entry is the boost key, and pushed_key
                        // turns the held level into a press edge. Holding the key for 10 frames
                        // toggles boost once, on the first frame.
                        if ((all_e.key.get_key_log(0) & 0x4) == 0x4)
                        {
                            if (!pushed_key)
                            {
                                if (!boost_flg)
                                {
                                    // Boost starts only if item_cost(50) succeeds; otherwise the
                                    // press does nothing and boost stays off.
                                    if (all_e.item_cost(50.0f))
                                    {
                                        boost_flg = true;
                                        all_e.se.play_se_shot(1);
                                    }
                                }
                                else
                                {
                                    boost_flg = false;
                                }
                            }                            
                            pushed_key = true;
                            
                        }
                        else
                        {
                            pushed_key = false;
                        }

                    }
                    else
                    {
                        action_timer += 2.0f;
                        if (action_timer > 100.0f)
                        {
                            action_timer = 100.0f;
                        }
                    }
                    roll[i] -= new Vector3(0.0f, 0.0f, 0.0f);
                    // The pod's own roll shrinks by a factor of 0.8 each frame, so a tilt of 10
                    // degrees becomes 8, then 6.4, easing back toward zero.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0.0f, 0.0f, 0.0f);

                    if (boost_flg)
                    {
                        // Boost costs 2 per frame, and the first frame that cost fails ends it.
                        // The speed and attack bonuses are only set on frames that paid.
                        if (all_e.item_cost((float)2.0f))
                        {
                            all_e.set_speed_add(0.5f);
                            all_e.set_atk_add(0.25f);
                            for (int j = 0; j < 2; j++)
                            {
                                // rand_roll turns each particle by up to 7.5 degrees either way.
                                float rand_roll = ((float)rnd.NextDouble() - 0.5f) * 15;
                                Vector3 pl_1 = new Vector3(0.0f, 3, 0.0f);

                                pl_1 = Vector3.Transform(pl_1, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                // pl_1 is 3 units long. It is turned by the ship's Z roll and then
                                // to -230 degrees for j 0 and -130 degrees for j 1, which places
                                // the two particles 100 degrees apart around the ship.
                                pl_1 = Vector3.Transform(pl_1, Matrix.CreateRotationZ(MathHelper.ToRadians(-230 + 100 * j + rand_roll)));

                                Vector3 pl_2 = new Vector3(0.0f, 0.5f, 0.0f);
                                // pl_2 uses the same angle without the ship's roll and is passed
                                // on to set_obj_4 with the particle's start point.
                                pl_2 = Vector3.Transform(pl_2, Matrix.CreateRotationZ(MathHelper.ToRadians(-230 + 100 * j + rand_roll)));

                                // This position is replaced below in the same frame.
                                pos[i] = jiki_pos + pl_1;

                                all_e.bom_ef.set_obj_4(jiki_pos + pl_1, 1, 20, 2f, -0.06f, pl_2, new Vector4(0.2f, 0.5f, 1.0f, 1.0f));

                            }
                        }
                        else
                        {
                            boost_flg = false;
                        }
                    }


                }
                // pl_3 is the zero vector and stays zero after rotation, so pos[i] ends every
                // frame equal to jiki_pos, whatever the branch above did.
                Vector3 pl_3 = new Vector3(0.0f, 0.0f, 0.0f);





                pl_3 = Vector3.Transform(pl_3, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                pos[i] = jiki_pos + pl_3;
                // The child shot is given the pod's position every frame, alive or not.
                shot01.set_jiki_pos(pos[i]);



            }
        }

        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret = 0.0f;



            // The pod itself adds no damage; only hits from the child shot count, and the sum is
            // scaled by the X component of the player's resistance.
            ret += shot01.hit_check_damage(P, H, D);
            ret *= all_e.get_resist().X;

            return ret;
        }

        /// <summary>
        /// Left empty, because the model is rendered through draw_sub instead of the framework's
        /// Draw call.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }
        public override void draw_sub()
        {
            draw_ramber_EX();
        }

        /// <summary>
        /// Draws each active pod's model part by part with its custom effect. Pass 1 is used unless
        /// the part's EmissiveColor vector is longer than 1, in which case pass 0 is used. For
        /// example, emissive (1,1,0,0) has a length of about 1.41 and selects pass 0.
        /// </summary>
        protected void draw_ramber_EX()
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh Mmesh in mod[i].Meshes)
                    {

                        foreach (ModelMeshPart MMpart in Mmesh.MeshParts)
                        {
                            int ef_num = 1;
                            if (MMpart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                            {
                                ef_num = 0;
                            }
                            MMpart.Effect.Begin();
                            // ここで0を切り換えれば輪郭線モードに
                            MMpart.Effect.CurrentTechnique.Passes[ef_num].Begin();
                            GraphicsDevice.Vertices[0].SetSource(Mmesh.VertexBuffer, MMpart.StreamOffset, MMpart.VertexStride);
                            GraphicsDevice.VertexDeclaration = MMpart.VertexDeclaration;
                            GraphicsDevice.Indices = Mmesh.IndexBuffer;
                            MMpart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            MMpart.Effect.Parameters["View"].SetValue(eye.get_view());

                            // Pods are drawn fully opaque.
                            MMpart.Effect.Parameters["alfa"].SetValue(1.0f);

                            Matrix i_matrix = Matrix.Identity;
                            Matrix i_matrix2 = Matrix.Identity;
                            // With XNA's row-vector matrices, this product applies scale first,
                            // then the pod's own roll, then the ship's roll, each in X, Y, Z order
                            // and converted from degrees.
                            i_matrix *= Matrix.CreateScale(scale[i]);
                            i_matrix *= Matrix.CreateRotationX(MathHelper.ToRadians((roll[i].X)));
                            i_matrix *= Matrix.CreateRotationY(MathHelper.ToRadians((roll[i].Y)));
                            i_matrix *= Matrix.CreateRotationZ(MathHelper.ToRadians((roll[i].Z)));

                            i_matrix *= Matrix.CreateRotationX(MathHelper.ToRadians((jiki_roll.X)));
                            i_matrix *= Matrix.CreateRotationY(MathHelper.ToRadians((jiki_roll.Y)));
                            i_matrix *= Matrix.CreateRotationZ(MathHelper.ToRadians((jiki_roll.Z)));
                            // The inverse is taken before translation is added, so it undoes only
                            // scale and rotation; it is what set_effect_paramater_Lumber_i
                            // receives.
                            i_matrix2 = Matrix.Invert(i_matrix);
                            i_matrix *= Matrix.CreateTranslation(pos[i]);


                            MMpart.Effect.Parameters["World"].SetValue(i_matrix);
                            set_effect_paramater_Lumber_i(MMpart, i_matrix2);

                            // CommitChanges is needed because parameters were set after the pass
                            // began; without it the draw would use stale values.
                            MMpart.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                MMpart.BaseVertex, 0, MMpart.NumVertices,
                                MMpart.StartIndex, MMpart.PrimitiveCount);
                            MMpart.Effect.CurrentTechnique.Passes[ef_num].End();
                            MMpart.Effect.End();

                        }
                    }
                }
            }
        }
        
    }
}
