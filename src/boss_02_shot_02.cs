/*
 * Runs a pool of up to 800 boss projectiles. set_obj and set_obj_2 fill the next free slot,
 * UpdateGameObjects moves live shots and retires finished ones, hit_check_damage tests them
 * against a circle given by the caller, and Draw renders them in batches with shader instancing.
 * Live shots always sit in slots 0 to gameObjectCount-1, and retiring one swaps it with the last
 * live slot, so an index kept across calls can point at a different shot. The array is allocated
 * in LoadContent, so spawning must wait until content has loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


using InstancePipeline;

namespace jalvaNex
{
    internal class boss_02_shot_02 : Shot_base_enemy
    {
        /// <summary>
        /// The initial number of game objects created.
        /// </summary>
        public const int InitialGameObjectCount = 800;
        /// <summary>
        /// Array size is 810, but the spawners stop at targetObjectCount (800), so the last 10
        /// slots are spare.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;

        private Game this_game;                                     //ゲーム本体のインスタンス

        boss_01_shot_03_obj[] gameObjects;              //ゲームオブジェクトの最大
        int gameObjectCount;

        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        /// <summary>
        /// Cap on live shots. Both spawners check it, and it is applied again after updates and hit
        /// tests.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        int ef_timer;

        Chip_effect_01 chip;

        /// <summary>
        /// Set through set_limit_timer. While it is negative, destroyed shots still burst and play
        /// a sound but drop no item and add no score.
        /// </summary>
        float limit_timer = 0;

        /// <summary>
        /// Seeds its own Random and creates a Chip_effect_01 that is registered with the game's
        /// components. Dispose then disposes it together with this object.
        /// </summary>
        public boss_02_shot_02(Game game , EYE_STATE E , All_effect AL , int Random_Seed  ):base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new System.Random(Random_Seed);
            //製作
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            //描画順序
            DrawOrder = 70;
        }


        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// とりあえず現状敵の製作をここで行う
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/BOSS/s1/boss_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/BOSS/s1/boss_shot_01_in");

            // ShaderInstancing lets DrawGameObjectsWithShaderInstancing pass per-shot data through
            // the effect's ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        /// <summary>
        /// Initialize the GameObjects array.
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Shoots from a set launch point in set velocity.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float LT, float d, float s, Vector4 COL, Vector3 RS , float rollS)
        {
            //ゲームオブジェクト設定
            P.Z = 0.0f;

            // When the pool is at its cap, the request is dropped without any notice.
            if (gameObjectCount < targetObjectCount)
            {
                // NR is a straight-up base velocity of speed s. NR2 carries r, and r.Z is used
                // below as the heading in degrees.
                Vector3 NR = new Vector3(0, s, 0);
                Vector4 NR2 = new Vector4(r.X, r.Y, r.Z, 0);


                // Only RS.Z is converted to radians before RS is stored with the shot. RS.Y is
                // used right away as a sideways offset.
                RS.Z = MathHelper.ToRadians(RS.Z);
                Vector3 RollVec = new Vector3(RS.Y, 0, 0);
                // Rotating (RS.Y,0,0) by rollS degrees and then zeroing Y keeps RS.Y·cos(rollS).
                // For example, RS.Y 2 with rollS 60 leaves X 1.
                RollVec = Vector3.Transform(RollVec, Matrix.CreateRotationZ(MathHelper.ToRadians(rollS)));
                RollVec.Y = 0;

                Vector3 S_temp = NR + RollVec;

                // The combined step is turned to the heading r.Z. With s 1, no sideways part and
                // r.Z 90, the step (0,1,0) becomes (-1,0,0).
                S_temp = Vector3.Transform(S_temp, Matrix.CreateRotationZ(MathHelper.ToRadians(NR2.Z)));

                // The shot spawns two steps along its heading. In the example above, P moves by
                // (-2,0,0).
                P = P + S_temp * 2;

                // LT becomes the lifetime and 1+d the scale. The values set next depend on this
                // new slot, at index gameObjectCount-1.
                gameObjects[gameObjectCount++].set_obj(
                    P,
                    LT,
                    1 + d,
                    rollS,
                    NR,
                    NR2,
                    RS,
                    COL);

                //ライフ
                float s_hp = 1000;
                gameObjects[gameObjectCount - 1].set_HP(s_hp);

                //ダメージ
                float ds = 1.5f + all_e.get_dif() * 1.5f;
                // Damage grows with difficulty, so difficulty 2 gives 1.5+3 = 4.5. The next lines
                // set the hit radius to 1+d·0.25 and face the shot along its spawn step, using
                // atan2 plus 1.57 (about a quarter turn).
                gameObjects[gameObjectCount - 1].set_damage(ds);

                //当たり判定
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1 + d * 0.25f, 0, 0, 50350.1f));

                //必ずキャラ方向を向く
                gameObjects[gameObjectCount - 1].RotateAxis.Z = (float)Math.Atan2(S_temp.Y, S_temp.X) + 1.57f;

            }
        }

        /// <summary>
        /// A simpler spawn. It keeps P.Z, adds no spawn offset or sideways motion, uses a fixed
        /// lifetime of 300 and 80 HP, and leaves the facing unset.
        /// </summary>
        public void set_obj_2(Vector3 P, Vector3 r, float d, float s, Vector4 COL)
        {
            //ゲームオブジェクト設定

            if (gameObjectCount < targetObjectCount)
            {
                Vector3 NR = new Vector3(0, s, 0);
                Vector4 NR2 = new Vector4(r.X, r.Y, r.Z, 0);
                Vector3 NR3 = Vector3.Zero;

                gameObjects[gameObjectCount++].set_obj(
                    P,
                    300,
                    1 + d,
                    0,
                    NR,
                    NR2,
                    NR3,
                    COL);

                //ライフ
                float s_hp = 80;
                gameObjects[gameObjectCount - 1].set_HP(s_hp);

                //ダメージ
                float ds = 1.5f + all_e.get_dif() * 1.5f;
                gameObjects[gameObjectCount - 1].set_damage(ds);

                //当たり判定
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1 + d * 0.25f, 0, 0, 50350.1f));

            }
        }
        /// <summary>
        /// Updates the GameObjects array and removes any void GameObjects.
        /// </summary>
        /// <param name="dt">frame delta time</param>
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            { ef_timer = 0; }

            // i only advances for surviving shots. After a retirement the last live shot is
            // swapped into slot i and checked in the same pass, so none is skipped.
            int i = 0;

            //ゲームオブジェクトのアップデート処理 (更新されているか判定)
            while (i < gameObjectCount)
            {
                // A true result keeps the shot; false sends it to the retire branch.
                if (gameObjects[i].Update(2 , eye))
                {


                    // The sideways drift is RollV.Y·cos(scall_vect degrees), made 25% larger on
                    // hard. scall_vect advances by RollV.X each frame, so with RollV.X 90 and
                    // RollV.Y 1 the drift X runs 1, 0, -1, 0.
                    Vector3 NR = new Vector3(gameObjects[i].RollV.Y, 0, 0);
                    if (all_e.get_hard() == 1)
                    {
                        NR *= 1.25f;
                    }

                    NR = Vector3.Transform(NR, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].scall_vect)));
                    NR.Y = 0;
                    gameObjects[i].scall_vect += gameObjects[i].RollV.X;

                    Vector3 move_v = gameObjects[i].Velocity + NR;
                    // move_roll.Z is used directly as radians, unlike scall_vect, which is in
                    // degrees.
                    move_v = Vector3.Transform(move_v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += move_v;

                    // Keeps the model facing its actual movement each frame.
                    gameObjects[i].RotateAxis.Z = (float)Math.Atan2(move_v.Y, move_v.X) + 1.57f;

                    i++;


                }
                else
                {
                    // Only negative HP counts as destroyed. Shots that end any other way retire
                    // without an effect.
                    if (gameObjects[i].HP < 0)
                    {

                        set_bom(i, 0 , Vector3.Zero);
                        // HP exactly -999 marks a removal without reward. A negative limit_timer
                        // also blocks the reward. Otherwise the shot drops an item at twice its
                        // color and 0.8 times its scale, and adds 100 score.
                        if (gameObjects[i].HP != -999 && limit_timer >= 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 3 , gameObjects[i].color * 2 , 0.8f * gameObjects[i].Scale,0.6f,120);
                            all_e.add_score(100);
                        }
                        all_e.se.play_se_bom(4);

                    }

                    //ゲームオブジェクトを即座に無効化する
                    void_obj(i);
                }
            }

            // Applies the cap again in case the live count is above it.
            if (targetObjectCount < gameObjectCount){gameObjectCount = targetObjectCount;}
        }


        /// <summary>
        /// ゲームオブジェクトを無効化する
        /// </summary>
        /// <param name="i">target gameObject</param>
        private void void_obj(int i)
        {

            //現在選択中のゲームオブジェクトを末尾置く ※ここではgameObject[i]と末尾のgameObjectを交換し区別する。

            boss_01_shot_03_obj temp = gameObjects[i];
            // Swaps with the last live shot and shrinks the count. The retired object stays past
            // the end until set_obj reuses that slot.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        public void void_shot()
        {
            // Nothing is removed here. A shot with negative HP is handled only when its Update
            // returns false, and because -1 is not -999 it then rewards unless limit_timer is
            // negative.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// ht chooses the effect. 0 is a small burst when a shot is destroyed, 1 a larger burst on
        /// a hit, and 999 an effect at the midpoint toward TP. Any other value draws nothing. Alpha
        /// is forced to 0.5 before the color is scaled by 2.5.
        /// </summary>
        private void set_bom(int i , int ht , Vector3 TP)
        {
            Vector4 who_col = gameObjects[i].color;
            who_col.W = 0.5f;

            if(ht == 0)
            { all_e.bom_ef_3.set_obj(gameObjects[i].Position, 10, 2, -0.1f, who_col * 2.5f); }

            if (ht == 1)
            { all_e.bom_ef_3.set_obj(gameObjects[i].Position , 25 , 5 , -0.3f , who_col * 2.5f); }

            if (ht == 999)
            {
                Vector3 mid_pos = TP - gameObjects[i].Position;
                // Halfway point: a shot at (0,0) and TP (4,2) give (2,1).
                mid_pos = mid_pos * 0.50f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, who_col);
            }
        }


        /// <summary>
        /// 敵ヒット判定
        /// 座標情報とdamage量を引数にとり and プレイヤーのダメージ値を返す
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            { return 0f; }

            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only X and Y are compared. The squared distance is tested against
                // get_hit_range() plus H.X squared, so with a range of 4 and H.X 2 a hit needs a
                // squared distance below 8.
                Vector3 e_v = gameObjects[i].Position - P;
                Vector2 ef_vec = new Vector2(e_v.X, e_v.Y);
                //距離判断

                if (ef_vec.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W 999 only plays the midpoint effect and costs no HP. Below 100 adds a
                    // burst and camera shake before HP drops by D. Other values lower HP silently.
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            set_bom(i, 1, P);
                            eye.set_shake(0.7f, 0.8f);
                        }

                        gameObjects[i].HP -= D;
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }


                    {
                        // Every overlapping shot adds its damage whatever H.W is, so overlapping
                        // several shots sums their damage.
                        damage += gameObjects[i].get_damage();
                    }
                }
            }

            if (targetObjectCount < gameObjectCount) { gameObjectCount = targetObjectCount; }

            // Returns zero when nothing overlapped.
            if (damage > 0)
            {
                return damage;
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Gives the live count, not the array capacity.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 temp = Vector3.Zero;

            // Any index greater than the live count returns the zero vector instead of reading the
            // array.
            if (i <= gameObjectCount)
            { temp = gameObjects[i].Position; }

            return temp;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            { return gameObjects[i].get_hit_size(); }
            else
            { return Vector4.Zero; }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            { return gameObjects[i].get_damage(); }
            else
            { return 0; }
        }

        /// <summary>
        /// Lowers HP only. Removal happens when a later update retires the shot.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            { gameObjects[i].add_HP(-D); }
        }

        /// <summary>
        /// Draws every enemy gameObject currently running.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            { return; }

            DrawGameObjects();
        }

        //オブジェクトの描画を行う
        void DrawGameObjects()
        {



            // Draws every shot twice: first at half size with SourceColor destination blending,
            // then at full size with additive blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.5f);



            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.00f);
            // Resets DestinationBlend to InverseSourceAlpha for components that draw afterwards.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }


        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //VertexBufferに設定するInstance情報用の配列がInstancedModelPartの最大数より小さい場合はサイズを拡張する
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The three arrays are grown together so each can hold a full batch for this
                    // part.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                //Effectを取得
                var effect = part.Effect;

                //Effect.Begin()
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                int gameObjectIndex = 0;
                // Shots are drawn in batches of at most MaxInstances. For example, 120 shots with
                // a limit of 50 give batches of 50, 50 and 20.
                while (gameObjectIndex < gameObjectCount)
                {
                    int remaining = gameObjectCount - gameObjectIndex;
                    int instanceCount = Math.Min(remaining, part.MaxInstances);

                    for (int instanceIndex = 0; instanceIndex < instanceCount; ++instanceIndex)
                    {
                        // gameObjectIndex carries on across batches while instanceIndex starts
                        // again at zero.
                        var gameObject = gameObjects[gameObjectIndex];

                        instanceParam0[instanceIndex].X = gameObject.Position.X;
                        instanceParam0[instanceIndex].Y = gameObject.Position.Y;
                        instanceParam0[instanceIndex].Z = gameObject.Position.Z;
                        // W holds the shot's scale times the pass factor (0.5 or 1).
                        instanceParam0[instanceIndex].W = gameObject.Scale* scl;

                        instanceParam1[instanceIndex].X = gameObject.RotateAxis.X;
                        instanceParam1[instanceIndex].Y = gameObject.RotateAxis.Y;
                        instanceParam1[instanceIndex].Z = gameObject.RotateAxis.Z;
                        instanceParam1[instanceIndex].W = gameObject.Rotation;

                        instanceParam2[instanceIndex].X = gameObject.color.X;
                        instanceParam2[instanceIndex].Y = gameObject.color.Y;
                        instanceParam2[instanceIndex].Z = gameObject.color.Z;
                        instanceParam2[instanceIndex].W = gameObject.color.W;

                        gameObjectIndex++;
                    }

                    // The whole arrays are uploaded. Entries past instanceCount may hold an
                    // earlier batch's data, but only instanceCount instances are drawn.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(instanceCount);
                }
                part.End();

            }

        }

        /// <summary>
        /// 仮想関数
        /// //指定のクラス型であることを必ずしもチェックしない
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0. Collision goes through hit_check_damage.
            return 0;
        }

    }

}
