/*
 * Implements a pod placed at jiki_pos that owns one POD_15_shot component and forwards placement,
 * jiki state, hit checks and drawing to it. In move, while all_e reports the jiki flag, holding
 * the key with log bit 4 calls item_cost(3) each frame to keep the shot selected. A failed call
 * latches empty_flg, which keeps the shot off until the key is released. hit_check returns only
 * the shot's damage, scaled by the resist X factor. Rendering goes through draw_sub, which draws
 * the pod model with a custom effect pass and then the shot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class POD_15 : POD_BASE
    {
        /// <summary>
        /// Passed to the base as the instance count; scale_def is sized by it as well.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;
        All_effect all_e;

        POD_15_shot shot01;

        /// <summary>
        /// Latched when item_cost fails during a hold. While it is set the shot stays deselected,
        /// and only a frame with the bit clear resets it, so the key must be released and pressed
        /// again.
        /// </summary>
        bool empty_flg;

        /// <summary>
        /// Copy of each instance's starting scale, 2 on every axis, taken in the constructor.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];

        //7・15pod////////////////////////////////////////////////////////////////
        public POD_15(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/jiki/body/jiki_pod_01";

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

            gage_k = 1;

            // The shot is registered as its own game component so the game's component loop runs
            // it. This pod still sets its selection, placement and jiki state and queries its hits
            // directly.
            shot01 = new POD_15_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot01);
            // Among components, lower UpdateOrder updates earlier and lower DrawOrder draws
            // earlier.
            DrawOrder = 50;
            UpdateOrder = 20;
        }



        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // dispose /////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        protected override void Dispose(bool disposing)
        {
            // The shot was created in the constructor, so it is disposed here before base
            // disposal.
            shot01.Dispose();
            base.Dispose(disposing);
        }

   

        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // set, void part /////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public override void set_part(Vector3 P, Vector3 R)
        {
            // The pod and the shot receive the same position and rotation so they stay together.
            base.set_part(P, R);
            shot01.set_part(P, R);
        }


        public override void void_part()
        {
            base.void_part();
            shot01.void_part();
        }


        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // UPDATE, DRAW  /////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected override void move()
        {

            for (int i = 0; i < MAX; i++)
            {
                // timer advances on every call, whatever the jiki flag.
                timer[i]++;
                if (all_e.get_jiki_flg())
                {

 
                    if(all_e.get_jiki_flg())
                    {
                        // Bit test on the latest key log entry: fire counts as held only while the
                        // C bit (4) is set.
                        if ((all_e.key.get_key_log(0) & 4) == 4)
                        {

                            // Every held frame calls item_cost(3) again. A true result keeps the
                            // shot selected; a false one deselects it and latches empty_flg.
                            if (!(empty_flg))
                            {
                                if (all_e.item_cost(3))
                                {
                                    shot01.set_selected_flg(true);
                                }
                                else
                                {
                                    empty_flg = true;
                                    shot01.set_selected_flg(false);
                                }
                            }
                            else
                            {
                                shot01.set_selected_flg(false);
                            }
                        }
                        else
                        {
                            // Releasing the key clears the latch, so the next press tries
                            // item_cost again.
                            empty_flg = false;
                            shot01.set_selected_flg(false);
                        }
                    }
                    else
                    {
                        empty_flg = false;
                        action_timer += 2;
                        if (action_timer > 100)
                        {
                            action_timer = 100;
                        }
                    }

                    roll[i] -= new Vector3(0, 0, 0);
                    // Roll is scaled by 0.8 each frame, so any roll decays toward zero: 10 degrees
                    // becomes 8, then 6.4.
                    roll[i] *= 0.8f;
                    roll[i] += new Vector3(0, 0, 0);


                }
                // The offset is the zero vector, so rotating it by jiki_roll.Z leaves it zero and
                // pos equals jiki_pos. This runs whether or not the flag is set.
                Vector3 tmp = new Vector3(0, 0, 0);
                tmp = Vector3.Transform(tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                pos[i] = jiki_pos + tmp;
            }
        }

        public override void set_jiki_state(Vector3 P , Vector3 R)
        {
            // The shot receives the new state before the base stores it.
            shot01.set_jiki_state(P , R);
            base.set_jiki_state(P , R);
        }
        public override float hit_check(Vector3 P, Vector4 H , float D)
        {
            float damage=0;
            // Only the shot contributes damage; the position, hit volume and D are passed to it
            // unchanged.
            damage += shot01.hit_check(P , H , D);

            //シールド的役割
            damage *= all_e.get_resist().X;

            return damage;
        }
        

        /// <summary>
        /// Left empty; the pod is rendered through draw_sub instead.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }

        public override void draw_sub()
        {
            // The pod model is drawn first, then the shot's own draw_sub.
            draw_ramber_EX();
            //描画
            shot01.draw_sub();
        }


        protected void draw_ramber_EX()
        {
            int ps = 0;
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {

                        foreach (ModelMeshPart mesh01 in mesh.MeshParts)
                        {
                            // Picks the pass per mesh part: an EmissiveColor vector longer than 1
                            // selects pass 0, otherwise pass 1. For example, (1,1,1,1) has length
                            // 2 and uses pass 0, while (0,0,0,1) has length 1 and uses pass 1.
                            ps = 1;
                            if (mesh01.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                            {
                                ps = 0;
                            }

                            mesh01.Effect.Begin();
                            mesh01.Effect.CurrentTechnique.Passes[ps].Begin();

                            // Stream, declaration and indices are bound by hand for each part
                            // because the part is drawn with DrawIndexedPrimitives inside the
                            // pass.
                            GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, mesh01.StreamOffset, mesh01.VertexStride);
                            GraphicsDevice.VertexDeclaration = mesh01.VertexDeclaration;
                            GraphicsDevice.Indices = mesh.IndexBuffer;

                            mesh01.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mesh01.Effect.Parameters["View"].SetValue(eye.get_view());
                            mesh01.Effect.Parameters["alfa"].SetValue(1f);
                            Matrix mw = Matrix.Identity;
                            Matrix imw = Matrix.Identity;
                            // World order is scale, then the pod's own X, Y and Z rotations, then
                            // jiki_roll's X, Y and Z rotations. XNA row-vector matrices apply them
                            // left to right.
                            mw *= Matrix.CreateScale(scale[i]);
                            mw *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            mw *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            mw *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            mw *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            mw *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            mw *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
                            // The inverse is taken before translation is appended, so imw undoes
                            // only scale and rotation; it goes to set_effect_paramater_Lumber_i
                            // with the mesh part.
                            imw = Matrix.Invert(mw);
                            mw *= Matrix.CreateTranslation(pos[i]);
                            mesh01.Effect.Parameters["World"].SetValue(mw);


                            set_effect_paramater_Lumber_i(mesh01, imw);
                            // Pushes parameter values changed since the pass began so they take
                            // effect for the draw call that follows.
                            mesh01.Effect.CommitChanges();

                            GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                  mesh01.BaseVertex,
                                  0,
                                  mesh01.NumVertices,
                                  mesh01.StartIndex,
                                  mesh01.PrimitiveCount);

                            // The pass is ended before the effect, the reverse of the Begin order.
                            mesh01.Effect.CurrentTechnique.Passes[ps].End();
                            mesh01.Effect.End();
                        }
                    }


                }
            }
        }
    }
}
