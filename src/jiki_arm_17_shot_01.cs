/*
 * Manages a pool of up to 200 player shots drawn with one instanced model. set_obj launches a shot
 * at Z = 0 and starts a light and a bomb effect through the shared All_effect. Each Update speeds
 * up and enlarges live shots up to caps. It removes any shot whose Update returns false, first
 * bursting it into three chips if its HP is below zero. hit_check_damage tests one target against
 * every live shot, bursts and damages each shot it touches, and returns their summed damage. The
 * chips come from a Chip_effect_01 that this component creates, registers with the game and
 * disposes along with itself.
 */
using System;
using System.Linq;

using DX = Microsoft.DirectX;
using DI = Microsoft.DirectX.DirectInput;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using InstancePipeline;

using ST = Microsoft.Xna.Framework.Graphics.StencilOperation;
using CF = Microsoft.Xna.Framework.Graphics.CompareFunction;

namespace jalvaNex
{
    class jiki_arm_17_shot_01 : DrawableGameComponent
    {

        public const int InitialGameObjectCount = 200;    // 初期化
        protected const int MAX = 210;  // 表示の最大数

        EYE_STATE eye;
        Game this_game;

        private jiki_shot_01_obj[] gameObjects = null;
        int gameObjectCount = 0;

        Random rnd = null;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Ceiling on live shots. MAX (210) leaves ten array slots that this ceiling keeps unused.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;


        All_effect all_e;

        Chip_effect_01 chip;
        /// <summary>
        /// These buffers start at 50 entries and grow to a part's MaxInstances when drawing needs
        /// more.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        public jiki_arm_17_shot_01(Game game, EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // The chip component is added to game.Components, so the game updates and draws it
            // separately. This class only feeds it through set_bom.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // Lower than the bomb effect's 80, so shots draw before it.
            DrawOrder = 65;

        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the chip component first, then the base component.
            chip.Dispose();

            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {


            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            
            InitializeGameObjects();

        }
        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;

        }

        public void set_obj(Vector3 P, Vector3 r, float d_col)
        {
            // Shots start on the Z = 0 plane whatever Z the caller passes. Adding 0 leaves Y
            // unchanged.
            P.Z = 0;
            P.Y += 0;

            float kz = 1;
            // kz is 1, so the body runs once per call. The inner count check repeats the outer
            // one.
            for (float k = 0; k < kz; k++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 col = new Vector4(1.5f, 0.5f, 0.25f, 1);

                    Vector3 vel = new Vector3(0, 1.25f, 0);
                    Vector4 roll = Vector4.Zero;
                    // Roll Z is the caller's r.Z plus a random offset in [-2.5, 2.5).
                    roll.Z += r.Z + (((float)rnd.NextDouble() - 0.5f) * 5);

                    // Spin about Y is random in [0, 30).
                    Vector3 spin = new Vector3(0, ((float)rnd.NextDouble() * 30), 0);
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 600, 2f, 0f, vel, roll, spin, col);
                        // After the post-increment, the newest shot sits at gameObjectCount - 1.
                        // It gets HP 1 and damage 300, which is the amount hit_check_damage adds
                        // each time this shot is touched.
                        gameObjects[gameObjectCount - 1].set_HP(1);
                        gameObjects[gameObjectCount - 1].set_damage(300);
                        //大爆発の判定用
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3.5f, 0f, 0f, 10));



                        float All_boms = 1;
                        float ss_angle = ((float)rnd.NextDouble() * 180);
                        // All_boms is 1, so one light is spawned, with angle 360 / 1 * 0 +
                        // ss_angle, which is just ss_angle in [0, 180).
                        for (float p3 = 0; p3 < All_boms; p3++)
                        {
                            // c_size falls in [0.2, 2.6). A draw of 0.5 gives (0.5 + 3) * 0.4 =
                            // 1.4, and -0.14 is passed alongside it.
                            float c_size = (0.5f + (float)rnd.NextDouble() * 6) * 0.4f;
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3, new Vector3(0, 0, 0), new Vector3(0, 0, 360 / All_boms * p3 + ss_angle), Vector3.Zero, c_size, -c_size * 0.1f, new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                        }



                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1f, 0.5f));


                    }
                }

            }


        }



        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }



        public override void Update(GameTime gameTime)
        {

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;   // 経過時間
            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {


            // 実行中のオブジェクト全てを更新する
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1f,eye))
                {
                    // Speeds up 10% per frame while Y is under 3. The check comes before the
                    // multiply, so the value overshoots. Starting from 1.25, for example, ten
                    // steps reach about 3.24.
                    if (gameObjects[i].Velocity.Y < 3f)
                    {
                        gameObjects[i].Velocity.Y *= 1.1f;
                    }
                    // Grows 8% per frame while under 3.5, and hit_size.X tracks it at 1.2 times
                    // the scale. Starting from a scale of 2, for example, eight steps reach about
                    // 3.70, giving a hit_size.X of about 4.44.
                    if (gameObjects[i].Scale < 3.5f)
                    {
                        gameObjects[i].Scale *= 1.08f;
                        gameObjects[i].hit_size.X = gameObjects[i].Scale * 1.2f;
                    }
                    // まだ表示中
                    i++;
                }
                else
                {
                    // 時間切れになったので非表示に設定
                    if (gameObjects[i].HP < 0)
                    {
                        //爆発する

                        set_bom(i);
                    }
                    // i is not advanced, so the shot moved into slot i is updated in this same
                    // pass.
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;

            }
        }
        /// <summary>
        /// Moves the last live shot into slot i and parks the removed one just past the live range,
        /// where set_obj reuses it. Live order is not kept.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }
        private void set_bom(int i)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;
            for (int j = 0; j < 3; j++)
            {
                // chip_roll is 180 ± 72.5, so the chip angles fall in [107.5, 252.5).
                float chip_roll = 180 + (((float)rnd.NextDouble() - 0.5f) * 145);
                // Random ranges per chip: third argument 15 to 35 (Next's upper bound of 21 is
                // exclusive), fourth 1.5 to 2.7, and upward Y 0.3 to 0.75. Each chip uses the
                // shot's colour with alpha 0.8.
                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 21), 1.5f + (float)rnd.NextDouble() * 1.2f, -0.01f, new Vector3(0, 0.3f + (float)rnd.NextDouble() * 0.45f, 0), new Vector4(0, 0, chip_roll, 0), col);
                
            }
        }
        //条件付きで当たった時だけ呼び出す
        //大爆発の判定でも使う
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // With no live shots, 0 is returned at once.
            if (gameObjectCount == 0)
            {
                return 0f;
            }
            float damage = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {

                //Zで判定して距離が遠かったらはじく
                {
                    float dz = P.Z - gameObjects[i].Position.Z;
                    // A quick Z check against the same squared threshold used below: the shot's
                    // hit range plus the target radius H.X squared. With H.X = 2 and a hit range
                    // of 12, the threshold is 16, so a Z gap over 4 skips the shot.
                    if (dz * dz > gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        continue;
                    }
                }
                Vector3 diff = gameObjects[i].Position - P;

                Vector2 diff_xy = new Vector2(diff.X, diff.Y);



                // The full test uses only the X and Y distance, since Z was screened above.
                // Comparing squared values avoids a square root.
                if (diff_xy.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // A touched shot bursts and loses D HP but stays in the pool.
                    // UpdateGameObjects handles its removal.
                    set_bom(i);
                    // Damage adds up over every touched shot: two shots of 300 return 600.
                    damage += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
                }

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;

            }

            // A total at or below zero is reported as 0.
            if (damage > 0)
            {
                return damage;
            }

            return 0f;
        }
        //敵の最大数取得
        public int get_max()
        {
            // Returns the live shot count, which callers use as the bound for the indexed getters.
            return gameObjectCount;
        }
        //敵の座標取得
        public Vector3 get_pos(int i)
        {

            Vector3 pos = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero without reading the array.
            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;

            }
            return pos;
        }


        public Vector4 get_hit_size(int i)
        {

            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }

            return 0f;
        }

        public void set_damage(int i, float D)
        {

            // Subtracts D from the indexed shot's HP. Indices above gameObjectCount are ignored.
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();

        }

        private void DrawGameObjects()
        {
            // The first pass draws at 60% scale with destination factor SourceColor. The second
            // adds a full-scale copy on top with One, so each shot is drawn twice.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            this.DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            this.DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < batchSize; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        // Unlike the bomb effect, W carries each shot's own Rotation.
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        i++;

                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(batchSize);

                }

                part.End();


            }

        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
             // Returns 0 for any input. Hit testing in this class goes through hit_check_damage.
             return 0f;
        }
    }
}
