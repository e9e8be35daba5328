/*
 * Runs the boss's pool of up to 600 orange shots: set_obj spawns them in groups of six, or eight
 * on the hard setting. Each update pulls every shot's Y velocity toward 0.7. Each update also lets
 * shots with a positive scall_vect fire new groups and show warning lines, and it handles
 * destruction effects, items and score. hit_check_damage tests a collider against every shot and
 * returns the summed damage. Draw renders the pool twice with different destination blends and
 * scales. Live shots occupy the first gameObjectCount slots and are removed by swapping with the
 * last live slot. A Chip_effect_01 component is created with this one, registered with the game
 * and disposed with it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using InstancePipeline;

namespace jalvaNex
{
    class boss_05_shot_01 : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap; set_obj stops adding once gameObjectCount reaches targetObjectCount, which is
        /// below the array size MAX.
        /// </summary>
        public const int InitialGameObjectCount = 600;
        protected int targetObjectCount = InitialGameObjectCount;
        protected enemy_01_shot_01_obj[] gameObjects;
        protected int gameObjectCount;

        protected Vector4[] instanceParam0 = new Vector4[50];
        protected Vector4[] instanceParam1 = new Vector4[50];
        protected Vector4[] instanceParam2 = new Vector4[50];

        protected const int MAX = 610;
        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        EYE_STATE eye;
        Game this_game;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Counts frames and wraps to 0 after passing 100.
        /// </summary>
        int ef_timer = 0;
        Chip_effect_01 chip;
        /// <summary>
        /// While positive, each shot destroyed by damage also drops items and adds 20 to the score.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// Colour for non-leading shots and for the warning lines.
        /// </summary>
        Vector4 def_color = new Vector4(1.0f, 0.5f, 0.0f, 1.0f);

        public boss_05_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // Fixes where this component falls in the game's draw order relative to other drawable
            // components.
            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            // The chip component is created by this object, so it is disposed here as well.
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// P is the spawn point, r the rotation, d feeds the hit-size extra, s the size factor and
        /// type the leading shot's kind. Slot i of the group gets scl.Y = 0.5 - i*0.25, so 0.5,
        /// 0.25, 0, -0.25 and so on. When type is at least 1, slot 0 is red and 1.5 times larger.
        /// That shot also has 1.5 times the HP, or 2 times on the hard setting, and 30000 added to
        /// its hit-size W.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s, int type)
        {
            Vector4 color = Vector4.One;

            P.Z = 0.0f;

            // 湧き出しの数
            float fetch_max = 6.0f;
            if (all_e.get_hard() == 1) fetch_max = 8.0f;

            for (float i = 0.0f; i < fetch_max; i += 1.0f)
            {
                float col_type = 0.0f;
                float a = s;
                float add_HP = 0.0f;
                float power = 1.0f;
                if (i == 0 && type >= 1)
                {
                    color = new Vector4(1.5f, 0.2f, 0.2f, 1.0f);
                    a *= 1.5f;
                    col_type = type;
                    add_HP = 30000;
                    power = 1.5f;
                    if (all_e.get_hard() == 1) power = 2.0f;
                }
                else
                {
                    color = def_color;
                }
                
                
                // Once the pool is full the rest of the group is skipped, so a group can be cut
                // short.
                if (gameObjectCount >= targetObjectCount) continue;

                Vector3 scl = new Vector3(0, 0.5f - i * 0.25f, 0);
                Vector4 rot = new Vector4(r.X, r.Y, r.Z, 0);
                // Each component lies in [-5, 5) after the scaling below.
                Vector3 def_vec = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
                def_vec *= 10.0f;
                if (gameObjectCount < targetObjectCount)
                    gameObjects[gameObjectCount++].set_obj(P, 600.0f, (1.5f) * a, col_type, scl, rot, def_vec, color);
                else continue;
                float HP = 1500.0f;
                // Base HP 1500, so the leading shot gets 2250, or 3000 on the hard setting.
                gameObjects[gameObjectCount - 1].set_HP(HP * power);
                float dm = 4.0f;
                gameObjects[gameObjectCount - 1].set_damage(dm);

                // tyo grows with the square of d and is capped at 0.9; d = 1 gives 0.1, and d = 3
                // gives 0.9 after the cap.
                float tyo = d * d * 0.1f;
                if (tyo > 0.9f) tyo = 0.9f;
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f * a, 0, 0, 50250.0f + tyo + add_HP));
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            // ef_timer is only counted here.
            ef_timer++;
            if (ef_timer > 100) ef_timer = 0;

            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.1f, eye))
                {
                    float max = 0.7f;
                    // 移動方向Y修正
                    if (gameObjects[i].Velocity.Y < max) gameObjects[i].Velocity.Y += 0.2f;
                    if (gameObjects[i].Velocity.Y > max) gameObjects[i].Velocity.Y = max;

                    // 派生攻撃
                    if (gameObjects[i].scall_vect > 0.0f)
                    {
                        // Every 60 frames of life the shot spends one scall_vect and fires two new
                        // groups. The groups point at its heading minus 225 and minus 135 degrees
                        // (j = -1 and 1). The decremented scall_vect becomes their type, so a
                        // count of 1 gives groups without a red leader. The new shots are appended
                        // to the live range, so this same loop updates them before it ends.
                        if (gameObjects[i].LifeTime % 60 == 0)
                        {
                            // 60フレームで1つ減る
                            gameObjects[i].scall_vect--;

                            // 散乱をばら撒く
                            Vector3 r = new Vector3(0, 0, MathHelper.ToDegrees(gameObjects[i].move_roll.Z));
                            for (float j = -1; j < 1.5f; j += 2.0f)
                            {
                                set_obj(gameObjects[i].Position, r + new Vector3(0, 0, -180 + j * 45.0f), 1.0f, 1.0f, (int)gameObjects[i].scall_vect);
                            }
                        }
                        
                        // 予告線表示
                        if (gameObjects[i].LifeTime % 60 < 30 && gameObjects[i].LifeTime % 2 == 0)
                        {
                            float tm = (gameObjects[i].LifeTime % 60) / 30.0f;
                            all_e.bom_ef_2.set_obj_4(
                                gameObjects[i].Position,
                                1, 8.0f, 9.0f * tm,
                                -0.5f, Vector3.Zero, def_color);
                        }

                    }

                    i++;
                }
                else
                {
                    // Negative HP means the shot was destroyed; other removals skip the effects,
                    // sound and chips. void_shot sets HP to -1, so shots removed after it take
                    // this path.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, (int)(2.0f * gameObjects[i].Scale) + 1,
                                gameObjects[i].color * 1.5f, 1.0f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(20);
                        }
                        all_e.se.play_se_bom(4);

                        // チップ出現
                        for (int j = 0; j < 2; j++)
                        {
                            // Chip angles fall in [90, 270) degrees around 180.
                            float an = 180.0f + (((float)rnd.NextDouble() - 0.5f) * 180.0f);
                            chip.set_obj(gameObjects[i].Position, 1, 10 + rnd.Next(0, 10), 2.0f + ((float)rnd.NextDouble() * 1.0f), -0.05f,
                                new Vector3(0, 0.25f + ((float)rnd.NextDouble() * 1.0f) * 0.4f, 0),
                                new Vector4(0, 0, an, 0), new Vector4(1.0f, 0.4f, 0, 1.0f));
                        }
                    }
                    // The swapped-in shot now sits at i and is checked next, because i is not
                    // advanced.
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Same packed-pool swap as in the update loop; the removed shot's object moves to the
        /// first spare slot.
        /// </summary>
        void void_obj(int i)
        {
            enemy_01_shot_01_obj i_obj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = i_obj;
        }

        /// <summary>
        /// ht picks the effect: 0 for destruction, 1 for a consuming hit, and 999 for a burst
        /// halfway between the shot and TP. The colour is the shot's colour at half alpha.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, col);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, col);
            }

            if (ht == 999)
            {
                Vector3 mid_pos = TP - gameObjects[i].Position;
                // Midpoint of the shot and TP: a shot at (0,0,0) and TP at (4,2,0) give (2,1,0).
                mid_pos = mid_pos * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(
                    mid_pos, 1, 15, new Vector2(1.0f, 1.0f),
                    0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }

        /// <summary>
        /// Overlap is tested in the XY plane. A hit occurs when the squared distance is below the
        /// shot's hit range plus H.X squared. On a hit, H.W picks the response. A value of 999
        /// draws the midpoint burst and adds damage without touching HP. A value below 100 consumes
        /// the shot. Any other value takes D from the shot's HP and adds its damage. Two
        /// overlapping shots of damage 4 return 8.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0) return 0;
            float damage = 0.0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 dif_pos = gameObjects[i].Position - P;
                Vector2 dif_pos_2 = new Vector2(dif_pos.X, dif_pos.Y);
                if(dif_pos_2.LengthSquared() < gameObjects[i].get_hit_range() + (H.X*H.X))
                {
                    if (H.W != 999.0f)
                    {
                        if (H.W < 100.0f)
                        {
                            // A consumed shot explodes, shakes the camera and adds its damage,
                            // then is removed. i is stepped back so the shot swapped into its slot
                            // is tested too.
                            set_bom(i, 1, P);
                            eye.set_shake(0.5f, 0.8f);
                            damage += gameObjects[i].get_damage();
                            void_obj(i);
                            i--;
                            continue;
                        }
                        gameObjects[i].HP -= D;
                    }
                    else set_bom(i, 999, P);
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0.0f) return damage;

            return 0.0f;
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 return_v = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                return_v = gameObjects[i].Position;
            }

            return return_v;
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

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Marks every live shot with HP -1 without removing it.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1.0f;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while the pool is empty.
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            RenderState rs = GraphicsDevice.RenderState;


            // First pass multiplies by source colour at double scale, second adds at 1.8 scale.
            // Destination blend is then left at InverseSourceAlpha for later draws.
            rs.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(2.0f);

            rs.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.8f);

            rs.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// scl multiplies each shot's Scale in the W of the first parameter; batching is the same
        /// as in the update loop's packed range, up to MaxInstances per draw.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    // ModelPart.MaxInstances increases as more and more instanced rendering is performed  
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;

                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int j = 0; j < gameObjectCount; )
                {
                    int instancesToGo = Math.Min(gameObjectCount - j, modelPart.MaxInstances);
                    for (int i = 0; i < instancesToGo; i++)
                    {
                        instanceParam0[i].X = gameObjects[j].Position.X;
                        instanceParam0[i].Y = gameObjects[j].Position.Y;
                        instanceParam0[i].Z = gameObjects[j].Position.Z;
                        instanceParam0[i].W = gameObjects[j].Scale * scl;

                        instanceParam1[i].X = gameObjects[j].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[j].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[j].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[j].Rotation;

                        instanceParam2[i].X = gameObjects[j].color.X;
                        instanceParam2[i].Y = gameObjects[j].color.Y;
                        instanceParam2[i].Z = gameObjects[j].color.Z;
                        instanceParam2[i].W = gameObjects[j].color.W;

                        j++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    modelPart.Draw(instancesToGo);
                }
                modelPart.End();
            }
        }

        /**
         * 当たり判定
         */
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Collision for these shots goes through hit_check_damage; this variant reports no
            // damage.
            return 0.0f;
        }
    }
}
