/*
 * Keeps a fixed pool of model slots as parallel arrays indexed by slot number, with flg marking
 * which slots are in use, and draws each used slot's model with a Lambert-style custom effect. A
 * slot is claimed by set_character (the lowest free index) and released by void_character.
 * all_act, called once per update, ages lost_esc_timer for used slots, and Draw_Lumber_EX draws a
 * model only after its slot has been in use for several updates. For each mesh part,
 * Draw_Lumber_EX builds the world matrix from get_W plus translation and passes its inverse to
 * set_effect_paramater_Lumber_i, which brings the light and eye into model space. The constructor
 * only allocates the arrays; derived classes fill in mod, projection and view.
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
    class MODEL_BASE : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Number of slots; the constructor allocates every per-slot array with this length.
        /// </summary>
        protected int C_MAX = 1;
        protected float P_LIM_X_ADD = 0f;
        protected Vector3 P_LIMIT_DEF = new Vector3(13f, 20f, 18f);
        protected Vector3 P_LIMIT = new Vector3(13f, 20f, 18f);
        /// <summary>
        /// Last world matrix computed for each slot by Draw_Dummy or Draw_Lumber_EX, kept across
        /// frames.
        /// </summary>
        protected Matrix[] OLD_W;

        protected Game this_game;
        protected Model[] mod;
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        /// <summary>
        /// World-space eye position that set_effect_paramater_Lumber_i converts into model space
        /// for the shader's m_EyePos; the camera held in eyes does not use it.
        /// </summary>
        protected Vector3 eye_pos = new Vector3(0, 20, 0);
        /// <summary>
        /// World-space light position and, on the next line, light direction, both converted into
        /// model space for each part; the direction points straight down the Y axis.
        /// </summary>
        protected Vector3 light_pos = new Vector3(0, 500, 0);
        protected Vector3 light_vector = new Vector3(0f, -0.5f, 0f);

        protected bool[] flg;
        protected Vector3[] scale;
        protected Vector3[] pos;
        protected Vector3[] roll;
        protected float[] alfa;
        protected Vector3[] roll_speed;
        protected Vector4 Ia = new Vector4(0.9f, 0, 0, 1.0f);
        protected Vector4 Id = new Vector4(0.3f, 0.3f, 0.9f, 1.0f);
        protected Vector4 Ka = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        protected Vector4 Kd = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        protected int[] action_timer;
        protected Effect lamber_effect;
        protected float effect_timer = 0f;
        protected EYE_STATE eyes;
        /// <summary>
        /// Counts the updates a slot has been in use; all_act caps it at 10 and holds it at 0 while
        /// the slot is free.
        /// </summary>
        protected int[] lost_esc_timer;
        protected Vector4[] after_color;
        /// <summary>
        /// Every per-slot array gets length CX. Slots start free because a new bool array is all
        /// false.
        /// </summary>
        public MODEL_BASE(int CX, Game game, EYE_STATE E)
            : base(game)
        {
            eyes = E;
            C_MAX = CX;
            OLD_W = new Matrix[CX];
            mod = new Model[CX];
            flg = new bool[CX];
            scale = new Vector3[CX];
            pos = new Vector3[CX];
            roll = new Vector3[CX];
            alfa = new float[CX];
            roll_speed = new Vector3[CX];
            action_timer = new int[CX];
            lost_esc_timer = new int[CX];
            after_color = new Vector4[CX];
        }
        /// <summary>
        /// Example: a newly claimed slot reads 0, and after six calls it reads 6, the first value
        /// that passes Draw_Lumber_EX's "&gt; 5" test; it then stops at 10. A freed slot drops back
        /// to 0 on the next call, so a reused slot waits again.
        /// </summary>
        protected void all_act()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (flg[i])
                {
                    if (lost_esc_timer[i] < 10)
                    {
                        lost_esc_timer[i]++;
                    }
                }
                else
                {
                    lost_esc_timer[i] = 0;
                }
            }
        }
        /// <summary>
        /// Scans from index 0 and claims the first free slot, so the result is the lowest free
        /// index, or -1 when all C_MAX slots are taken; setting i to C_MAX ends the loop right
        /// after the claim.
        /// </summary>
        public virtual int set_character(Vector3 P, Vector3 R, Vector3 S)
        {
            int hai_no = -1;
            for (int i = 0; i < C_MAX; i++)
            {
                if (false == flg[i])
                {
                    flg[i] = true;
                    pos[i] = P;
                    roll[i] = R;
                    scale[i] = S;
                    hai_no = i;
                    i = C_MAX;
                }
            }
            return hai_no;
        }
        public override void Draw(GameTime gameTime)
        {

        }
        /// <summary>
        /// Ia and Id here are locals that hide the fields of the same name, so those fields keep
        /// their values while the Ka and Kd fields are overwritten. projection and view are copied
        /// as they stand at call time, so they must be set beforehand, and every named parameter
        /// must exist in the part's effect.
        /// </summary>
        public virtual void set_effect_paramater_Lumber_def(ModelMeshPart part)
        {
            Vector4 Ia = new Vector4(0.1f, 0f, 0f, 1.0f);
            Vector4 Id = new Vector4(0.1f, 0.1f, 0.1f, 1.0f);
            Ka = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            Kd = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            part.Effect.Parameters["Ia"].SetValue(Ia);             //環境光の強さ
            part.Effect.Parameters["Id"].SetValue(Id);             //拡害反射光の強さ
            part.Effect.Parameters["Ka"].SetValue(Ka);             //地だの表面の色
            part.Effect.Parameters["Kd"].SetValue(Kd);             //地だの表面の色
            part.Effect.Parameters["m_Specular"].SetValue(2.0f);   //鏡面反射の強さ
            part.Effect.Parameters["m_SpecularPower"].SetValue(1.0f);
            part.Effect.Parameters["m_SpecularColor"].SetValue(new Vector3(0.65f, 0.3f, 0.1f));
            part.Effect.Parameters["Lim_Power"].SetValue((float)0f);
            part.Effect.Parameters["Projection"].SetValue(projection);
            part.Effect.Parameters["View"].SetValue(view);
        }
        public void set_effect_paramater_Lumber(ModelMeshPart part,float BLP)
        {
        }
        /// <summary>
        /// WI is the inverse of the part's scale-rotation matrix, so the light direction, light
        /// position and eye position all end up in model space. The light position is first rotated
        /// about X by effect_timer degrees: with 90, (0,500,0) becomes about (0,0,500). CW goes to
        /// N_World unchanged.
        /// </summary>
        public void set_effect_paramater_Lumber_i(ModelMeshPart part, Matrix WI, Matrix CW)
        {
            Vector3 Li = light_vector;
            Li = Vector3.Transform(Li, WI);
            part.Effect.Parameters["LightDirection"].SetValue(Li);
            Vector3 LP = light_pos;
            LP = Vector3.Transform(LP, Matrix.CreateRotationX(MathHelper.ToRadians(effect_timer)));
            LP = Vector3.Transform(LP, WI);
            part.Effect.Parameters["LightPosition"].SetValue(new Vector4(LP, 1.0f));
            Vector3 EyP = eye_pos;
            EyP = Vector3.Transform(EyP, WI);
            part.Effect.Parameters["m_EyePos"].SetValue(new Vector4(EyP, 1.0f));
            part.Effect.Parameters["N_World"].SetValue(CW);
        }
        /// <summary>
        /// Builds the same matrix as get_W followed by translation to pos, for every used slot, and
        /// stores it in OLD_W without drawing anything.
        /// </summary>
        public void Draw_Dummy()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (flg[i])
                {
                    Matrix world = Matrix.Identity;
                    world *= Matrix.CreateScale(scale[i]);
                    world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                    world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                    world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                    world *= Matrix.CreateTranslation(pos[i]);

                    OLD_W[i] = world;
                }
            }
        }
        #region 2010/6/6 以上
        /// <summary>
        /// Scale, then X, Y and Z rotations in degrees, with no translation, so the inverse taken
        /// in Draw_Lumber_EX undoes only scale and rotation.
        /// </summary>
        public virtual Matrix get_W(int i)
        {
            Matrix world = Matrix.Identity;
            world *= Matrix.CreateScale(scale[i]);
            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
            return world;
        }
        public virtual void Draw_Lumber_plus()
        {

        }
        #endregion
        /// <summary>
        /// Draws each mesh part of every used slot that has a loaded model, using the first pass of
        /// the effect's current technique.
        /// </summary>
        public void Draw_Lumber_EX(int num)
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (flg[i] == true && mod[i] != null)
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        int base_num = 0;
                        int hyou = 0;
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            // The effect and its pass are begun before parameters are set;
                            // CommitChanges further down pushes those later changes before the
                            // draw call.
                            part.Effect.Begin();
                            part.Effect.CurrentTechnique.Passes[hyou].Begin();
                            base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                            base.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                            base.GraphicsDevice.Indices = mesh.IndexBuffer;
                            part.Effect.Parameters["alfa"].SetValue(1f);
                            Matrix world = Matrix.Identity;
                            Matrix world_i = Matrix.Identity;
                            Matrix world_n = Matrix.Identity;

                            world = get_W(i);
                            // The inverse is taken before the translation is appended, so the
                            // light and eye transforms ignore pos.
                            world_i = Matrix.Invert(world);
                            world *= Matrix.CreateTranslation(pos[i]);
                            // world_n adds effect_timer to each axis angle and leaves out scale;
                            // it feeds only N_World, never World.
                            world_n *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X + effect_timer));
                            world_n *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y + effect_timer));
                            world_n *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + effect_timer));
                            world_n *= Matrix.CreateTranslation(pos[i]);

                            part.Effect.Parameters["World"].SetValue(world);
                            OLD_W[i] = world;
                            set_effect_paramater_Lumber_i(part, world_i, world_n);
                            part.Effect.CommitChanges();
                            // Draws only once the slot has been in use for more than five all_act
                            // calls; Begin and End and the stream reset still run on every frame.
                            if (lost_esc_timer[i] > 5)
                            {
                                base.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, base_num, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            }

                            // Unbinds streams 0 and 1 after each part, so later draws start with
                            // no vertex source bound.
                            base.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);
                            base.GraphicsDevice.Vertices[1].SetSource(null, 0, 0);
                            part.Effect.CurrentTechnique.Passes[hyou].End();
                            part.Effect.End();
                        }
                    }
                }
            }
        }

        protected virtual void set_view()
        {
            // Looks from the eye position toward the origin with +X as the up direction.
            view = Matrix.CreateLookAt(eyes.get_eye_pos(), new Vector3(0, 0, 0), new Vector3(1, 0, 0));
        }
        /// <summary>
        /// Writes the current camera view from eyes into the effects of every loaded model, free
        /// slots included, replacing the view copied in by set_effect_paramater_Lumber_def.
        /// </summary>
        protected virtual void check_view()
        {
            for (int i = 0; i < C_MAX; i++)
            {
                if (mod[i] != null)
                {
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            part.Effect.Parameters["View"].SetValue(eyes.get_view());
                        }
                    }
                }
            }
        }
        public Vector3 get_pos(int i)
        {
            return pos[i];
        }
        /// <summary>
        /// Clears only the flag; position, rotation and scale stay until the next set_character
        /// overwrites them, and lost_esc_timer resets on the next all_act.
        /// </summary>
        public virtual void void_character(int i)
        {
            flg[i] = false;
        }
        public virtual void Draw_Emi()
        {
        }
        public bool get_flg(int i)
        {
            return flg[i];
        }
        public virtual void set_effect_paramater_powder_def(ModelMeshPart part)
        {
            part.Effect.Parameters["Projection"].SetValue(projection);
            part.Effect.Parameters["View"].SetValue(view);
        }
        public void set_effect_paramater_powder(ModelMeshPart part,float BLP)
        {
        }
        /// <summary>
        /// Converts only the light direction into model space, in the same way
        /// set_effect_paramater_Lumber_i does.
        /// </summary>
        public virtual void set_effect_paramater_powder_i(ModelMeshPart part, Matrix WI)
        {
            Vector3 Li = light_vector;
            Li = Vector3.Transform(Li, WI);
            part.Effect.Parameters["LightDirection"].SetValue(Li);
        }
        public int get_MAX()
        {
            return C_MAX;
        }



    }
}
