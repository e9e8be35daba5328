namespace jalvaNex {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using InstancePipeline;
    using System;

    //ボス・DMMD・02のショット・扇型弾
    internal class boss_01_shot_03 : Shot_base_enemy {
        // This is the number of objects that will be loadedinto the initial scene.
        public const int InitialGameObjectCount = 800;
        // This is the maximum number of objects in a scene.
        protected const int MAX = InitialGameObjectCount + 10;
        // The objects to be drawn.
        private EYE_STATE eye;
        /// <summary>
        /// The bullets live in a fixed array of 810 slots. Only the first gameObjectCount of them
        /// are live.
        /// </summary>
        private Game this_game;
        private boss_01_shot_03_obj[] gameObjects;
        // The actual number of objects to be drawn based on the targetObjectCount.
        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;
        //random
        private Random rnd;
        // The model that's being drawn to represent a GameObject object.
        private Model mod;
        // A friendly version of the GameObject object instancedModel that's been loaded by the content pipeline.
        private InstancedModel instancedModel;
        //エフェクトのパラメーター
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        // An instance data struct to be sent to the cube instancedModel.
        // This is used when shader instancing is used.
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        //エネルギー受けた時に飛び出す部品
        private int ef_timer = 0;
        private Chip_effect_01 chip;
        private float limit_timer = 0;
        
        public boss_01_shot_03(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game) {
            this_game = game;
            eye = E;

            all_e = AL;
            rnd = new Random(Random_Seed);
            // The chip effect gets the same seed, so its Random produces the same sequence as this
            // class's rnd.
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Once added to Components, the game calls the chip's Update and Draw itself. With
            // DrawOrder 80 against 70 here, the chips are drawn over the bullets.
            game.Components.Add(chip); 
            DrawOrder = 70;
        }

        //ゲーム終了時。
        protected override void Dispose(bool disposing) {
            // The chip was created here, so it is disposed here too.
            chip.Dispose();
            base.Dispose(disposing);
        }

        // This method is used to load content.  In this case, we load up all of the
        // object classes.
        protected override void LoadContent() {
            // Use the content  pipeline to load up the cube instancedModel.
            mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST1/e01s/enemy_01_shot");
            // Use the content pipeline to load up the ShaderInstancedModel instancedModel. We set it  to ApplyInstancing here.
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST1/e01s/enemy_01_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        // This method is used to initially load and create the GameObject objects object.  This is done for
        // performance optimization.
        private void InitializeGameObjects() {
            // Create the GameObject array with the max allowable.
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }
        //−−−−−−　・ｗ・)
        //WINのオブジェクトセット
        public void set_obj(Vector3 P, Vector3 r, float d, float s) {
            // Bullets are kept on the Z = 0 plane. Hit checks use only X and Y.
            P.Z = 0;
            // Both loops run exactly once, so each call adds at most one bullet.
            for (float k = 1, j = 0; j < k; j++) {
                if (gameObjectCount < targetObjectCount) {
                    Vector3 V = new Vector3(0, s, 0);
                    Vector4 R = new Vector4(r.X, r.Y, r.Z, 0);
                    Vector3 V2 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    V2 *= 10.0f;
                    for (float i = 0; i < 1; i++) {
                        if (gameObjectCount < targetObjectCount) {
                            // The bullet starts moving along +Y at speed s, with lifetime 1200 and
                            // scale 1 + d.
                            gameObjects[gameObjectCount++].set_obj(P,  1200, 1f + d, 0f, V, R, V2,
                                                                     new Vector4(1, 0.5f, 0, 1));
                            //HP
                            float h = 100 * d;
                            // HP and damage grow with d. For d = 2 and get_dif() = 1, HP is 200,
                            // damage is 1.5 + 2 + 1 = 4.5, and the hit radius X is 0.5 + 0.5 =
                            // 1.0.
                            gameObjects[gameObjectCount - 1].set_HP(h);
                            //ダメージ
                            float dm = 1.5f + 1f * d+all_e.get_dif()*1f;
                            gameObjects[gameObjectCount - 1].set_damage(dm);
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * 0.25f, 0, 0, 50350.1f));
                        }
                    }
                }
            }
        }
        // This method loops through the active objects and updates them.  When doing so, any objects
        // that are no longer active will be porgramattically removed after the update call.
        // Incactive objects are moved to the end of the list.  The active object counter
        // is also updated.  The update method is simply hooked up to call update on a GameObject object.
        protected override void UpdateGameObjects(float dt) {
            ef_timer++;
            if (ef_timer > 100) {
                ef_timer = 0;
            }
            // gameObjectCount will change in size if the scene changes. Grab the current count.
            for (int i = 0; i < gameObjectCount; ) {
                // Do an updae for an active GameObject object.
                if (gameObjects[i].Update(1f,eye)) {
                    
                    //物理挙動をシェーダーに合わせる。
                    //移動回転を合わせる。
                    Vector3 V = gameObjects[i].Velocity;
                    // Unlike the chip effect, move_roll.Z is passed here as radians, without
                    // conversion.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    
                    
                    gameObjects[i].Position += V;
                    i++;
                } else {
                    //倒された際のエネルギー放出
                    if (gameObjects[i].HP < 0) {
                        // Only bullets that leave with HP below zero count as destroyed. A bullet
                        // with HP exactly 0, or one that simply ends, leaves without explosion,
                        // sound or chips.
                        set_bom(i, 0, Vector3.Zero);
                        
                        //WIN飛び出し
                        if (limit_timer > 0) {
                            // The item and 30 points are only given while the limit timer is above
                            // zero.
                            all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color * 1.25f,
                                               0.8f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(30);
                        }
                        all_e.se.play_se_bom(4);
                        for (int h = 0; h < 3; h++) {
                            // ang = 180 ± 90, so the three chips fly in directions between 90 and
                            // 270.
                            float ang = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position,  1, 20 + rnd.Next(0, 20), 
                                2f + (float)rnd.NextDouble(), -0.05f, 
                                new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), 
                                new Vector4(0, 0, ang, 0), new Vector4(1, 0.4f, 0, 1));
                        }
                    }
                    // The same swap-remove as in Chip_effect_01. i is not advanced, so the
                    // swapped-in bullet is checked this frame.
                    void_obj(i);
                }
            }

            if (targetObjectCount < gameObjectCount) {
                gameObjectCount = targetObjectCount;
            }
        }
        private void void_obj(int i) {
            boss_01_shot_03_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }
        //ショットを全て消す
        public void void_shot() {
            for (int i = 0; i < gameObjectCount; i++) {
                // Setting HP below zero makes these bullets take the destroyed branch in
                // UpdateGameObjects when they are removed.
                gameObjects[i].HP = -1;
            }
        }
        //−−−−−−　・ｗ・)
        public void set_limit_timer(float lt) {
            limit_timer = lt;
        }
        /// <summary>
        /// ht 0 gives a size-2 burst and ht 1 a size-4 burst. ht 999 places a burst halfway to TP.
        /// Any other ht draws nothing.
        /// </summary>
        private void set_bom(int i, int ht,Vector3 TP) {
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;
            if (ht == 0) {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, col);
            }
            if (ht == 1) {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 4, 1, col);
            }
            if (ht == 999) {
                Vector3 V = TP  - gameObjects[i].Position;
                // This is the midpoint. A bullet at (0, 0) with TP at (4, 2) gives (2, 1).
                V = V * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(V, 1,  15, new Vector2(1.0f, 1.0f), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }
        //当たり判定エネミー返ダ
        public float hit_check_damage(Vector3 P, Vector4 H, float D) {
            if (gameObjectCount == 0) {
                return 0;//
            }
            //やられたかどうか数える！
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++) {
                Vector3 sa = gameObjects[i].Position - P;
                Vector2 V = new Vector2(sa.X, sa.Y);
                // The test is squared distance in the XY plane against the bullet's range plus H.X
                // squared.
                if (V.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X) {
                    //消す条件
                    if (H.W != 999) {
                        if (H.W < 100) {
                            set_bom(i, 1, P);
                            eye.set_shake(0.7f, 0.8f);
                        }
                        gameObjects[i].HP -= D;
                    } else {
                        set_bom(i, 999, P);
                    }
                    //やられた
                    damage += gameObjects[i].get_damage();
                    if (H.W != 999) {
                        void_obj(i);
                        i--;
                    }
                }
            }
            if (targetObjectCount < gameObjectCount) {
                gameObjectCount = targetObjectCount;
            }
            // The result is the summed damage of every bullet touched, or 0 when nothing was hit.
            if (damage > 0) {
                return damage;// ret
            } else {
                return 0;//SE NO
            }
        }
        //数関係
        public int get_max() {
            return gameObjectCount;
        }
        //位置を返す
        public Vector3 get_pos(int i) {
            Vector3 ret = Vector3.Zero;
            if (i <= gameObjectCount) {
                ret = gameObjects[i].Position;
            }
            return ret;
        }
        //当たり判定返す
        public Vector4 get_hit_size(int i) {
            if (i <= gameObjectCount) {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        //ダメージ返す
        public float get_damage(int i) {
            if (i <= gameObjectCount) {
                return gameObjects[i].get_damage();
            }
            return 0;
        }
        //ダメージを減らす
        public void set_damage(int i, float D) {
            if (i <= gameObjectCount) {
                // The damage D is taken off the bullet's HP.
                gameObjects[i].add_HP(-D);
            }
        }
        //−−−−−−
        // This method runs whenever the game is drawn.  It gathers the information from
        // the managed GameObject array and draws the objects on the screen.
        public override void Draw(GameTime gameTime) {

            // Don't do anything if there aren't any objects to draw!
            if (gameObjectCount < 1) {
                return;
            }
            DrawGameObjects();
        }


        // This method handles drawing the GameObject objects.
        private void DrawGameObjects() {
            // The first pass draws at 0.6 scale with SourceColor destination blend. The second is
            // additive at full size. InverseSourceAlpha is then restored for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }
        // This method handles drawing the GameObject using shader instancing. This takes the
        // instanced objects and sends them down to the shader in a single call. This is the
        // best method to use on hardware where it is supported.
        private void DrawGameObjectsWithShaderInstancing(float scl) {
            // Start shader instancing.
            foreach (InstancedModelPart part in instancedModel.ModelParts) {
                if (instanceParam0.Length < part.MaxInstances) {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());
                // Send down the shader instancing data.
                for (int i = 0; i < gameObjectCount; i += part.MaxInstances) {
                    int instances = Math.Min(gameObjectCount - i, part.MaxInstances);
                    // Use the cube array as the instance data. We could use a different
                    // array that has completely different instance data from the model.
                    for (int j = 0; j < instances; j++) {
                        // Each instance takes three vectors: position and scale, rotation axis and
                        // angle, and color.
                        instanceParam0[j].X = gameObjects[i + j].Position.X;
                        instanceParam0[j].Y = gameObjects[i + j].Position.Y;
                        instanceParam0[j].Z = gameObjects[i + j].Position.Z;
                        instanceParam0[j].W = gameObjects[i + j].Scale * scl;
                        instanceParam1[j].X = gameObjects[i + j].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i + j].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i + j].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i + j].Rotation;
                        instanceParam2[j].X = gameObjects[i + j].color.X;
                        instanceParam2[j].Y = gameObjects[i + j].color.Y;
                        instanceParam2[j].Z = gameObjects[i + j].color.Z;
                        instanceParam2[j].W = gameObjects[i + j].color.W;
                    }
                    // Set the values to the parameters and submit the draw call.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(instances);
                }
                // Stop the instancing.
                part.End();
            }
        }
        //当たり判定を返ス・当たったら　Vector3の数が返る
        public virtual float hit_check(Vector3 P, Vector4 H) {
            // The base version reports no hit. hit_check_damage carries the actual test.
            return 0;
        }
    }
}
