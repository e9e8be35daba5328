/*
 * Keeps a pool of up to 800 live enemy bullets in an array that LoadContent allocates, so set_obj
 * needs LoadContent to have run first. set_obj fires a fan of nine bullets. UpdateGameObjects
 * moves the live ones and removes finished ones by swapping each with the last live entry, adding
 * explosion, item and score effects for bullets whose HP went below zero. hit_check_damage tests
 * circle overlap in the XY plane; it either damages and removes bullets or, in graze mode, only
 * plays an effect. Draw renders the live bullets twice with shader instancing, using different
 * blend modes and scales.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DirectX = Microsoft.DirectX;
using DirectXInput = Microsoft.DirectX.DirectInput;
namespace jalvaNex
{
    class st2_enemy_01_shot_02 : Shot_base_enemy
    {
        /// <summary>
        /// Array capacity; the live count is capped lower by targetObjectCount (800).
        /// </summary>
        protected const int MAX = 810;
        private EYE_STATE eye;
        private Game this_game;
        public const int InitialGameObjectCount = 800;
        private int targetObjectCount = InitialGameObjectCount;
        private boss_01_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancePipeline.InstancedModel instancedModel;
        /// <summary>
        /// These start at 50 entries and are grown to the model part's MaxInstances at draw time.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        private Chip_effect_01 chip;
        private float limit_timer;
        private int ef_timer;

        public st2_enemy_01_shot_02(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);
            // The chip effect is owned by this pool: it is added to the components here and
            // disposed with it.
            chip = new Chip_effect_01(game, E, Random_Seed);
            Game.Components.Add(chip);

            this.DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02_in");
            // Selects shader instancing, which matches the parameter arrays filled in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            // Allocated here rather than in the constructor, so spawning before content has loaded
            // would find no array.
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 r, float LT, float d, float s, Vector4 COL)
        {
            // Z is forced to 0 because collisions and movement only use X and Y.
            P.Z = 0;
            // xx runs from -4 to 4 for nine bullets. Velocity is (xx * 0.03, s - |xx| * 0.1); with
            // s = 1 the middle bullet gets (0, 1) and the outermost ones get (±0.12, 0.6), so the
            // fan bends back at its edges.
            for (float xx = -4; xx < 5; xx++)
            {
                // Once the pool is full, the rest of the fan is dropped without any notice.
                if (gameObjectCount < targetObjectCount)
                {
                    float abs_xx = xx;
                    if (abs_xx < 0) { abs_xx *= -1; }
                    Vector3 VELO = new Vector3(xx * 0.03f, s - abs_xx * 0.1f, 0);
                    Vector4 ROTA = new Vector4(r.X, r.Y, r.Z, 0);
                    Vector3 SPIN = new Vector3(0, 0f, 0);
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, LT, 1 + d, 0, VELO, ROTA, SPIN, COL);
                        // Every bullet gets 80 HP and deals 2 damage. Its hit radius X grows with
                        // d as 0.5 + 0.25 * d.
                        const float Enemy_MAX_HP = 80f;
                        gameObjects[gameObjectCount - 1].set_HP(Enemy_MAX_HP);
                        const float O_damage = 2f;
                        gameObjects[gameObjectCount - 1].set_damage(O_damage);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * 0.25f, 0, 0, 50350.1f));
                    }
                }
            }
        }
        /// <summary>
        /// dt is ignored; every bullet steps by a fixed 1 each frame.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer ++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
            //ナンチャッテオブジェクトプール
            for (int i = 0; i < gameObjectCount; )
            {
                // Update returning true means the bullet is still alive. Its step is the velocity
                // plus a constant (0, 0.2, 0), rotated by move_roll.Z in radians. Velocity then
                // decays by 5% a frame, so (0.12, 0.6) becomes (0.114, 0.57), letting the fan
                // spread fade while the steady push stays.
                if (gameObjects[i].Update(1, eye))
                {
                    Vector3 MX = gameObjects[i].Velocity + new Vector3(0.0f, 0.2f, 0.00f);
                    MX = Vector3.Transform(MX, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += MX;
                    gameObjects[i].Velocity *= 0.95f;
                    // i only advances for a kept bullet, because a removal swaps the last live
                    // bullet into slot i and that one still has to be checked.
                    ++i;
                }
                else
                {
                    // A bullet ending with HP below zero explodes and plays a sound. It drops an
                    // item and adds 30 points unless its HP is exactly -999 or limit_timer is
                    // negative.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        if (gameObjects[i].HP != -999 && limit_timer >= 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(30f);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    void_obj(i);
                }
            }
            // Clamps the live count back to the target if it ever goes over it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// Removal in O(1): the last live bullet moves into slot i and the count shrinks. Bullet
        /// order is not kept.
        /// </summary>
        private void void_obj(int i)
        {
            var tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }
        /// <summary>
        /// Setting HP to -1 makes the next UpdateGameObjects remove every bullet through the death
        /// path, with its explosion, sound and any item and score.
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
        /// <summary>
        /// ht 0 gives the death explosion, type 2. ht 1 gives the hit explosion, type 3. ht 999
        /// plays a graze effect halfway between the bullet and TP. All three draw with the bullet's
        /// color at alpha 0.5.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 TMP_COL = gameObjects[i].color;
            TMP_COL.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, TMP_COL);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 0, TMP_COL);
            }
            if (ht == 999)
            {
                Vector3 mid_pos = TP - gameObjects[i].Position;
                mid_pos = mid_pos * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15f, new Vector2(1.00f, 1.00f), 0.10f, 0.05f, 0.8f, -0.02f, TMP_COL);
            }
        }
        /// <summary>
        /// Compares squared XY distance with the bullet's get_hit_range() plus the square of H.X,
        /// and sums the damage of every bullet that overlaps. When H.W is 999 (graze), only the
        /// midpoint effect plays, and the bullet keeps its HP and stays in the pool. Otherwise the
        /// bullet loses D HP, gets a hit explosion and camera shake when H.W is under 100, and is
        /// removed at once without going through the death effects in UpdateGameObjects.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D){
            if(gameObjectCount == 0){return 0;}
            float dd = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 d = gameObjects[i].Position - P;
                Vector2 d2 = new Vector2(d.X, d.Y);
                if (d2.LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            set_bom(i, 1, P);
                            eye.set_shake(0.7f, 0.8f);
                        }
                        gameObjects[i].HP -= D;
                    }else{
                        set_bom(i, 999, P);
                    }
                    dd += gameObjects[i].get_damage();
                    if (H.W != 999)
                    {
                        void_obj(i);
                        // Steps back so the bullet that was just swapped into slot i gets tested
                        // too.
                        i--;
                    }
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            if (dd > 0)
            {
                return dd;
            }
            return 0;
        }
        /// <summary>
        /// Returns the live count, which callers use as the loop bound for the accessors below.
        /// </summary>
        public int get_max() { return gameObjectCount; }
        /// <summary>
        /// Returns Vector3.Zero for any index above gameObjectCount; the accessors below use the
        /// same bound check.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;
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
            else
            {
                return Vector4.Zero;
            }
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else
            {
                return 0;
            }
        }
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
            // Draws two layers: first at 0.6 scale with DestinationBlend set to SourceColor, then
            // at full scale with additive blending. After that it sets DestinationBlend back to
            // InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancePipeline.InstancedModelPart part in instancedModel.ModelParts)
            {
                // Grows the three parameter arrays together so that any batch fits in them.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // explicit batching
                int start = 0;
                // Splits the live bullets into batches of at most MaxInstances, so 130 bullets
                // with a limit of 50 are drawn as 50, 50 and 30. start goes up inside the inner
                // loop, so it is both the bullet index and the batch cursor.
                while (start < gameObjectCount)
                {
                    int batchSize = Math.Min(gameObjectCount - start, part.MaxInstances);
                    for (int i = 0; i < batchSize; i++)
                    {
                        // Each instance packs position plus scaled size, then rotation axis plus
                        // angle, then color, into three Vector4s.
                        instanceParam0[i].X = gameObjects[start].Position.X;
                        instanceParam0[i].Y = gameObjects[start].Position.Y;
                        instanceParam0[i].Z = gameObjects[start].Position.Z;
                        instanceParam0[i].W =                               gameObjects[start].Scale * scl;
                        instanceParam1[i].X = gameObjects[start].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[start].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[start].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[start].Rotation;
                        instanceParam2[i].X = gameObjects[start].color.X;
                        instanceParam2[i].Y = gameObjects[start].color.Y;
                        instanceParam2[i].Z = gameObjects[start].color.Z;
                        instanceParam2[i].W = gameObjects[start].color.W;
                        start++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Only the first batchSize entries are drawn; leftover entries from earlier
                    // batches further along the arrays are ignored.
                    part.Draw(batchSize);
                }
                part.End();
            }
        }

        /// <summary>
        /// The base hit check here always reports zero damage; the real collision test is
        /// hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
