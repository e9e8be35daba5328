/*
 * Manages a pool of homing projectiles that are fired in pairs, flown through timer-driven phases,
 * tested for hits and drawn with hardware instancing. set_obj fills the next free slots of
 * gameObjects, and UpdateGameObjects advances the live prefix below gameObjectCount each frame.
 * Finished shots are removed by swapping them past the count, and hit_check_damage and the index
 * accessors read that same prefix. Each live shot feeds trail particles into the
 * jiki_shot_01_effect component created in the constructor, while explosions go into the shared
 * All_effect pools. LoadContent must run before set_obj, because it allocates the array that
 * set_obj writes into.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

using System.Xml.XPath;
using System.Xml.Serialization;

using System.Collections; //要素の追加
using System.Xml.Schema;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace jalvaNex
{
    class jiki_pod_02_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public const int InitialGameObjectCount = 100; //一度に表示するオブジェクトの数
        protected const int MAX = 110; //gameObjects配列のサイズ
        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// Slots below gameObjectCount hold live shots. Slots at or above it keep removed objects,
        /// which set_obj reuses by calling set_obj on them again.
        /// </summary>
        jiki_shot_03_obj[] gameObjects = null;
        int gameObjectCount;
        System.Random rnd;//乱数

        Model mod;
        private InstancedModel instancedModel = null;
        /// <summary>
        /// These start with 50 entries. DrawGameObjectsWithShaderInstancing replaces all three with
        /// larger arrays when a model part allows more instances per batch.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50]; //座標
        Vector4[] instanceParam1 = new Vector4[50]; //回転
        Vector4[] instanceParam2 = new Vector4[50]; //カラー

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        private All_effect all_e;

        /// <summary>
        /// Caps the number of live shots. set_obj stops spawning at this count, and
        /// UpdateGameObjects and hit_check_damage clamp gameObjectCount down to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount; //一度に表示するオブジェクトの数

        jiki_shot_01_effect effect;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        public jiki_pod_02_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed):base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            // The trail effect is registered as its own game component, so it updates and draws
            // independently. Dispose releases it together with this component.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;


        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // Both the plain model and the instanced model are loaded. Only instancedModel is used
            // for drawing, and it is switched to hardware instancing before any Draw call.
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_pod_02_shot_01");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_02_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);//ハードウェアインスタンシングあり

            // Creating the pool here means set_obj called before LoadContent would write into a
            // null array.
            InitializeGameObjects();
        }

        private void InitializeGameObjects() //オブジェクトを初期化する
        {
            gameObjects = new jiki_shot_03_obj[MAX];

            gameObjectCount = 0;
        }


        public void set_obj(Vector3 P)
        {
            // Shots are flattened onto the Z = 0 plane. hit_check_damage still compares Z
            // separately against the incoming position.
            P.Z = 0;

            // Fires two shots per call, but each one checks the cap, so if only one slot is left,
            // only one shot spawns.
            for (float w = 0; w < 2; w++)
            {

                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(0, 0.3f, 0);
                    // The rotation is -240° for w = 0 and -120° for w = 1. Rotating (0, 0.3, 0)
                    // gives about (-0.26, -0.15) and (0.26, -0.15), so the pair leaves downward to
                    // the left and to the right.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(-240 + 120 * w)));

                    Vector4 AR = new Vector4(0, 0, 0, 0);

                    Vector3 RR = Vector3.Zero;
                    // A random value in [-7.5, 7.5) is passed to the shot as its RR argument.
                    RR.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector4 S1 = new Vector4(1.2f, 0.4f, 0.1f, 1);
                        // The post-increment claims the slot, so the following lines address the
                        // new shot as gameObjectCount - 1. rnd.Next(-5, 0) yields an integer from
                        // -5 to -1.
                        gameObjects[gameObjectCount++].set_obj(P, 360, 1.8f, 0, V, AR, RR, S1, rnd.Next(-5, 0));

                        gameObjects[gameObjectCount - 1].set_HP(100);
                        gameObjects[gameObjectCount - 1].set_damage(300);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f, 0, 0, 10));

                        // Each new shot locks on to whatever id the shared target tracker
                        // currently supplies, together with that target's position.
                        int ti = all_e.target.get_ID();
                        gameObjects[gameObjectCount - 1].set_target(ti, all_e.target.get_pos(ti));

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
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {
            // i is advanced only for shots that survive. When a shot is removed, void_obj moves
            // the last live shot into slot i, so that shot is processed next in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                // Update returns true while the shot is still flying. A false result sends the
                // shot to the removal branch.
                if (gameObjects[i].Update(1.8f,eye))
                {
                    //途中

                    if(gameObjects[i].action_timer >0 && gameObjects[i].action_timer < 30){
                        // Action timer 1–29: velocity shrinks by 3% per update, so the launch
                        // speed bleeds off before the kick at 30.
                        gameObjects[i].Velocity = gameObjects[i].Velocity * 0.97f;
                    }
                    if (gameObjects[i].action_timer == 30)
                    {
                        Vector3 V12 = new Vector3(0, 1, 0);
                        // The angle is random in [-180°, 180°). Zeroing Y and normalizing leaves a
                        // unit vector along ±X, so the kick below is ±0.3 sideways plus 0.2
                        // downward.
                        V12 = Vector3.Transform(V12, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));
                        V12.Y = 0; V12.Normalize();
                        V12 = V12 * 0.3f;
                        gameObjects[i].Velocity += V12 + new Vector3(0, -0.2f, 0);
                    }


                    if (gameObjects[i].action_timer > 30 && gameObjects[i].action_timer < 240)
                    {
                        // Timer 31–239: a downward Y velocity is raised by 0.02 per update until
                        // it turns upward. From then on it grows by 4% per update while below 1.2,
                        // and X decays by 1% per update.
                        if (gameObjects[i].Velocity.Y < 0)
                        {
                            gameObjects[i].Velocity.Y += 0.02f;
                        }
                        else if (gameObjects[i].Velocity.Y < 1.2f)
                        {
                            gameObjects[i].Velocity.Y *= 1.04f;
                        }
                        gameObjects[i].Velocity.X *= 0.99f;
                    }

                    if (gameObjects[i].action_timer > 40 && gameObjects[i].action_timer < 240)
                    {
                        // When the stored target's position reports Y equal to 999, the shot asks
                        // the tracker for a fresh target id before following it.
                        if (all_e.target.get_pos(gameObjects[i].target_id).Y == 999)
                        {
                            int ti = all_e.target.get_ID();
                            gameObjects[i].set_target(ti, all_e.target.get_pos(ti));
                        }

                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));
                        // homing is applied three times with step 0.3, so the turn toward the
                        // target per update is three steps of that amount.
                        for (int rr = 0; rr < 3; rr++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.3f);
                        }

                    }

                    if (gameObjects[i].action_timer > 50 &&gameObjects[i].action_timer % 1==0)
                    {
                        // From timer 51 onward, every update drops an orange trail particle at the
                        // shot's position.
                        effect.set_obj(15, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1, 0.4f, 0, 1));
                    }


                    i++;


                }
                else
                {
                    //寿命消滅
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        set_bom(i,1);
                        all_e.se.play_se_bom(3);

                    }

                    void_obj(i);

                }
            }

            // The count can only reach targetObjectCount through set_obj, so this clamp keeps the
            // live range within the cap.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        private void void_obj(int i)
        {
            // Swap-remove. With 5 live shots, removing i = 1 moves slot 4 into slot 1 and the
            // removed object into slot 4, and the count becomes 4. Order is not preserved.
            jiki_shot_03_obj o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = o;
        }

        private void set_bom(int i ,int type)
        {
            // Only type 1 spawns anything. Any other type leaves the effect pools untouched.
            if (type ==1 )
            {
                Vector4 C = gameObjects[i].color;
                // The shot's own color is used with full opacity for the burst, smoke and light
                // streaks.
                C.W = 1f;
                all_e.atk_bom.set_obj(gameObjects[i].Position, 30, 12, -0.2f,20, Vector4.One,0);

                all_e.bom_ef.set_obj_3(gameObjects[i].Position, 4, 1.1f,3, 1.8f, C);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60, 8, -0.2f, C);


                float num = 2; //生成数
                // Two streaks are spread 180° apart (360 / num × q) from a random base angle in
                // [0°, 180°). Each has a size between 7.5 and 11.25 that shrinks by 5% of its
                // starting size per step.
                float RR1 = 180 * (float)rnd.NextDouble();
                for (float q = 0; q < num; q++)
                {
                    float sc = (3 + (float)rnd.NextDouble() * 1.5f)*2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, (360 / num) * q + RR1), 
                                    Vector3.Zero, sc, -sc * 0.05f, C);
                }

            }

        }


        public float hit_check_damage(Vector3 P,Vector4 H,float D)
        {
            // With no live shots, 0 is returned without calling the hit-type lookup.
            if (gameObjectCount == 0)
            {
                return 0; //オブジェクトが1つもないので判定なし
            }

            float ret = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float dz = P.Z - gameObjects[i].Position.Z;
                // This is a cheap reject on Z distance alone, using the same squared threshold as
                // the XY test below.
                if (dz * dz > gameObjects[i].get_hit_range() + H.X * H.X) 
                {
                    continue;
                }
                Vector3 Q = gameObjects[i].Position - P;
                Vector2 distv = new Vector2(Q.X,Q.Y);
                // The test is in XY only: squared distance against get_hit_range() plus H.X
                // squared. For example, if get_hit_range() is 4 and H.X is 2, the threshold is 8,
                // and an offset of (2, 1) with a squared distance of 5 counts as a hit.
                if (distv.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    set_bom(i,0);
                    // The result sums the damage value of every shot touched, so overlapping
                    // several shots adds their damage together.
                    ret += gameObjects[i].get_damage();
                    float hit_type = all_e.get_hit_type(0,H.W);
                    // When all_e.get_hit_type(0, H.W) returns 1, the shot loses ten times D.
                    // Otherwise it loses D.
                    if (hit_type == 1)
                    {
                        gameObjects[i].add_HP(-D*10);

                    }
                    else
                    {
                        gameObjects[i].add_HP(-D);
                    }
                    

                }

            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A sum of 0 or below is reported as 0.
            if (ret > 0) return ret;
            return 0;
        }

        /// <summary>
        /// This returns the live count, not the array size. Valid indices for the getters below run
        /// from 0 to this value minus one.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 V3 = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero instead of reading the array.
            if (i <= gameObjectCount)
            {
                V3 = gameObjects[i].Position;
            }
            return V3;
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
        /// Applies D as HP loss to one shot. The HP check happens on the next UpdateGameObjects
        /// pass, which removes the shot when its Update returns false.
        /// </summary>
        public void set_damage(int i, float D)
        {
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
            DrawGameObjectsWithShaderInstancing(1);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            // The fixed 1.5 values go into instanceParam2, which the field comment marks as color,
            // so every shot is drawn with the same tint.
            float cx = 1.5f;
            float cy = 1.5f;
            float cz = 1.5f;

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Ensure parameter arrays are large enough for the maximum number of supported instances
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());//view , projection,eye position


                int index = 0;
                while (index < gameObjectCount)
                {
                    int instanceIndex = 0;
                    // Shots are drawn in batches of at most part.MaxInstances. For example, with
                    // 70 live shots and a limit of 60, there are two draws, of 60 and then 10.
                    int count = Math.Min(gameObjectCount - index, part.MaxInstances);
                    while (instanceIndex < count)
                    {

                        instanceParam0[instanceIndex].X = gameObjects[index].Position.X;
                        instanceParam0[instanceIndex].Y = gameObjects[index].Position.Y;
                        instanceParam0[instanceIndex].Z = gameObjects[index].Position.Z;
                        instanceParam0[instanceIndex].W = gameObjects[index].Scale*scl;

                        instanceParam1[instanceIndex].X = gameObjects[index].RotateAxis.X;
                        instanceParam1[instanceIndex].Y = gameObjects[index].RotateAxis.Y;
                        instanceParam1[instanceIndex].Z = gameObjects[index].RotateAxis.Z;
                        instanceParam1[instanceIndex].W = gameObjects[index].Rotation;

                        instanceParam2[instanceIndex].X = cx;
                        instanceParam2[instanceIndex].Y = cy;
                        instanceParam2[instanceIndex].Z = cz;
                        instanceParam2[instanceIndex].W = 1;

                        instanceIndex++;
                        index++;
                    }

                    // Whole arrays are uploaded each batch. Entries beyond count may hold data
                    // from an earlier batch, but part.Draw(count) renders only the first count
                    // entries.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(count);
                }

                part.End();
            }
        }

        /// <summary>
        /// Always returns 0. Collision with damage is handled by hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }


    }
}
