/*
 * Shows up to 60 weapon-part models in fixed slots, where each slot index is also the id of one
 * content model. The constructor loads models into chosen slots and leaves the rest null.
 * LoadContent then replaces every mesh part's effect with a clone of the Lambert_OLD effect that
 * keeps the part's diffuse and emissive colors. Callers show or hide a model with set_model and
 * remove_model and drive each frame through update_EX and draw_EX, because the Update and Draw
 * overrides are empty.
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
    class MODEL_VIEW : MODEL_BASE
    {
        /// <summary>
        /// 60 slots; indices 8–9, 17–19, 29, 37–39, 48–49 and 59 stay null, and drawing, check_view
        /// and LoadContent skip them.
        /// </summary>
        private const int J_MAX = 30 * 2;
        //コンストラクタ
        public MODEL_VIEW(Game game,EYE_STATE E)
            : base(J_MAX, game, E)
        {
            this_game = game;
            // Projection here and view from set_view below must be ready before LoadContent,
            // because set_effect_paramater_Lumber_def copies both into every cloned effect.
            projection = E.get_projection();
            for (int e = 0; e < C_MAX; e++)
            {
                flg[e] = false;
                pos[e] = Vector3.Zero;
                roll[e] = Vector3.Zero;
                scale[e] = Vector3.One;
                OLD_W[e] = Matrix.Identity;
                alfa[e] = 1f;
                after_color[e] = new Vector4(1f, 1f, 1f, 0.1f);
            }
            // The slot index is the model id that set_model receives: the gun models sit in 0–16,
            // the arm models in 20–36 and the pod models in 40–58.
            mod[0] = this_game.Content.Load<Model>("MODEL/WS/gun01");
            mod[1] = this_game.Content.Load<Model>("MODEL/WS/gun02");
            mod[2] = this_game.Content.Load<Model>("MODEL/WS/gun03");
            mod[3] = this_game.Content.Load<Model>("MODEL/WS/gun04");
            mod[4] = this_game.Content.Load<Model>("MODEL/WS/gun05");
            mod[5] = this_game.Content.Load<Model>("MODEL/WS/gun06");
            mod[6] = this_game.Content.Load<Model>("MODEL/WS/gun07");
            mod[7] = this_game.Content.Load<Model>("MODEL/WS/gun08");
            mod[10] = this_game.Content.Load<Model>("MODEL/WS/gun11");
            mod[11] = this_game.Content.Load<Model>("MODEL/WS/gun12");
            mod[12] = this_game.Content.Load<Model>("MODEL/WS/gun13");
            mod[13] = this_game.Content.Load<Model>("MODEL/WS/gun14");
            mod[14] = this_game.Content.Load<Model>("MODEL/WS/gun15");
            mod[15] = this_game.Content.Load<Model>("MODEL/WS/gun16");
            mod[16] = this_game.Content.Load<Model>("MODEL/WS/gun17");
            mod[20] = this_game.Content.Load<Model>("MODEL/WS/arm01");
            mod[21] = this_game.Content.Load<Model>("MODEL/WS/arm02");
            mod[22] = this_game.Content.Load<Model>("MODEL/WS/arm03");
            mod[23] = this_game.Content.Load<Model>("MODEL/WS/arm04");
            mod[24] = this_game.Content.Load<Model>("MODEL/WS/arm05");
            mod[25] = this_game.Content.Load<Model>("MODEL/WS/arm06");
            mod[26] = this_game.Content.Load<Model>("MODEL/WS/arm07");
            mod[27] = this_game.Content.Load<Model>("MODEL/WS/arm08");
            mod[28] = this_game.Content.Load<Model>("MODEL/WS/arm09");
            mod[30] = this_game.Content.Load<Model>("MODEL/WS/arm11");
            mod[31] = this_game.Content.Load<Model>("MODEL/WS/arm12");
            mod[32] = this_game.Content.Load<Model>("MODEL/WS/arm13");
            mod[33] = this_game.Content.Load<Model>("MODEL/WS/arm14");
            mod[34] = this_game.Content.Load<Model>("MODEL/WS/arm15");
            mod[35] = this_game.Content.Load<Model>("MODEL/WS/arm16");
            mod[36] = this_game.Content.Load<Model>("MODEL/WS/arm17");
            mod[40] = this_game.Content.Load<Model>("MODEL/WS/pod01");
            mod[41] = this_game.Content.Load<Model>("MODEL/WS/pod02");
            mod[42] = this_game.Content.Load<Model>("MODEL/WS/pod03");
            mod[43] = this_game.Content.Load<Model>("MODEL/WS/pod04");
            mod[44] = this_game.Content.Load<Model>("MODEL/WS/pod05");
            mod[45] = this_game.Content.Load<Model>("MODEL/WS/pod06");
            mod[46] = this_game.Content.Load<Model>("MODEL/WS/pod07");
            mod[47] = this_game.Content.Load<Model>("MODEL/WS/pod08");
            mod[50] = this_game.Content.Load<Model>("MODEL/WS/pod11");
            mod[51] = this_game.Content.Load<Model>("MODEL/WS/pod12");
            mod[52] = this_game.Content.Load<Model>("MODEL/WS/pod13");
            mod[53] = this_game.Content.Load<Model>("MODEL/WS/pod14");
            mod[54] = this_game.Content.Load<Model>("MODEL/WS/pod15");
            mod[55] = this_game.Content.Load<Model>("MODEL/WS/pod16");
            mod[56] = this_game.Content.Load<Model>("MODEL/WS/pod17");
            mod[57] = this_game.Content.Load<Model>("MODEL/WS/pod18");
            mod[58] = this_game.Content.Load<Model>("MODEL/WS/pod19");

            set_view();


            DrawOrder = 95;
            UpdateOrder = 49;
        }
        /// <summary>
        /// Runs from base.Initialize, after the constructor has loaded the models and set the
        /// projection and view.
        /// </summary>
        protected override void LoadContent()
        {
            //エフェクトの読み込み
            lamber_effect = this_game.Content.Load<Effect>("FX/Lambert_OLD");
            lamber_effect.CurrentTechnique = lamber_effect.Techniques["Render"];

            for (int i = 0; i < J_MAX; i++)
            {
                if (mod[i] != null)
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            //法線マップを持っていないモデルのエフェクトを差し替える
                            float[] Cr = part.Effect.Parameters["DiffuseColor"].GetValueSingleArray(3);
                            // The part's colors are written into the shared lamber_effect before
                            // Clone, so each clone carries the colors of the part it replaces;
                            // only three components are read and alpha is forced to 1.
                            lamber_effect.Parameters["DiffuseColor"].SetValue(
                                new Vector4(Cr[0], Cr[1], Cr[2], 1f));

                            float[] Br = part.Effect.Parameters["EmissiveColor"].GetValueSingleArray(3);
                            lamber_effect.Parameters["EmissiveColor"].SetValue(
                                new Vector4(Br[0], Br[1], Br[2], 1f));

                            // Each part receives its own clone, so per-part parameters such as
                            // World and LightDirection do not overwrite each other.
                            part.Effect = lamber_effect.Clone(GraphicsDevice);

                            //エフェクトパラメータの設定
                            set_effect_paramater_Lumber_def(part);
                        }
                    }
                }
            }
        }
        public override void Initialize()
        {
            base.Initialize();
        }
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
        /// <summary>
        /// Same slot search as the base version, but it also sets action_timer to -120. The chosen
        /// free slot may be one with no model, and such a slot is never drawn.
        /// </summary>
        public override int set_character(Vector3 P, Vector3 R, Vector3 S)
        {
            int hai_no = -1;
            for (int i = 0; i < C_MAX; i++)
            {
                if (false == flg[i])
                {
                    flg[i] = true;
                    roll[i] = R;
                    scale[i] = S;
                    pos[i] = P;
                    action_timer[i] = -120;
                    hai_no = i;
                    i = C_MAX;
                }
            }
            return hai_no;
        }
        /// <summary>
        /// Uses i directly as both slot and model index: negative values are ignored, slots without
        /// a model are left unchanged, and i must be below 60. Scale is multiplied by 5, so (1,1,1)
        /// becomes (5,5,5). Calling this on a slot already shown only moves it and does not restart
        /// the lost_esc_timer delay.
        /// </summary>
        public void set_model(int i, Vector3 P, Vector3 R, Vector3 S)
        {
            if (i < 0) { return;}
            if (mod[i] != null)
            {
                flg[i] = true;
                roll[i] = R;
                scale[i] = S*5f;
                pos[i] = P;
            }
        }
        /// <summary>
        /// Clears only the flag; lost_esc_timer resets on the next update_EX, so a later set_model
        /// waits six updates again before the model appears.
        /// </summary>
        public void remove_model(int i)
        {
            if (i < 0) { return;}
            flg[i] = false;
        }
        public override void Update(GameTime gameTime)
        {
        }
        /// <summary>
        /// effect_timer is set to 90 on every call, so the N_World angles and the light position
        /// get the same fixed 90-degree offset each frame.
        /// </summary>
        public void update_EX()
        {
            effect_timer = 90f;
            move();
            all_act();
        }
        /// <summary>
        /// Each used slot turns 1 degree about X per call, a full turn every 360 calls, and
        /// action_timer counts up from whatever value it holds.
        /// </summary>
        protected void move()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (flg[i])
                {
                    action_timer[i]++;
                    roll[i].X += 1.0f;

                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Blend factors and the depth test are set on each call, before drawing. check_view then
        /// brings in the latest camera view before Draw_Lumber_EX issues the draws.
        /// </summary>
        public void draw_EX()
        {
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            check_view();
            Draw_Lumber_EX(4);
        }
    }
}
