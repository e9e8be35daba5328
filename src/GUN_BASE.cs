/*
 * Holds a fixed number of slots (position, rotation, scale, active flag and other per-slot state)
 * and draws a set of models at every active slot with a cloned Lambert shader. Subclasses fill
 * `mod_name` before content loads and override `move`, which `Update` calls once per frame;
 * collision and shot queries are virtual stubs that return zero until overridden. `LoadContent`
 * gives every mesh part its own effect clone, copying the model's diffuse and emissive colours
 * into it. `Draw` then sets camera and lighting values on each clone for each active slot before
 * issuing the draw call.
 */
using System;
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
    class GUN_BASE : Microsoft.Xna.Framework.DrawableGameComponent
    {
        protected EYE_STATE eye;
        protected Microsoft.Xna.Framework.Game this_game;
        protected Random rnd;

        /// <summary>
        /// Both arrays have `MX` entries. A subclass must fill every `mod_name` entry before
        /// `LoadContent` runs, because each one is loaded as a content path.
        /// </summary>
        protected Model[] mod;
        protected string[] mod_name;
        protected Effect effect;

        /// <summary>
        /// The per-slot arrays below are parallel and all have `CX` entries, so index i in each
        /// describes the same slot. `flg[i]` decides whether slot i is drawn.
        /// </summary>
        protected bool[] flg;
        protected Vector3[] pos;
        protected Vector3[] speed;
        protected Vector3[] roll;
        protected Vector3[] roll_speed;
        protected Vector3[] scale;
        protected Vector4[] color;
        protected int[] timer;
        protected float[] lost_timer;
        protected float[] lost_timer_def;
        protected float[] HP;

        protected Vector4[] hit_size;//敵の当たり判定

        protected float[] dead_timer;

        /// <summary>
        /// Player state handed in through `set_jiki_state`, kept for subclasses' `move` logic.
        /// </summary>
        protected Vector3 jiki_pos;
        protected Vector3 jiki_roll;

        protected float action_timer = 0;
        protected bool action_flg;
        protected bool selected_flg;
        protected float select_timer;

        /// <summary>
        /// `MAX` bounds every per-slot loop and `M_MAX` bounds every model loop; the constructor
        /// replaces both defaults.
        /// </summary>
        protected int MAX = 1;
        protected int M_MAX = 1;

        /// <summary>
        /// `CX` sets the slot count, `MX` the model count and `RS` the random seed, so two
        /// instances built with the same seed draw the same random sequence.
        /// </summary>
        public GUN_BASE(Game game, EYE_STATE E, int CX, int MX, int RS)
            : base(game)
        {
            this_game = game;
            eye = E;

            rnd = new Random(RS);

            M_MAX = MX;
            mod = new Model[MX];
            mod_name = new string[MX];


            MAX = CX;

            flg = new bool[CX];

            pos = new Vector3[CX];
            speed = new Vector3[CX];
            roll = new Vector3[CX];
            roll_speed = new Vector3[CX];
            scale = new Vector3[CX];
            color = new Vector4[CX];
            timer = new int[CX];
            lost_timer = new float[CX];
            lost_timer_def = new float[CX];
            hit_size = new Vector4[CX];
            HP = new float[CX];

            dead_timer = new float[CX];

            jiki_pos = Vector3.Zero;
            jiki_roll = Vector3.Zero;

            action_timer = 0;
        }




        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            // This effect serves only as a template. Its parameters are filled per mesh part and
            // then cloned, so it is never drawn itself.
            effect = this_game.Content.Load<Effect>("FX/Lambert");
            effect.CurrentTechnique = effect.Techniques["Render"];

            for (int i = 0; i < M_MAX; i++)
            {
                mod[i] = this_game.Content.Load<Model>(mod_name[i]);

                foreach (ModelMesh mesh in mod[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // The colours go into the template before `Clone`, so the clone starts
                        // with this part's colours. Alpha is forced to 1, and `draw_ramber` relies
                        // on that when it picks a pass from the emissive length.
                        float[] srcDiffuseColor = part.Effect.Parameters["DiffuseColor"].GetValueSingleArray(3);
                        effect.Parameters["DiffuseColor"].SetValue(new Vector4(srcDiffuseColor[0], srcDiffuseColor[1], srcDiffuseColor[2], 1.0f));
                        float[] srcEmissiveColor = part.Effect.Parameters["EmissiveColor"].GetValueSingleArray(3);
                        effect.Parameters["EmissiveColor"].SetValue(new Vector4(srcEmissiveColor[0], srcEmissiveColor[1], srcEmissiveColor[2], 1.0f));
                        // Every part gets its own clone, so per-part colours and per-slot matrices
                        // set later do not overwrite each other.
                        part.Effect = effect.Clone(GraphicsDevice);
                        set_effect_paramater_Lumber_def(part);
                    }
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            // Update does nothing except call `move`, so all per-frame behaviour comes from the
            // subclass override.
            move();
        }
        protected virtual void move() { }

        /// <summary>
        /// Indices at or beyond `MAX` yield the zero vector instead of reading past the array.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            if (i >= MAX) return Vector3.Zero;
            return pos[i];
        }
        public Vector4 get_hit_size(int i)//当たり判定
        {
            if (i >= MAX) return Vector4.Zero;
            return hit_size[i];
        }
        public int get_max()
        {
            return MAX;
        }
        public virtual int get_shot_max() { return 0; }
        public virtual Vector3 get_shot_pos(int i) { return Vector3.Zero; }
        public virtual Vector4 get_shot_hit_size(int i) { return Vector4.Zero; }
        public virtual float get_shot_damage(int i) { return 0; }
        public virtual void set_shot_damage(int i, float D) { }

        /// <summary>
        /// There is no bounds check here, so `i` must be a valid slot index below `MAX`.
        /// </summary>
        public void hit_damage(int i, float d)
        {
            HP[i] -= d;
        }
        public void set_selected_flg(bool F) { selected_flg = F; }
        public void set_action_flg(bool F) { action_flg = F; }

        /// <summary>
        /// Fixed lighting constants plus the current projection and view. `draw_ramber` sets
        /// projection and view again before every slot is drawn, so the values set here only serve
        /// as starting values.
        /// </summary>
        public void set_effect_paramater_Lumber_def(ModelMeshPart part)
        {
            Vector4 m_Ia = new Vector4(0.3f, 0.2f, 0.2f, 1.0f);//グローバル（拡散）

            Vector4 m_Ka = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);//マテリアルアンビエント 
            Vector4 m_Kd = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);//マテリアルdiffuse      


            Vector4 m_Id = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);//グローバルの強度

            part.Effect.Parameters["Ia"].SetValue(m_Ia);
            part.Effect.Parameters["Id"].SetValue(m_Ka);
            part.Effect.Parameters["Ka"].SetValue(m_Id);
            part.Effect.Parameters["Kd"].SetValue(m_Kd);

            part.Effect.Parameters["m_Specular"].SetValue(4f);
            part.Effect.Parameters["m_SpecularPower"].SetValue(1.0f);
            part.Effect.Parameters["m_SpecularColor"].SetValue(new Vector3(0.6f, 0.4f, 0.1f));//ハイライトに乗っかる色（距離・ハイライトに影響）

            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
            part.Effect.Parameters["View"].SetValue(eye.get_view());
        }
        /// <summary>
        /// Light direction, light position and eye position are all multiplied by `WI`.
        /// `draw_ramber` passes the inverse of the slot's scale and rotation, with translation left
        /// out, so these vectors are rotated and scaled into the model's orientation.
        /// </summary>
        public void set_effect_paramater_Lumber_i(ModelMeshPart part, Matrix WI)
        {
            part.Effect.Parameters["Eye_pos_dif"].SetValue(eye.get_eye_dif());

            Vector3 target = eye.get_eye_pos_def_shake();
            Vector3 lightPos = new Vector3(0, 0.2f, -0.5f);

            Vector3 light = lightPos;
            light = Vector3.Transform(light, WI);

            part.Effect.Parameters["LightDirection"].SetValue(light);
            Vector3 TC = target;
            TC = Vector3.Transform(TC, WI);
            part.Effect.Parameters["LightPosition"].SetValue(new Vector4(TC, 1));
            Vector3 em = eye.get_eye_pos_def();
            em = Vector3.Transform(em, WI);
            part.Effect.Parameters["m_EyePos"].SetValue(new Vector4(em, 1));

        }

        public override void Draw(GameTime gameTime)
        {
            // Depth testing is on only while these models draw and is switched off afterwards, so
            // components that draw later start with it disabled.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            draw_ramber();
            GraphicsDevice.RenderState.DepthBufferEnable = false;
        }
        protected void draw_ramber()
        {
            for (int j = 0; j < M_MAX; j++)
            {
                foreach (ModelMesh mesh in mod[j].Meshes)
                {

                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        int pass_no = 1;
                        // Emissive alpha is stored as 1, so the length exceeds 1 whenever any RGB
                        // component is nonzero. For example, (0.2,0,0,1) has length about 1.02 and
                        // uses pass 0, while (0,0,0,1) has length exactly 1 and uses pass 1.
                        if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1) pass_no = 0;

                        // The effect pass and the vertex and index buffers are bound once per mesh
                        // part. The inner loop then redraws that same geometry once for each
                        // active slot.
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[pass_no].Begin();
                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;

                        // Every active slot draws every model, so `MAX` slots with `M_MAX` models
                        // give up to `MAX` × `M_MAX` draws of each part.
                        for (int i = 0; i < MAX; i++)
                        {
                            if (flg[i])
                            {
                                part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                part.Effect.Parameters["View"].SetValue(eye.get_view());

                                part.Effect.Parameters["alfa"].SetValue(1.0f);
                                Matrix m = Matrix.Identity;
                                Matrix wi = Matrix.Identity;


                                // Scale comes first, then rotation about X, Y and Z (stored in
                                // degrees), then translation. The inverse is taken before the
                                // translation is appended, so `wi` undoes only scale and rotation.
                                m *= Matrix.CreateScale(scale[i]);
                                m *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                m *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                m *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                                wi = Matrix.Invert(m);
                                m *= Matrix.CreateTranslation(pos[i]);

                                part.Effect.Parameters["World"].SetValue(m);

                                set_effect_paramater_Lumber_i(part, wi);
                                // Parameters change inside an active pass, so `CommitChanges` is
                                // needed before each draw for the new values to take effect.
                                part.Effect.CommitChanges();
                                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0,
                                    part.NumVertices, part.StartIndex, part.PrimitiveCount);

                            }
                        }
                        part.Effect.CurrentTechnique.Passes[pass_no].End();
                        part.Effect.End();
                    }
                }
            }
        }

        public virtual float hit_check(Vector3 P, Vector4 H, float D) { return 0; }

        /// <summary>
        /// Stores the player's position and rotation for use by subclass logic.
        /// </summary>
        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }

        /// <summary>
        /// Hides every slot without touching its position or other state, so `set_part` can show
        /// them again.
        /// </summary>
        public void void_part()
        {
            //表示非表示の設定すべてを消去。
            for (int i = 0; i < MAX; i++)
            {
                flg[i] = false;
            }
        }
        /// <summary>
        /// Moves all slots to the same position and rotation and marks each one visible.
        /// </summary>
        public void set_part(Vector3 P, Vector3 R)
        {
            for (int i = 0; i < MAX; i++)
            {
                pos[i] = P;
                roll[i] = R;
                flg[i] = true;
            }
        }
        public virtual void draw_sub() { }



    }
}
