/*
 * Keeps a pool of up to 800 star-shaped effect objects and draws them with hardware instancing in
 * one additive pass. set_obj writes new objects into the first free slot of a fixed array. Each
 * frame, Update moves every live object along its rotated velocity, spins it, changes its scale
 * and fades its alpha by remaining life. Dead objects are swapped past the live count. LoadContent
 * must run before set_obj or Update, because that is where the array is allocated. Drawing sends
 * positions, rotations and colours to the shader in batches no larger than the model part's
 * instance limit.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    //敵の弾
    class boss_02_effect_01 : DrawableGameComponent
    {
        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Live objects occupy indices 0 to gameObjectCount - 1. Slots past that are dead or
        /// unused, and set_obj reuses them.
        /// </summary>
        private boss_01_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        /// <summary>
        /// set_obj caps the live count at 800 through targetObjectCount, and MAX makes the array 10
        /// slots larger than this cap.
        /// </summary>
        public const int InitialGameObjectCount = 800;
        private System.Random rnd;
        protected const int MAX = 810;
        int targetObjectCount = InitialGameObjectCount;
        Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Staging arrays for shader parameters. They start at 50 entries and are enlarged while
        /// drawing if a model part allows more instances per draw call.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        /// <summary>
        /// Counts frames and wraps from 101 back to 0, so it holds values 0 to 100.
        /// </summary>
        int ef_timer;
        private All_effect all_e;
        Chip_effect_01 chip;
        float limit_timer;
        //■初期化
        public boss_02_effect_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            // The chip effect is registered as its own game component, so the framework updates
            // and draws it independently; Dispose releases it together with this component.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            // Components with a lower DrawOrder are drawn before this one.
            base.DrawOrder = 70;
        }
        //■リソースはここで解放
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        //■初期化処理後に呼ばれる。最初の周回だけ。
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/BOSS/ef1/star_effect");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/BOSS/ef1/star_effect_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing);
            // The object array is only allocated here, so calling set_obj or Update before content
            // has loaded would index a null array.
            this.InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }
        //■歩く弾のセット
        public void set_obj(Vector3 P, Vector3 r, float LT, float scal, float scal_v, Vector4 COL, Vector3 RS, float rollS)
        {
            // Once 800 objects are live, new requests are dropped rather than queued.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 M = new Vector3(0, 0.00f, 0);

                Vector4 R = new Vector4(r.X, r.Y, r.Z, 0.0f);
                // RS.Z arrives in degrees and is passed on in radians; for example, 90 becomes
                // about 1.5708.
                RS.Z = MathHelper.ToRadians(RS.Z);
                // The post-increment fills the first free slot, so gameObjectCount - 1 on the
                // following lines refers to the object just set.
                gameObjects[gameObjectCount++].set_obj(
                  P,//位置
                    LT,//寿命
                    scal,//初期表
                    scal_v,//拡大速度
                    M,//移動量
                    R,//回転
                    RS//コマと回転スピード
                    , COL);
                float HP = 1000;
                gameObjects[gameObjectCount - 1].set_HP(HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1, 0, 0, 50350.1f));
            }
        }
        public override void Update(GameTime gameTime)
        {
            // While the shared effect manager reports slow mode, objects neither move nor change,
            // and ef_timer pauses too.
            if (all_e.get_slow(0) == true) return;
            {
                UpdateGameObjects(0);

                ef_timer++; if (ef_timer > 100) ef_timer = 0;
            }
        }

        //■移動処理
        private void UpdateGameObjects(float dt)
        {
            {
                // i only advances when an object survives. A dead object is swapped with the last
                // live one, and the swapped-in object is then processed at the same index in this
                // pass.
                for (int i = 0; i < gameObjectCount; )
                {
                    if (gameObjects[i].Update(2, eye) == true)
                    {
                        //移動量取得
                        Vector3 move_V = gameObjects[i].Velocity;
                        //自機狙い弾の方向転換はここ
                        move_V = Vector3.Transform(move_V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                        gameObjects[i].Position += move_V;//移動量の加算
                        gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                        gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Z + gameObjects[i].RollV.Z);
                        gameObjects[i].Scale += gameObjects[i].scall_vect;
                        // Shrinking to zero or below only marks the object with HP -1; it is not
                        // removed here.
                        if (gameObjects[i].Scale <= 0)
                        {
                            gameObjects[i].HP = -1;
                        }
                        // Alpha is remaining life as a fraction of the starting life; for example,
                        // 30 of 60 gives 0.5.
                        gameObjects[i].color.W = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                        i++;
                    }
                    else
                    {
                        void_obj(i);
                    }
                }

                //数を間引く
                if (targetObjectCount < gameObjectCount)
                {
                    gameObjectCount = targetObjectCount;
                }
            }
        }

        /// <summary>
        /// Swap-removal: the last live object takes slot i and the dead one moves to the slot just
        /// past the shrunken live range. This keeps live objects contiguous without shifting, but
        /// their order is not preserved.
        /// </summary>
        private void void_obj(int i)
        {
            boss_01_shot_03_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Only sets HP to -1 on every live object; nothing is removed from the array here.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Returns Vector3.Zero when i is greater than gameObjectCount; otherwise it returns the
        /// stored position.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 R = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                R = gameObjects[i].Position;
            }
            return R;
        }


        //■描画
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            {
                DrawGameObjects();
            }

        }

        private void DrawGameObjects()
        {
            // A destination blend of One makes this pass additive. It is set back to
            // InverseSourceAlpha afterwards, so components drawn later use normal alpha blending.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            this.DrawGameObjectsWithShaderInstancing(1);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
          }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Enlarge the arrays if needed.
                // Note that gameObjectCount and hence the sizes of the arrays can decrease over time.
                // We don't bother shrinking the arrays - we just leave any extra items at the end
                // of the arrays unused.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                // Begin binds the camera view, projection and eye position for this part, and End
                // closes the part once all its batches are drawn.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int i = 0; i < gameObjectCount; )
                {
                    // Batches never exceed the part's instance limit; for example, 120 live
                    // objects with a limit of 50 are drawn as 50, 50 and 20.
                    int iterationCount = Math.Min(gameObjectCount - i, part.MaxInstances);
                    for (int j = 0; j < iterationCount; j++)
                    {
                        // j indexes the slot within the batch while i walks the live objects, so
                        // each batch continues from where the previous one stopped.
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;
                        i++;
                    }

                    // Pass the instancing parameters to the effect as an array of Vector4.
                    // The length of the arrays need to be exactly the same as specified in the shader code.        
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Only iterationCount instances are drawn, so stale entries left in the arrays
                    // by a larger earlier batch are ignored.
                    part.Draw(iterationCount);
                }
                part.End();
            }
        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }



    }
}
