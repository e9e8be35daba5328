/*
 * Manages a pool of up to 30 live shots held in the first gameObjectCount slots of a 40-slot
 * array. set_obj spawns a pair of shots plus light and burst effects at a muzzle. Update eases
 * each shot's velocity back toward a cruise speed and removes dead ones by swapping them with the
 * last live entry. hit_check_damage tests a target against every live shot, returning damage while
 * slowing and growing the shots it touches. Drawing packs live shots into shader-instancing
 * parameter arrays in batches under additive blending, and LoadContent must run before set_obj
 * because it creates the array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex {
    class GUN_12_SHOT01 : DrawableGameComponent {
        public const int InitialGameObjectCount = 30;
        /// <summary>
        /// Cap on live shots, below the array size MAX; spawning stops once gameObjectCount reaches
        /// it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        protected const int MAX = 40;

        EYE_STATE eye;
        Game this_game;

        jiki_shot_01_obj[] gameObjects;
        /// <summary>
        /// Entries 0 to gameObjectCount - 1 are live; slots beyond hold removed shots that set_obj
        /// reinitialises.
        /// </summary>
        int gameObjectCount;

        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data, regrown to a model part's MaxInstances when that is larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;

        Chip_effect_01 chip;

        Vector3 def_speed;
        Vector4 def_color;
        float limit_timer;
        Vector3 jiki_pos = new Vector3(0f, 0f, 0f);

        //コンストラクタ
        public GUN_12_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game) {
            this_game = game;
            eye = E;
            all_e = AL;

            // Seeded so the spin, light and chip randomness repeats for the same seed.
            rnd = new Random(Random_Seed);

            // The chip effect is a separate game component registered here and disposed along with
            // this one.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            this.DrawOrder = 65;
        }

        //破棄
        protected override void Dispose(bool disposing) {
            chip.Dispose();
            base.Dispose(disposing);
        }

        //コンテンツ読み込み
        protected override void LoadContent() {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            // Selects shader instancing, which DrawGameObjectsWithShaderInstancing relies on when
            // it fills the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        //ゲームオブジェクトの初期化
        private void InitializeGameObjects() {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }


        //発射口×２から発射される弾の位置と回転を受け取る
        public void set_obj(Vector3 P, Vector3 r) {
            // def_speed is the cruise velocity that UpdateGameObjects and hit_check_damage both
            // use, and it is set on every spawn.
            def_speed = new Vector3(0f, 0.8f, 0f);

            // Spawns are flattened onto Z = 0.
            P.Z = 0f;
            P.Y += 0f;

            int MAX = 2;
            // Two shots per call at the same point, differing only in the third argument (1.5 and
            // 1.8); a call near the cap may add one shot or none.
            for (int i = 0; i < MAX; i++) {
                if (gameObjectCount < targetObjectCount) {
                    Vector3 tmp_def_speed = def_speed;
                    Vector4 tmp_rot = Vector4.Zero;
                    tmp_rot.Z += r.Z;

                    // Random spin of up to ±12.5 about X and Y (a value in -0.5..0.5 times
                    // 25).
                    Vector3 tmp_roll_spd = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0f) * 25;

                    def_color = new Vector4(0.2f, 2.0f, 0.2f, 1f);
                    gameObjects[gameObjectCount++].set_obj(P, 600f, 1.5f + 0.3f * i, 0f, tmp_def_speed, tmp_rot, tmp_roll_spd, def_color);

                    // With 500 HP and 20 damage, resist-1 hits from hit_check_damage alone bring a
                    // shot to exactly 0 after 25 hits, and below zero on the 26th.
                    gameObjects[gameObjectCount - 1].set_HP(500f);
                    gameObjects[gameObjectCount - 1].set_damage(20f);
                    // Hit size tracks Scale and is refreshed on every update, because hits enlarge
                    // the shot.
                    gameObjects[gameObjectCount - 1].set_hit_size(
                        new Vector4(gameObjects[gameObjectCount - 1].Scale * 1.2f, 0f, 0f, 10));
                }
            }

            int MAX1 = 3;
            // Three lights fanned 120 degrees apart (integer 360 / 3) from a random start of 0 to
            // 180 degrees, each with a size of 0.4 to 5.2 and a shrink rate of a tenth of that.
            float tmp_r = (float)rnd.NextDouble() * 180f;
            for (int i = 0; i < MAX1; i++) {
                float tmp_s = (0.5f + (float)rnd.NextDouble() * 6f) * 0.8f;
                all_e.light_01.set_obj(
                    P, 3f, new Vector3(0f, 0f, 0f),
                    new Vector3(0f, 0f, 360 / MAX1 * i + tmp_r),
                    Vector3.Zero, tmp_s, (-tmp_s * 0.1f), def_color
                );
            }
            all_e.bom_ef_2.set_obj_3(P, 2, 0.3f, 2f, -0.1f, def_color);
            all_e.bom_ef_3.set_obj(P, 30f, 4f, -0.5f, def_color);
        }
        public void set_jiki_pos(Vector3 P) {
            jiki_pos = P;
        }


        //更新する
        public override void Update(GameTime gameTime) {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(elapsedTime);
        }


        private void UpdateGameObjects(float dt) {
            // i advances only when the shot survives: a removed shot is replaced by the last live
            // one, which is then checked in the same slot.
            for (int i = 0; i < gameObjectCount; ) {
                if (gameObjects[i].Update(1.0f, eye)) {
                    // Eases velocity toward def_speed, closing 10% of the gap per frame: a Y of
                    // 0.12 becomes (0.12 - 0.8) × 0.9 + 0.8 = 0.188.
                    gameObjects[i].Velocity = gameObjects[i].Velocity - def_speed;
                    gameObjects[i].Velocity = gameObjects[i].Velocity * 0.9f;
                    gameObjects[i].Velocity = gameObjects[i].Velocity + def_speed;

                    gameObjects[i].set_hit_size(new Vector4(gameObjects[i].Scale * 1.2f, 0f, 0f, 10));
                    i++;
                } else {
                    // Only shots with negative HP get the death burst; others just disappear.
                    if (gameObjects[i].HP<0) {
                        set_bom(i, 1, Vector3.Zero);
                    }
                    void_obj(i);
                }
            }
            // Keeps the live count no higher than the cap.
            if (targetObjectCount < gameObjectCount) {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Swap-remove: the dead shot moves just past the live range, so the order of live shots is
        /// not kept, but removal needs no shifting.
        /// </summary>
        private void void_obj(int i) {
            jiki_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }


        //消滅オブジェクトをセットする
        private void set_bom(int i, int x, Vector3 P) {
            // Copies the shot's colour with alpha forced to 0.8 for the effects.
            Vector4 tmp_col = gameObjects[i].color;
            tmp_col.W = 0.8f;
            // x == 1 is the death burst at the shot itself and ignores P; x == 0 scatters three
            // chips at the midpoint between the shot and P; other values of x do nothing.
            if (x == 1) {
                all_e.bom_ef_2.set_obj(gameObjects[i].Position, 0, 3, tmp_col);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30f, 2f, 0.1f, tmp_col);
            } else if (x == 0) {
                int MAX = 3;
                for (int j = 0; j < MAX; j++) {
                    // Angle of 90 to 270 degrees; the third chip argument runs 15 to 29 because
                    // the upper bound of Next is exclusive.
                    float r = (180 + ((float)rnd.NextDouble() - 0.5f) * 180);
                    chip.set_obj(
                        gameObjects[i].Position + (P - gameObjects[i].Position) * 0.5f,
                        1,
                        15 + rnd.Next(0, 15),
                        1.5f + (float)rnd.NextDouble(),
                        -0.01f,
                        new Vector3(0f, 0.35f + (float)rnd.NextDouble() * 0.35f, 0f),
                        new Vector4(0f, 0f, r, 0),
                        tmp_col
                    );
                }
            }
        }


        //あたり判定
        public float hit_check_damage(Vector3 P, Vector4 H, float D) {
            if (gameObjectCount == 0) {
                return 0;
            }
            float dmg = 0f;

            for (int i = 0; i < gameObjectCount; i++) {
                // A Z rejection comes first, then a squared XY distance test against the same
                // threshold: the shot's hit range plus the square of H.X.
                float z_dist = P.Z - gameObjects[i].Position.Z;
                if (z_dist * z_dist > gameObjects[i].get_hit_range() + H.X * H.X) {
                    continue;
                }

                Vector3 pos_dist = gameObjects[i].Position - P;
                Vector2 tmp_dist = new Vector2(pos_dist.X, pos_dist.Y);
                if (tmp_dist.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X) {
                    // Every hit adds the shot's damage once. Resist 1 also costs the shot that
                    // much HP, while resist 5 up to below 9 adds nine times more (20 becomes 200
                    // in total) and costs the shot only a tenth (2 HP). Other values leave the
                    // shot's HP untouched.
                    float resist = all_e.get_hit_type(0, H.W);
                    dmg += gameObjects[i].get_damage();

                    set_bom(i, 0, P);
                    if (resist == 1) {
                        gameObjects[i].add_HP(-gameObjects[i].get_damage());
                    }
                    if (resist >= 5 && resist < 9) {
                        dmg += gameObjects[i].get_damage() * 9f;
                        gameObjects[i].add_HP(-gameObjects[i].get_damage() * 0.1f);
                    }

                    // A hit slows the shot by 8% and grows it by 0.15 while its scale is under
                    // 7.5.
                    gameObjects[i].Velocity = gameObjects[i].Velocity * 0.92f;

                    if (gameObjects[i].Scale < 7.5f) {
                        gameObjects[i].Scale += 0.15f;
                    }


                    // Y speed is held at no less than 15% of cruise speed, 0.12 with def_speed.Y
                    // at 0.8.
                    if (gameObjects[i].Velocity.Y < def_speed.Y * 0.15f) {
                        gameObjects[i].Velocity.Y = def_speed.Y * 0.15f;
                    }

                }
            }
            if (targetObjectCount < gameObjectCount) {
                gameObjectCount = targetObjectCount;
            }
            if (dmg > 0) {
                return dmg;
            }
            return 0f;
        }


        //発射された弾を消す
        public void void_shot() {
            // Marks every live shot with HP -1, the negative value UpdateGameObjects checks when
            // it chooses to play the death burst.
            for (int i = 0; i < gameObjectCount; i++) {
                gameObjects[i].HP = -1;
            }
        }

        //タイムリミットをセットする
        public void set_limit_timer(float lt) {
            limit_timer = lt;
        }

        //発射された弾の数を求める
        public int get_max() {
            return gameObjectCount;
        }

        //指定した弾の座標を求める
        public Vector3 get_pos(int i) {
            Vector3 tmp_vector = Vector3.Zero;
            // Indexes above gameObjectCount return zero rather than a shot's position.
            if (i <= gameObjectCount) {
                tmp_vector = gameObjects[i].Position;
            }
            return tmp_vector;
        }

        //指定した弾のあたり判定を求める
        public Vector4 get_hit_size(int i) {
            if (i <= gameObjectCount) {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }

        //指定した弾のダメージを求める
        public float get_damage(int i) {
            if (i <= gameObjectCount) {
                return gameObjects[i].get_damage();
            }
            return 0;
        }

        //指定した弾の損傷度を求める
        public void set_damage(int i, float D) {
            // Positive damage grows the shot by 0.5 while it is under 6.5; HP is reduced by D in
            // every case, so a negative D adds HP.
            if (i <= gameObjectCount) {
                if (D > 0) {
                    if (gameObjects[i].Scale < 6.5f) {
                        gameObjects[i].Scale += 0.5f;
                    }
                }
                gameObjects[i].add_HP(-D);
            }
        }


        public override void Draw(GameTime gameTime) {
            // Skips all render-state changes when no shot is live.
            if (gameObjectCount < 1) {
                return;
            }
            DrawGameObjects();
        }


        private void DrawGameObjects() {
            //描画を加算にする
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }


        private void DrawGameObjectsWithShaderInstancing(float scl) {
            foreach (InstancedModelPart effectInstance in instancedModel.ModelParts) {
                if (instanceParam0.Length < effectInstance.MaxInstances) {
                    instanceParam0 = new Vector4[effectInstance.MaxInstances];
                    instanceParam1 = new Vector4[effectInstance.MaxInstances];
                    instanceParam2 = new Vector4[effectInstance.MaxInstances];
                }

                Effect effect = effectInstance.Effect;
                effectInstance.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Shots go out in batches of MaxInstances: 30 shots with a limit of 12 draw as 12,
                // 12 and 6; slots past batchSize keep old data but are not drawn.
                for (int i = 0; i < gameObjectCount; i += effectInstance.MaxInstances) {
                    int batchSize = Math.Min((gameObjectCount) - i, effectInstance.MaxInstances);

                    for (int j = 0; j < batchSize; j++) {
                        // Param0 carries position and scale times scl, Param1 the rotation axis
                        // and angle, and Param2 the colour.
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

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Committing after each batch's SetValue makes each Draw use that batch's
                    // data.
                    effect.CommitChanges();

                    //インスタンシングで描画
                    effectInstance.Draw(batchSize);
                }
                // Matches the Begin for this part, after all its batches.
                effectInstance.End();
            }
        }


        //あたり判定
        public virtual float hit_check(Vector3 P, Vector4 H) {
            // Always reports no damage; collision damage goes through hit_check_damage.
            return 0;
        }
    }
}
