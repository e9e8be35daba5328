/*
 * A fixed pool of instances (position, rotation, scale, colour, timers, hit data) drawn with one
 * or more models under a Lambert-style effect. The constructor sizes every per-instance array to
 * CX and the model arrays to MX. LoadContent loads each model named in mod_name and gives every
 * mesh part its own clone of the "FX/Lambert" effect, carrying that part's diffuse and emissive
 * colours. Each Update calls the virtual move hook, and each Draw renders every slot whose flg is
 * set, once per mesh part. Subclasses are expected to override move, the shot accessors and the
 * hit checks, which here do nothing or return zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class ARM_BASE : DrawableGameComponent
    {
        /// <summary>
        /// Supplies the projection, view and eye positions written into the effect parameters at
        /// load time and on every draw.
        /// </summary>
        protected EYE_STATE eye;

        protected Game this_game;
        protected Random rnd;

        protected Model[] mod;
        /// <summary>
        /// Must hold M_MAX content asset names before LoadContent runs, because LoadContent loads
        /// mod[Q] from mod_name[Q] for every Q below M_MAX.
        /// </summary>
        protected string[] mod_name;

        /// <summary>
        /// MAX is the instance slot count and M_MAX the model count; the defaults of 1 are always
        /// replaced by the constructor.
        /// </summary>
        protected int MAX = 1;
        protected int M_MAX = 1;
        protected Effect effect;
        /// <summary>
        /// Only slots whose flag is true are drawn by draw_ramber.
        /// </summary>
        protected bool[] flg;
        protected Vector3[] pos;
        protected Vector3[] speed;
        /// <summary>
        /// Euler angles in degrees; draw_ramber converts them with ToRadians.
        /// </summary>
        protected Vector3[] roll;
        protected Vector3[] roll_speed;
        protected Vector3[] scale;
        protected Vector4[] color;
        protected int[] timer;
        protected float[] lost_timer;
        protected float[] lost_timer_def;
        protected float[] HP;
        protected Vector4[] hit_size;
        protected float[] dead_timer;

        protected Vector3 jiki_pos;
        protected Vector3 jiki_roll;
        protected float action_timer;
        protected bool action_flg;
        protected bool selected_flg;
        protected float boost_roll_speed;

        /// <summary>
        /// CX sets the number of instance slots, MX the number of models, and RS seeds rnd, so the
        /// same seed repeats the same random sequence.
        /// </summary>
        public ARM_BASE(Game game, EYE_STATE E,int CX, int MX, int RS)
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
            action_timer = 0.0f;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            // The loaded effect is used only as a template: its colours are overwritten for each
            // part and then cloned.
            effect = this_game.Content.Load<Effect>("FX/Lambert");
            effect.CurrentTechnique = effect.Techniques["Render"];
            for (int Q = 0; Q < M_MAX; Q++)
            {
                mod[Q] = this_game.Content.Load<Model>(mod_name[Q]);
                foreach (ModelMesh me in mod[Q].Meshes)
                {
                    foreach (ModelMeshPart pa in me.MeshParts)
                    {
                        // The first three floats of the part's existing DiffuseColor and
                        // EmissiveColor are copied to the template with alpha forced to 1. This
                        // happens before the Clone call so that the clone made for this part holds
                        // its own colours.
                        float[] p1 = pa.Effect.Parameters["DiffuseColor"].GetValueSingleArray(3);
                        effect.Parameters["DiffuseColor"].SetValue(new Vector4(p1[0], p1[1], p1[2], 1.0f));

                        float[] p2 = pa.Effect.Parameters["EmissiveColor"].GetValueSingleArray(3);
                        effect.Parameters["EmissiveColor"].SetValue(new Vector4(p2[0], p2[1], p2[2], 1.0f));
                        pa.Effect = effect.Clone(GraphicsDevice);

                        // Sets the fixed light and material values, plus the projection and view
                        // as they stand at load time.
                        set_effect_paramater_Lumber_def(pa);

                    }
                }
            }
        }

        protected virtual void move()
        {
        }
        /// <summary>
        /// move runs once per frame; in this class it is empty.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            move();
        }

        public float get_boost_roll()
        {
            return boost_roll_speed;
        }
        /// <summary>
        /// An index at or above MAX yields Vector3.Zero instead of reading the array.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            if (i >= MAX)
            {
                return Vector3.Zero;
            }
            return pos[i];
        }
        public Vector4 get_hit_size(int i)
        {
            if (i >= MAX)
            {
                return Vector4.Zero;
            }
            return hit_size[i];
        }
        public int get_max()
        {
            return MAX;
        }
        /// <summary>
        /// These defaults report no shots: a count of zero, with zero positions, sizes and damage.
        /// </summary>
        public virtual int get_shot_max()
        {
            
            return 0;
        }
        public virtual Vector3 get_shot_pos(int i)
        {
            return Vector3.Zero;
        }
        public virtual Vector4 get_shot_hit_size(int i)
        {
            return Vector4.Zero;
        }
        public virtual float get_shot_damage(int i)
        {
            return 0.0f;
        }
        public virtual void set_shot_damage(int i, float D)
        {
        }

        /// <summary>
        /// HP is reduced directly with no clamping, so HP 10 and d 3 leaves 7, and a larger d
        /// drives HP below zero.
        /// </summary>
        public void hit_damage(int i, float d)
        {
            HP[i] -= d;
        }
        public void set_selected_flg(bool F)
        {
            selected_flg = F;
        }
        public void set_action_flg(bool F)
        {
            action_flg = F;
        }


        /// <summary>
        /// Ambient, diffuse and specular settings are the same for every part; projection and view
        /// are written again on each draw in draw_ramber.
        /// </summary>
        public void set_effect_paramater_Lumber_def(ModelMeshPart part)
        {
            //アンビエントライトを調整
            Vector4 Ia = new Vector4(0.3f, 0.2f, 0.2f, 1);

            //ディフューズライトを調整
            Vector4 Id = new Vector4(0.5f, 0.5f, 0.5f, 1);

            //マテリアルのアンビエントを調整
            Vector4 Ka = new Vector4(1.0f, 1.0f, 1.0f, 1);

            //マテリアルのディフューズを調整
            Vector4 Kd = new Vector4(1.0f, 1.0f, 1.0f, 1);

            part.Effect.Parameters["Ia"].SetValue(Ia);

            part.Effect.Parameters["Id"].SetValue(Id);

            part.Effect.Parameters["Ka"].SetValue(Ka);

            part.Effect.Parameters["Kd"].SetValue(Kd);

            part.Effect.Parameters["m_Specular"].SetValue(4.0f);

            part.Effect.Parameters["m_SpecularPower"].SetValue(1.0f);

            part.Effect.Parameters["m_SpecularColor"].SetValue(new Vector3(0.6f, 0.4f, 0.1f));

            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());

            part.Effect.Parameters["View"].SetValue(eye.get_view());

        }
        /// <summary>
        /// WI is the inverse of an instance's scale and rotation matrix. It moves the light
        /// direction, the shaken eye position used as light position, and the unshaken eye position
        /// into the model's unrotated space. The inverse holds no translation, so positions are not
        /// shifted by the instance's pos.
        /// </summary>
        public void set_effect_paramater_Lumber_i(ModelMeshPart part, Matrix WI)
        {
            part.Effect.Parameters["Eye_pos_dif"].SetValue(eye.get_eye_dif());
            
            Vector3 tmp = eye.get_eye_pos_def_shake();
            Vector3 lightdir = new Vector3(0.0f, 0.2f, -0.5f);

            lightdir = Vector3.Transform(lightdir, WI);
            part.Effect.Parameters["LightDirection"].SetValue(lightdir);

            tmp = Vector3.Transform(tmp, WI);
            part.Effect.Parameters["LightPosition"].SetValue(new Vector4(tmp, 1.0f));

            Vector3 tmp1 = eye.get_eye_pos_def();
            
            tmp1 = Vector3.Transform(tmp1, WI);
            part.Effect.Parameters["m_EyePos"].SetValue(new Vector4(tmp1, 1.0f));

        }

        public override void Draw(GameTime gameTime)
        {
            
            // Depth testing is on only while this component draws and is switched off again
            // afterwards, so later drawing runs without it.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            draw_ramber();
            GraphicsDevice.RenderState.DepthBufferEnable = false;

        }

        protected void draw_ramber()
        {
            for (int r = 0; r < M_MAX; r++)
            {
                foreach (ModelMesh me in mod[r].Meshes)
                {
                    foreach (ModelMeshPart pa in me.MeshParts)
                    {
                        // Alpha was set to 1 at load time, so the emissive length exceeds 1 only
                        // when some RGB channel is nonzero. For example (0.5,0,0,1) has length
                        // about 1.12 and selects pass 0, while (0,0,0,1) has length exactly 1 and
                        // keeps pass 1.
                        int T = 1;
                        if (pa.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
                        {
                            T = 0;
                        }
                        pa.Effect.Begin();
                        pa.Effect.CurrentTechnique.Passes[T].Begin();

                        // The vertex source, declaration and indices are bound once per part and
                        // shared by every instance drawn in the loop below.
                        GraphicsDevice.Vertices[0].SetSource(
                                me.VertexBuffer,
                                pa.StreamOffset,
                                pa.VertexStride);
                        GraphicsDevice.VertexDeclaration = pa.VertexDeclaration;
                        GraphicsDevice.Indices = me.IndexBuffer;

                        // The slot loop sits inside the part loop, so each part's effect and pass
                        // are begun once and one draw call is issued per active slot.
                        for (int n = 0; n < MAX; n++)
                        {
                            if (flg[n])
                            {
                                pa.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                pa.Effect.Parameters["View"].SetValue(eye.get_view());
                                pa.Effect.Parameters["alfa"].SetValue(1.0f);
                                Matrix WIM = Matrix.Identity;
                                Matrix W = Matrix.Identity;

                                // With XNA's row-vector convention the vertices are scaled first,
                                // then rotated about X, Y and Z in that order. The translation is
                                // appended only after W is copied and WIM is inverted, so WIM
                                // undoes scale and rotation alone.
                                WIM *= Matrix.CreateScale(scale[n]);
                                WIM *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[n].X));
                                WIM *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[n].Y));
                                WIM *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[n].Z));
                                W = WIM;
                                WIM = Matrix.Invert(WIM);

                                W *= Matrix.CreateTranslation(pos[n]);
                                pa.Effect.Parameters["World"].SetValue(W);
                                set_effect_paramater_Lumber_i(pa, WIM);
                                // Parameters changed after the pass began, so CommitChanges must
                                // be called before drawing or the new values would not reach this
                                // draw call.
                                pa.Effect.CommitChanges();

                                GraphicsDevice.DrawIndexedPrimitives(
                                        PrimitiveType.TriangleList,
                                        pa.BaseVertex, 0, pa.NumVertices,
                                        pa.StartIndex, pa.PrimitiveCount);
                            }
                        }
                        pa.Effect.CurrentTechnique.Passes[T].End();
                        pa.Effect.End();
                    }
                }

            }

        }
        /// <summary>
        /// The base versions report no hit and no damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H, float D)
        {
            return 0.0f;
        }
        public virtual float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            return 0.0f;
        }

        /// <summary>
        /// Stores the jiki position and rotation for subclasses to read in their move.
        /// </summary>
        public virtual void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }
        /// <summary>
        /// Clears every slot, so draw_ramber draws nothing until slots are flagged again.
        /// </summary>
        public void void_part()
        {
            for (int r = 0; r < MAX; r++)
            {
                flg[r] = false;
            }
        }
        /// <summary>
        /// Places every slot at the same position and rotation and activates all of them.
        /// </summary>
        public void set_part(Vector3 P,Vector3 R)
        {
            for (int r = 0; r < MAX; r++)
            {
                pos[r] = P;
                roll[r] = R;
                flg[r] = true;
            }
        }
        /// <summary>
        /// Empty hook; nothing in this class calls it.
        /// </summary>
        public virtual void draw_sub()
        {
        }

    }
}
