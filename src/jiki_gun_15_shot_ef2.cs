/*
 * Runs a pool of short-lived instanced effect particles. set_obj places one particle at Z = 0 with
 * a jittered Z rotation and a random spin vector. Each frame the particles slow sideways, sink
 * along Z and fade with their remaining life. Finished particles are swapped out of the live
 * range, and the rest are drawn in one InverseSourceAlpha-blended pass. LoadContent must run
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
    internal class jiki_gun_15_shot_ef2 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// Spawn cap through targetObjectCount; the pool array itself holds MAX entries.
        /// </summary>
        public const int InitialGameObjectCount = 50; //最大描画数
        protected const int MAX = 60;                 //最大発生数
        private int targetObjectCount = InitialGameObjectCount;
        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Entries [0, gameObjectCount) are live; void_obj keeps retired ones just past that range.
        /// </summary>
        private jiki_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;

        private Model mod;//任意のモデル
        private InstancedModel instancedModel;//インスタンスモデル
        /// <summary>
        /// Sized to 50 and regrown in drawing when a model part allows more instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];//シェーダー受渡場所
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        private Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];//インスタンスデータ
        private All_effect all_e;

        private Vector3 jiki_pos = new Vector3(0,0,0);
        //---------------------コンストラクタ
        public jiki_gun_15_shot_ef2(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            DrawOrder = 65;//描画順
        }
         //------------------------functions
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// ロード-------------------------------------
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/shot_effect");//モデル
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/shot_effect_in");//モデル
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing);//インスタンス指定
            // Until this runs, gameObjects is null and set_obj cannot be used.
            InitializeGameObjects();//初期化
        }
        //--------------------------初期化関数
        private void InitializeGameObjects()
        {
            //格納場所保存
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        /// <summary>
        /// Only r.Z is read, as the base Z rotation.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            Vector3 set_pos = P;
            // Particles start in the Z = 0 plane.
            set_pos.Z = 0;
            set_pos.Y = set_pos.Y + 0;

            float cnt = 1;
            for (float i = 0; i < cnt; i++)
            {
                // The loop runs once, so each call adds at most one particle, and none once 50 are
                // live.
                if (gameObjectCount < targetObjectCount)//最大発生数以内
                {
                    //色
                    Vector3 set_color = new Vector3(0.6F,-0.5F, 0.4F);
                    Vector4 set_move_roll = Vector4.Zero;
                    // Z rotation is r.Z plus a random offset of -4 up to 4.
                    set_move_roll.Z += ((float)rnd.NextDouble() - 0.5F) * 8.0F + r.Z;//回転
                    // X and Y spin in -10..10 and Z in -2..2, since Next's upper bound is
                    // exclusive.
                    Vector3 set_SV = new Vector3(rnd.Next(-10, 11), rnd.Next(-10, 11), rnd.Next(-2, 3));
                    
                    if (gameObjectCount < targetObjectCount)// 最大描画数以内
                    {
                        //------発生
                        gameObjects[gameObjectCount++].set_obj(set_pos, 40,3.5F/*speed*/, 0/*average*/, set_color/*color*/,
                            set_move_roll,/*移動方向ベクトルX:Y:Z*/ set_SV,
                            new Vector4(1.0F, 1.0F, 1.0F, 1.0F)//不透明度
                            );
                        // HP 1, damage 55 and hit size are stored on the particle.
                        gameObjects[gameObjectCount - 1].set_HP(1);//HP設定
                        gameObjects[gameObjectCount - 1].set_damage(55);                        
                        gameObjects[gameObjectCount - 1].set_hit_size(
                            new Vector4(1, 0, 0, 10) );//判定大きさXZ高さ
                    }
                }
            }
        }
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }
         //-------------------Update事実上の毎フレーム呼ばれるメインの関数
        public override void Update(GameTime gameTime)
        {
            // dt is not used; each particle's Update gets a fixed step of 1, so motion is per
            // frame.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;


            UpdateGameObjects(dt);//移動
        }
        //----------------------更新系-------------------------
        private void UpdateGameObjects(float dt)
        {
            // i advances only on survival; a removal swaps the last live particle into slot i,
            // which is then checked.
            for (int i = 0; i < gameObjectCount; )
            {
                if(gameObjects[i].Update(1F,eye))
                {
                    // Sideways speed decays geometrically, e.g. 10 becomes 9, then 8.1, and about
                    // 3.5 after 10 frames.
                    gameObjects[i].Velocity.X *= 0.9F;
                    if (gameObjects[i].Velocity.Z > -0.4F)
                    {
                        // Z speed drops 0.05 per frame while above -0.4, so from 0 it settles at
                        // about -0.4 after roughly 8 frames.
                        gameObjects[i].Velocity.Z  -= 0.05F;
                    }
                    // Alpha equals the remaining life fraction and is sent to the shader as-is.
                    gameObjects[i].color.W = gameObjects[i].LifeTime/gameObjects[i].LifeTime_def;
                    i++;
                }
                else
                {
                    void_obj(i);
                }
            }
            // Trims the live count back under the cap if it was lowered.
            if(targetObjectCount < gameObjectCount){ gameObjectCount = targetObjectCount; };//Max 以下に収める
        }
        /// <summary>
        /// Swap-with-last removal in constant time; particle order is not preserved.
        /// </summary>
        private void void_obj(int i)//任意のオブジェクトの発生を停止
        {
            jiki_shot_01_obj g = gameObjects[i];//保存
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = g;
        }
        public int get_max()
        {
            return gameObjectCount;
        }

        //----------------------DRAW-----------------------
        public override void Draw(GameTime gameTime)
        {
            // No draw work when nothing is live.
            if (gameObjectCount < 1) { return; }//何も有りません
            //--------普通にドロー
            DrawGameObjects();
        }
        //----------------------描画系-------------------------
        private void DrawGameObjects()
        {
            // Sets the blend mode before drawing and again afterwards, so drawing ends in the same
            // state it uses.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            DrawGameObjectsWithShaderInstancing(1F);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            //-------インスタンス描画
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Grows all three buffers together so they stay the same length.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                // Uses the default Begin, unlike the technique-indexed Begin_tec in the laser
                // shot.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int k = 0; k < gameObjectCount; )
                {
                    // Batches never exceed MaxInstances, e.g. 50 live and a limit of 20 give 20,
                    // 20 and 10.
                    int size = Math.Min(gameObjectCount - k, part.MaxInstances);
                    for (int j = 0; j < size; j++,k++)
                    {
                        //データを格納、ここで視点、座標を図る
                        instanceParam0[j].X = gameObjects[k].Position.X;
                        instanceParam0[j].Y = gameObjects[k].Position.Y;
                        instanceParam0[j].Z = gameObjects[k].Position.Z;
                        instanceParam0[j].W = gameObjects[k].Scale * scl;
                        instanceParam1[j].X = gameObjects[k].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[k].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[k].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[k].Rotation;
                        instanceParam2[j].X = gameObjects[k].color.X;
                        instanceParam2[j].Y = gameObjects[k].color.Y;
                        instanceParam2[j].Z = gameObjects[k].color.Z;
                        // Alpha comes straight from the fade set in UpdateGameObjects.
                        instanceParam2[j].W = gameObjects[k].color.W;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Parameter changes made after the effect has begun only take effect once
                    // committed.
                    effect.CommitChanges();
                    part.Draw(size);
                }
                part.End();
            }
        }
        /// <summary>
        /// Returns 0 for every input.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
