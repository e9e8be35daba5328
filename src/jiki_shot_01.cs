/*
 * Keeps a pool of up to 200 live player shots in a fixed array, moves and retires them each frame,
 * resolves their hits against a given position, and draws them with shader instancing. set_obj
 * fires two shots with a small random spread and spawns flash effects. UpdateGameObjects steps
 * each shot and removes finished ones by swapping them with the last live slot, so only the first
 * gameObjectCount entries are live and their order changes. Shots whose HP falls below zero burst
 * into particles through the owned Chip_effect_01. LoadContent must run before set_obj, because it
 * allocates the array.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using InstancePipeline;


namespace jalvaNex
{
    class jiki_shot_01 : DrawableGameComponent
    {
        /// <summary>
        /// Cap on live shots. The array holds 10 more slots than this.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        private jiki_shot_01_obj[] gameObjects;
        /// <summary>
        /// Number of live shots. Entries from this index on are spare slots.
        /// </summary>
        private int gameObjectCount;
        private System.Random rnd;
        /// <summary>
        /// Live-count limit. set_obj stops spawning at it, and UpdateGameObjects and
        /// hit_check_damage truncate the count to it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        protected const int MAX = InitialGameObjectCount + 10;

        Model mod;
        InstancedModel instancedModel;
        // vertices with instance information stored in 
        // shader parameters
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        // vertices with structured instance information
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 jiki_pos = new Vector3(0, 0, 0);
        EYE_STATE eye;
        Game this_game;
        All_effect all_e;
        Chip_effect_01 chip;

        /// <summary>
        /// The chip effect is built with the same seed and added to Game.Components, so the game
        /// updates and draws it. Dispose releases it along with this component.
        /// </summary>
        public jiki_shot_01(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            this.Game.Components.Add(chip);

            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];

            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns two shots at P with Z flattened to 0 and skips any beyond targetObjectCount. Each
        /// gets velocity (0, 0.7, 0) and a Z rotation of r.Z plus a random offset in [-4, 4); r.Z
        /// 90 gives 86 to 94. Each has lifetime 600, scale 1.5, HP 1, damage 55 and hit radius 1.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0.0f;
            P.Y += 0;
            float kiri = 2;
            for (float i = 0; i < kiri; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 vect = new Vector3(0f, 0.7f, 0);
    
                    Vector4 R = Vector4.Zero;
                    R.Z +=  ((float)rnd.NextDouble() - 0.5f) * 8.0f + r.Z;
                    Vector3 r_spd = new Vector3(0, 0, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        // The slot is filled in place. The new shot then sits at gameObjectCount -
                        // 1, which the following setters and effects use.
                        gameObjects[gameObjectCount++].set_obj(
                             P, 600, 1.5f, 0.0f,
                            vect,
                            R,
                            r_spd,
                            new Vector4(0.4f, 0.5f, 0.8f, 0.6f));
                        gameObjects[gameObjectCount-1].set_HP(1.0f);
                        gameObjects[gameObjectCount - 1].set_damage(55.0f);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.0f, 0, 0, 10));

                        float max_bom = 1;
                        float bom_roll = (float)rnd.NextDouble() * 180;
                        // 小爆発エフェクト
                        for (float bom_ef_i = 0; bom_ef_i < max_bom; bom_ef_i++)
                        {
                            // sec is (0.5 + 0..6) × 0.4, so it lies in [0.2, 2.6). It is passed
                            // together with a rate of -sec × 0.1.
                            float sec = (0.5f + (float)rnd.NextDouble() * 6f) * 0.4f;

                            // With max_bom 1, the angle term is just bom_roll, a random 0..180.
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3, new Vector3(0f, 0f, 0f),
                                new Vector3(0, 0, ((360.0f / max_bom)) * bom_ef_i + bom_roll),
                                Vector3.Zero,
                                sec, -sec * 0.1f,
                                new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                        }
                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1.0f, 0.5f));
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


        /// <summary>
        /// Each live shot is stepped once. A shot that reports false is removed, and bursts into
        /// chips first only if its HP is below zero, so shots that expire or leave the bounds
        /// vanish without a burst.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {

            for (int i = 0; i < gameObjectCount; )
            {
                // 爆風の更新
                if (!gameObjects[i].Update(1, eye))
                {
                    // オブジェクト削除なのでi++しない
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }
                    // void_obj moves the last live shot into slot i. i therefore stays the same,
                    // and that moved shot is stepped next in this same pass.
                    void_obj(i);
                }
                else
                {
                    i++;
                }
                
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count, so removal costs one swap
        /// and the retired data stays parked past the live range. With count 5, removing slot 1
        /// moves slot 4 into 1 and leaves count 4.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;

        }

        /// <summary>
        /// Emits two chips at the shot's position in its color, with alpha forced to 0.8. Each is
        /// angled 180 ± 60, gets 15 + rnd.Next(0, 15) (15 to 29) as its third argument, and has a
        /// velocity Y of 0.35 to 0.65.
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;
            for (int k = 0; k < 2; k++)
            {
                float r = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                
                chip.set_obj(gameObjects[i].Position, 1,
                    15 + rnd.Next(0,15),
                    1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3(0, 0.35f + ((float)rnd.NextDouble()) * 0.30f, 0),
                    new Vector4(0, 0, r, 0), col);
            }
        }


        /// <summary>
        /// Tests every live shot against a target at P with radius H.X and returns the summed
        /// damage of all touching shots, or 0. The reach compares squared distance with r² + H.X²,
        /// not (r + H.X)². With shot radius 1 and H.X 3 the limit is 10, about 3.16 units, where
        /// the radii sum to 4. Z is checked alone first as a quick reject, then the XY distance
        /// decides.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H,float D)
        {
            if( gameObjectCount == 0){
                return 0;
            }
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                

                float zh = P.Z - gameObjects[i].Position.Z;
                if (zh * zh > gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    continue;
                }
                
                Vector3 wh = gameObjects[i].Position - P;
                Vector2 hv = new Vector2(wh.X, wh.Y);

                if (hv.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    set_bom(i);
                    damage += gameObjects[i].get_damage();
                    // Each hit shot bursts and loses D HP but stays in the array. With HP 1, any D
                    // above 1 leaves it below zero, so the next UpdateGameObjects removes it and
                    // runs set_bom for it again.
                    gameObjects[i].add_HP(-D);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
                


            if (damage > 0) {
                return damage;
            }
            return 0;

        }

        // 敵の数を取得する
        public int get_max()
        {
            // The live count is the index bound for get_pos, get_hit_size, get_damage and
            // set_damage.
            return gameObjectCount;
        }

        // 指定した敵の座標を取得する
        public Vector3 get_pos(int i)
        {
            Vector3 p = Vector3.Zero;
            // Returns Vector3.Zero for an index above gameObjectCount.
            if (i <= gameObjectCount)
            {
                p = gameObjects[i].Position;
            }
            return p;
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
            // Lowers the shot's HP by D. Removal waits for the next UpdateGameObjects.
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        // 当たり判定  返り値はダメージ
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // This version reports 0; the test that sums damage is hit_check_damage.
            return 0.0f;
        }
        
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }


        /// <summary>
        /// Draws every shot twice. The first pass uses scale 0.6 with destination blend
        /// SourceColor, the second uses full size with destination blend One. The destination blend
        /// is then set back to InverseSourceAlpha for later drawing. Only the destination blend is
        /// changed here.
        /// </summary>
        private void DrawGameObjects()
                {
                    GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
                    DrawGameObjectsWithShaderInstancing(0.6f);
                    
                    
                    GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                    DrawGameObjectsWithShaderInstancing(1);

                    GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


                }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
                {
                    // The parameter arrays grow to part.MaxInstances when it exceeds their length,
                    // so any batch fits.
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
                        // Shots are uploaded in batches of at most MaxInstances; with 120 shots
                        // and MaxInstances 50, the batches are 50, 50 and 20. Entries past
                        // numToDraw keep older data but are not drawn.
                        int numToDraw = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < numToDraw; j++)
                        {
                            // Three Vector4 slots per shot carry position with scale × scl,
                            // rotation axis with angle, and color. They are committed before each
                            // batch's Draw.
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
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(numToDraw);

                    }
                    part.End();
                }


            }


    }

}
