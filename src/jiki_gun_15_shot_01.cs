/*
 * Runs a pool of laser shots drawn with shader instancing, each carrying a 150-unit hit segment
 * that hit_check_damage_sord tests points against. set_obj spawns at most one shot per call, sets
 * its HP, damage and hit size, and asks shot_ef for a trail effect. Update moves each live shot
 * along its velocity rotated by move_roll.Z, keeps the hit segment aligned, and sprays light
 * effects early in its life; finished shots are swapped past the live range. The constructor adds
 * three helper components to game.Components, which update and draw them; LoadContent must run
 * before set_obj because it creates the pool array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

using InstancePipeline;

namespace jalvaNex
{
    internal class jiki_gun_15_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Caps live shots through targetObjectCount; hit_check_damage_sord also reuses it as a
        /// chip count and as a base value passed to chip.set_obj.
        /// </summary>
        public const int InitialGameObjectCount = 20;//最大描画数
        /// <summary>
        /// Sizes the pool array, so it must stay at least targetObjectCount; it also bounds random
        /// ranges in the hit effects.
        /// </summary>
        protected const int MAX = 30;                 //最大発生数
        /// <summary>
        /// set_obj refuses to spawn once gameObjectCount reaches this, and UpdateGameObjects trims
        /// the count back to it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Entries [0, gameObjectCount) are live; void_obj parks retired entries just past that
        /// range.
        /// </summary>
        private enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;//任意のモデル
        private InstancedModel instancedModel;//インスタンスモデル
        /// <summary>
        /// Start at 50 entries and are regrown in DrawGameObjectsWithShaderInstancing when a model
        /// part allows more instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount+30];//シェーダー受渡場所
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount+30];
        private Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount+30];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];//インスタンスデータ
        private int ef_timer = 0;
        private All_effect all_e;
        private jiki_02_shot_01_effect effect;
        private Chip_effect_01 chip;
        private jiki_gun_15_shot_ef shot_ef;
        //---------------------コンストラクタ
        public jiki_gun_15_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            effect = new jiki_02_shot_01_effect(game, E,AL,Random_Seed);
            // Registered components get their own Update and Draw calls from the game; this class
            // only spawns into them.
            game.Components.Add(effect);
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            shot_ef = new jiki_gun_15_shot_ef(game, E, AL, Random_Seed);
            game.Components.Add(shot_ef);
            DrawOrder = 65;//描画順
        }
        //------------------------functions
        protected override void Dispose(bool disposing)
        {
            // The helpers were created by this component, so it disposes them alongside itself.
            effect.Dispose();
            chip.Dispose();
            shot_ef.Dispose();
            base.Dispose(disposing);
        }
        /// ロード-------------------------------------
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");//モデル
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");//モデル
            // Shader instancing matches the ShaderInstanceParams arrays filled in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing);//インスタンス指定
            // The pool is only allocated here, so spawning before content loads would index a null
            // array.
            InitializeGameObjects();//初期化
        }
        //--------------------------初期化関数
        private void InitializeGameObjects()
        {
            //格納場所保存
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 r,float d,float s)
        {
            // If 20 shots are already live, nothing is spawned and no trail is requested either.
            Vector3 set_pos = P;
            // Shots live at Z = 0; hit_check_damage_sord still rejects points by their Z distance
            // from this plane.
            set_pos.Z = 0;

            // Both loops run exactly once, so each call yields one shot.
            float cnt = 1;
            for (float i = 0; i < cnt; i++)
            {
                if (gameObjectCount < targetObjectCount)//最大発生数以内
                {
                    // Multiplied by s before use, e.g. s = 2 gives (0, 0.04, 0).
                    Vector3 set_scale_speed = new Vector3(0, 0.02f, 0);
                    //色
                    Vector4 set_r = new Vector4(r.X, r.Y + ((Int16)rnd.Next(-180,180)), r.Z, 0);
                    // Random spin on Y in -10..10, since Next's upper bound is exclusive.
                    Vector3 r_set_vector = new Vector3(0, ((Int16)rnd.Next(-10, 11)), 0);
                    for (float j = 0; j < 1; j++)
                    {
                        if (gameObjectCount < targetObjectCount)// 最大描画数以内
                        {
                            //------発生
                            gameObjects[gameObjectCount++].set_obj(set_pos, 15, 
                                0.5f/*speed*/,0/*average*/,
                                set_scale_speed*s,/*移動方向ベクトルX:Y:Z*/
                                set_r,//回転
                                r_set_vector, //回転ベクトル
                                new Vector4(1, 0.85F, 0.3F, 1)//不透明度
                                );
                            // HP can be lowered through set_damage.
                            gameObjects[gameObjectCount - 1].set_HP(400);//HP設定 400
                            float dm = 1000;
                            // hit_check_damage_sord adds this amount once for every overlapping
                            // shot.
                            gameObjects[gameObjectCount - 1].set_damage(dm);
                            float shs = gameObjects[gameObjectCount - 1].Scale;
                            shs *= 2.5f;
                            // X is 2.5 times the current scale and Y half of that, e.g. scale 2
                            // gives (5, 2.5, r.Z, 50150.5).
                            gameObjects[gameObjectCount - 1].set_hit_size(
                                new Vector4(shs, shs*0.5f, set_r.Z, 50150.5F));//判定大きさXZ高さ
                        }
                    }
                    //残像
                    shot_ef.set_obj(set_pos, new Vector3(0, 0, set_r.Z));

                }
            }
        }
        //-------------------Update事実上の毎フレーム呼ばれるメインの関数
        public override void Update(GameTime gameTime)
        {
            // dt is not passed on; each shot's Update gets a fixed step of 1, so motion is per
            // frame.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);//移動
            // Counts 1 to 100, then wraps to 0 on the frame it passes 100.
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
        }
        //----------------------更新系-------------------------
        private void UpdateGameObjects(float dt)
        {
            // i advances only when a shot survives; after a removal the shot swapped into slot i
            // is examined in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if(gameObjects[i].Update(1F,eye))
                {
                    Vector3 ms = gameObjects[i].Velocity;
                    // CreateRotationZ takes radians, so move_roll.Z is an angle in radians.
                    ms = Vector3.Transform(ms, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += ms;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // Z rotation is overwritten from move_roll.Z each frame rather than
                    // accumulated like X and Y.
                    gameObjects[i].RotateAxis.Z  = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
                    Vector3 hit_vector = new Vector3(0, 150, 0);
                    hit_vector = Vector3.Transform(hit_vector, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    // The segment starts at Position and is 150 long, e.g. move_roll.Z = π/2 turns
                    // (0,150,0) into (-150,0,0).
                    gameObjects[i].sord_vector = hit_vector;
                    if (gameObjects[i].Scale < 6)
                    {
                        // Grows by 3 per frame until it reaches 6 or more, e.g. 4 becomes 7 and
                        // then stops.
                        gameObjects[i].Scale += 3;
                    }

                    // Lights spawn only while LifeTime is above 85% of LifeTime_def, e.g. a
                    // LifeTime_def of 15 allows LifeTime 15, 14 and 13.
                    if (gameObjects[i].LifeTime % 1 == 0 && gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.85F)
                    {
                        float cnt = 3;
                        ms.Normalize();
                        // Length 0 or 1, spun by a random angle of -180..179 degrees, giving a
                        // small sideways jitter shared by the three lights.
                        Vector3 gosei_rnd = new Vector3(0, rnd.Next(0, 2), 0);
                        gosei_rnd = Vector3.Transform(gosei_rnd, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180,180))));
                        for (float c = 0; c < cnt; c++)
                        {
                            // Lights line up along the shot's direction at roughly 10, 20 and 30
                            // units, each distance varied by up to ±2 per step.
                            Vector3 vec = ms * (10 + rnd.Next(-2, 3)) * (c + 1) + gosei_rnd;
                            // Farther lights shrink: length 10 gives 1, length 30 gives about
                            // 0.33, and anything under 8 is capped at 1.25.
                            float hikaku_zahyou = 10 / vec.Length();
                            if (hikaku_zahyou > 1.25f) { hikaku_zahyou = 1.25f; }
                            float sz_rnd = (((float)rnd.NextDouble() - 0.5f) * 45.0f);
                            // Base size is 2 up to 4 before the distance factor.
                            float sz = (2 + (float)rnd.NextDouble() * 2.0f) *hikaku_zahyou;
                            all_e.light_01.set_obj(gameObjects[i].Position + vec,  //スケール/fps倍率
                                1.0F, new Vector3(0, 0.35F, 0), new Vector3(0, 0, sz_rnd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                Vector3.Zero,
                                sz, -sz * 0.08f,/*fn/green/blue/alpha*/new Vector4(1.0F, 0.45F, 0.2F, 0.2F));
                        }

                    }

                    // Counts down once per surviving frame, which drives the fade in drawing and
                    // the hit window.
                    gameObjects[i].LifeTime--;
                    i++;
                }
                else
                {
                    // set_bom runs before void_obj because void_obj moves a different shot into
                    // index i.
                    if(gameObjects[i].HP < 0)
                    {
                        set_bom(i,0,Vector3.Zero);
                    }
                    void_obj(i);
                }
            }

            // Keeps the live count within the cap even after targetObjectCount has been lowered.
            if(targetObjectCount < gameObjectCount){ gameObjectCount = targetObjectCount; };//Max 以下に収める
        }

        /// <summary>
        /// Swaps with the last live shot and shrinks the count, e.g. with 5 live and i = 1, shot 4
        /// moves to slot 1 and the old slot 1 sits at index 4.
        /// </summary>
        private void void_obj(int i)//任意のオブジェクトの発生を停止
        {
            enemy_02_shot_01_obj g = gameObjects[i];//保存
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = g;//発生数調整
        }
        private void set_bom(int i, int ht, Vector3 TP)//破壊
        {
        }
        //HIT check
        public float hit_check_damage_sord(Vector3 P, Vector4 H,float D)
        {
            // Sums the damage of every live shot whose segment passes within reach of point P; H.X
            // is the probe radius and H.W selects the hit type.
            float hit = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float aa = P.Z - gameObjects[i].Position.Z;
                // Cheap Z rejection before the segment test; get_hit_range() plus H.X squared is
                // the allowed squared Z gap.
                if (aa * aa > gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    continue;
                }
                // Only shots in the first 20% of their life can hit, e.g. with LifeTime_def 15
                // only LifeTime above 12.
                if (!(gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.8F)) { continue; }

                Vector3 V = gameObjects[i].sord_vector;
                Vector3 d = P - gameObjects[i].Position;

                // Projects d onto V and divides by |V|², so t is the closest point's fraction
                // along the segment, e.g. d = (0,75,0) gives t = 0.5.
                float t = (V.X * d.X + V.Y * d.Y + V.Z * d.Z)/(V.X*V.X+V.Y*V.Y+V.Z*V.Z);
                // Points whose closest position lies at or beyond either end of the segment are
                // skipped.
                if (t > 0 && t < 1)
                {
                    Vector3 a;
                    a.X = t * V.X;
                    a.Y = t * V.Y;
                    a.Z = t * V.Z;
                    // vv is the perpendicular offset from the segment to P.
                    Vector3 vv = d - a;
                    // Hit when that squared distance is below H.X² plus (Scale/2)², e.g. H.X = 2
                    // and Scale 6 give 13, about 3.6 units.
                    if (vv.LengthSquared() < H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale*0.25F)
                    {
                        hit += gameObjects[i].damage;
                        //エフェクト

                        float hit_value = H.W;
                        //hit_checkの角度
                        float type_0 = all_e.get_hit_type(0, hit_value);
                        //詳細
                        Vector3 atari_pos = P - (gameObjects[i].Position + V * t);
                        //向きベクトル
                        Vector3 se = Vector3.Zero;
                        /////////
                        if (type_0 == 1.0F)
                        {
                            // Heavy burst when type_0 is exactly 1.0: 10 + 20 + 15 chips and two
                            // large flashes. Any other value gives two small flashes only.
                            for (int j = 0; j < 10; j++)
                            {
                                // Tight spread of 180 ±7.5 degrees; the next two bursts widen to
                                // ±45 and ±120.
                                float set_z = 180 + (((float)rnd.NextDouble() - 0.5F) * 15.0F);
                                chip.set_obj(gameObjects[i].Position + V * t, 1,
                                    40 + (Int16)rnd.Next(0, MAX), 1.5F + (float)rnd.NextDouble(), -0.01F,
                                    new Vector3(0, 0.2F + (float)rnd.NextDouble() * 0.5F, 0),
                                    new Vector4(0, 0, set_z, 0),
                                    new Vector4(1.25f, 0.3f, 0.1f, 1));
                            }
                            // Reuses InitialGameObjectCount as a count, so this burst emits 20
                            // chips.
                            for (int j = 0; j < InitialGameObjectCount; j++)
                            {
                                float set_z = 180 + (((float)rnd.NextDouble() - 0.5F) * 90.0F);
                                chip.set_obj(gameObjects[i].Position + V * t, 1,
                                    InitialGameObjectCount + (Int16)rnd.Next(0, MAX/2), 1.5F + (float)rnd.NextDouble(), -0.01F,
                                    new Vector3(0, 0.2F + (float)rnd.NextDouble() * 0.2F, 0),
                                    new Vector4(0, 0, set_z, 0),
                                    new Vector4(1.0f, 0.4f, 0.0f, 1));
                            }
                            for (int j = 0; j < 15; j++)
                            {
                                float set_z = 180 + (((float)rnd.NextDouble() - 0.5F) * 240.0F);
                                chip.set_obj(gameObjects[i].Position + V * t, 1,
                                    InitialGameObjectCount + (Int16)rnd.Next(0, MAX/3), 0.8F + (float)rnd.NextDouble(), -0.0F,
                                    new Vector3(0, 0.4F + (float)rnd.NextDouble() * 0.45F, 0),
                                    new Vector4(0, 0, set_z, 0),
                                    new Vector4(1.0f, 0.8f, 0, 1));
                            }
                            float cnt = 2;
                            // One random rotation is shared by both flashes.
                            float sz_rnd = (((float)rnd.NextDouble() - 0.5f) * 45.0f);
                            for (float c = 0; c < cnt; c++)
                            {
                                // Flash size runs 6.75 to 11.25, against 1.5 to 2.5 in the other
                                // branch.
                                float sz = (1.5f + (float)rnd.NextDouble() * 1.0f) * 4.5f;
                                all_e.light_01.set_obj(gameObjects[i].Position + V * t,  //スケール/fps倍率
                                    0.8F, new Vector3(0, 0.35F, 0), new Vector3(0, 0, sz_rnd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                    Vector3.Zero,
                                    sz, -sz * 0.1F,/*fn/green/blue/alpha*/new Vector4(1.0F, 0.4F, 0.15F, 0.2F));
                            }
                        }
                        else
                        {
                            float cnt = 2;
                            float sz_rnd = (((float)rnd.NextDouble() - 0.5f) * 45.0f);
                            for (float c = 0; c < cnt; c++)
                            {
                                float sz = (1.5f + (float)rnd.NextDouble() * 1.0f) * 1.0f;
                                all_e.light_01.set_obj(gameObjects[i].Position + V*t,  //スケール/fps倍率
                                    0.8F, new Vector3(0, 0.35F, 0), new Vector3(0, 0, sz_rnd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                    Vector3.Zero,
                                    sz, -sz * 0.1F,/*fn/green/blue/alpha*/new Vector4(1.0F, 0.4F, 0.15F, 0.2F));
                            }
                        }

                    }
                }
            }
            if (hit > 0) { return hit; }
            return 0;
        }
        /// <summary>
        /// Gives the live count; live indices for the getters below run from 0 to this value minus
        /// one.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 rt = Vector3.Zero;
            // Returns Vector3.Zero when i is past the live count.
            if (i <= gameObjectCount)
            {
                rt = gameObjects[i].Position;
            }
            return rt;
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
            return 0;
        }
        /// <summary>
        /// Lowers HP by D; if HP is below zero when the shot's Update ends it, set_bom runs.
        /// </summary>
        public void set_damage(int i,float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }
        //----------------------DRAW-----------------------
        public override void Draw(GameTime gameTime)
        {
            // Skips both draw passes when no shot is live.
            if (gameObjectCount < 1) { return; }//何も有りません
            //--------普通にドロー
            DrawGameObjects();
        }
        //----------------------描画系-------------------------
        private void DrawGameObjects()
        {
            // First pass: technique 0, scale 0.6 and alpha 0.2.
            DrawGameObjectsWithShaderInstancing(0.6f, 0, 0.2f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;//全方位光
            // Second pass: technique 1, scale 1.8 and full alpha, with additive destination
            // blending.
            DrawGameObjectsWithShaderInstancing(1.8F,1, 1f);
            // Restores the InverseSourceAlpha destination blend for components drawn later.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf)
        {
            //-------インスタンス描画
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Grows the three buffers together so they stay the same length.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);
                for (int k = 0; k < gameObjectCount; )
                {
                    // Draws in batches no larger than MaxInstances, e.g. 20 live and a limit of 12
                    // give batches of 12 and 8.
                    int size = Math.Min(gameObjectCount - k, part.MaxInstances);
                    for (int j = 0; j < size; j++, k++)
                    {
                        //データを格納、ここで視点、座標を図る
                        instanceParam0[j].X = gameObjects[k].Position.X;
                        instanceParam0[j].Y = gameObjects[k].Position.Y;
                        instanceParam0[j].Z = gameObjects[k].Position.Z;
                        // W packs the pass scale factor into the position slot.
                        instanceParam0[j].W = gameObjects[k].Scale * scl;
                        instanceParam1[j].X = gameObjects[k].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[k].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[k].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[k].Rotation;
                        instanceParam2[j].X = gameObjects[k].color.X;
                        instanceParam2[j].Y = gameObjects[k].color.Y;
                        instanceParam2[j].Z = gameObjects[k].color.Z;
                        // Alpha fades with the remaining life fraction and the pass alpha, e.g.
                        // half life in pass 0 gives color.W × 0.5 × 0.2.
                        instanceParam2[j].W = gameObjects[k].color.W * (gameObjects[k].LifeTime / gameObjects[k].LifeTime_def) * alf;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Parameter changes made after the effect has begun only reach the GPU once
                    // committed.
                    effect.CommitChanges();
                    // Only the first size entries of the buffers are drawn.
                    part.Draw(size);
                }
                part.End_tec(tec);
            }
        }

        /// <summary>
        /// Returns 0 for every input; collision with these shots goes through
        /// hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
