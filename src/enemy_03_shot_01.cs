/*
 * Pool of enemy shots grouped by id into formations around a per-id anchor. set_obj appends a shot
 * tagged with its id and that id's running count. UpdateGameObjects runs each shot's own Update,
 * pulls survivors toward their formation slot through float_motion, and swaps failures out of the
 * live range, adding explosion, item, score, sound and debris when HP went negative.
 * hit_check_damage tests shots against a circle and sums their damage, while sort and sort_one
 * renumber a group's counts. Draw sends the live range in shader-instancing batches, twice with
 * different blending and scale.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class enemy_03_shot_01 : Shot_base_enemy
    {
	    /// <summary>
	    /// targetObjectCount caps live shots at 500, below the 510 array slots; set_obj adds
	    /// nothing once the cap is reached.
	    /// </summary>
	    public const int InitialGameObjectCount = 500;
        int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-batch shader parameter buffers; they start with 50 entries and grow to a part's
        /// MaxInstances when needed.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        protected const int MAX = 510;

        protected const int ID_MAX = 30;
        EYE_STATE eye;
        Game this_game;
	    enemy_03_shot_01_obj[] gameObjects;
	    ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        int gameObjectCount;

        /// <summary>
        /// Per-id formation state, indexed by id from 0 to ID_MAX - 1: anchor position, anchor
        /// roll, the next count to hand out, and a timer that drives the orbit angle.
        /// </summary>
        protected Vector3[] pos_ID = new Vector3[ID_MAX];
        protected Vector3[] roll_ID = new Vector3[ID_MAX];
        protected int[] shot_ID_count = new int[ID_MAX];
        protected float[] ID_timer = new float[ID_MAX];

        Random rnd;
        Model mod;
        InstancedModel instancedModel;

        int ef_timer;
        Chip_effect_01 chip;
        /// <summary>
        /// The same Random_Seed gives the same sequence of spin and debris values. The chip debris
        /// effect is created here and registered in game.Components.
        /// </summary>
        public enemy_03_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            for (int i = 0; i < ID_MAX; i++)
            {
                pos_ID[i] = Vector3.Zero;
                roll_ID[i] = Vector3.Zero;
                shot_ID_count[i] = 0;
                ID_timer[i] = 0f;
            }
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            this.DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// gameObjects is created only here, so set_obj, the update pass and the hit checks need
        /// LoadContent to have run first.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e03s/enemy_03_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e03s/enemy_03_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_03_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        /// <summary>
        /// Both loops run exactly once, so each call adds at most one shot and does nothing at the
        /// cap. Z is zeroed to keep shots in the XY plane used by the 2D hit test. Example: d = 2
        /// gives HP 40 and a hit radius of 2.0; damage is 1.5 plus 1.5 times get_dif(). id must be
        /// 0 to 29.
        /// </summary>
        public void set_obj(int id, Vector3 P ,Vector3 r , float d ){

            P.Z = 0f;
            for (float j = 0f; j < 1; j++)
            {
                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector3 V = new Vector3(0f, -0.4f, 0f);
                        Vector4 R = new Vector4(r.X ,r.Y ,r.Z , 0f);
                        Vector3 RS = new Vector3(0f, 0f, (float)rnd.NextDouble() - 0.5f);
                        
                        // Spin is zeroed, but rnd.NextDouble was still called above, so the seeded
                        // sequence still advances.
                        RS *= 0f;
                        for (float j_ = 0f; j_ < 1; j_++)
                        {
                            if (gameObjectCount < targetObjectCount)
                            {
                                  // Indexing the array directly lets the struct's set_obj fill the
                                  // slot in place. The new shot receives the id's current count
                                  // before that count is incremented.
                                  gameObjects[gameObjectCount++].set_obj(id, shot_ID_count[id], P, 100f, 1.5f+d, 0f, V, R, RS, new Vector4(0.5f, 0.2f, 1f, 1f));
                                  float hp = 20f * d;

                                  gameObjects[gameObjectCount - 1].set_HP(hp);
                                  float da = 1.5f + all_e.get_dif()*1.5f;
                                  gameObjects[gameObjectCount - 1].set_damage(da);	
                            
                                  gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + d * 0.25f , 0f, 0f, 50290.95f)); 
                             
                                  shot_ID_count[id]++;
                            }
                        }
                    }

            }
        }
        public void set_pos_ID(int id, Vector3 P , Vector3 R)
        {
            pos_ID[id] = P;
            roll_ID[id] = R;
        }
        public void void_shot_ID_count(int id)
        {
            shot_ID_count[id] = 0;
        }
        public void set_shot_ID_count(int id, int x)
        {
            shot_ID_count[id] = x;
        }
        public void add_ID_timer(int id , float add)
        {
            ID_timer[id] += add;
        }
        public void set_ID_timer(int id, float t){
            ID_timer[id] = t;
        }
        /// <summary>
        /// i advances only when a shot survives. On removal, void_obj moves the last live shot into
        /// slot i, which must be checked next. Example: count 3 and slot 1 fails, so slot 2 moves
        /// to 1, the count becomes 2, and slot 1 is tested again.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {

                if (gameObjects[i].Update(1.5f, eye))
                {
                    float_motion(i);
                    i++;
                }
                else
                {
                    // Only shots with negative HP get explosion, item, score, sound and debris;
                    // shots removed for any other reason vanish silently.
                    if (gameObjects[i].HP < 0f)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        for (int j = 0; j < 1; j++)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 0.65f * gameObjects[i].Scale, 0.6f, 120f);
                        }
                        all_e.add_score(20f);
                        all_e.se.play_se_bom(4);
                        for (int j = 0; j < 1; j++)
                        {
                            // roll lies between 90 and 270. The following arguments range over 20
                            // to 39, 2.5 to 3.5, and 0.25 to 0.5 in Y.
                            float roll = 180f + ((float)rnd.NextDouble() - 0.5f) * 180f;
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20),
                                2.5f + (float)rnd.NextDouble() , -0.05f, new Vector3(0f, 0.25f + (float)rnd.NextDouble()*0.25f, 0f), new Vector4(0f, 0f, roll, 0f), gameObjects[i].color * 2f);
                        }
                    }
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            // Each id's timer rises once per frame and wraps to 0 after passing 360. float_motion
            // multiplies it by 5 degrees, and 360 × 5 = 1800 is five whole turns, so the wrap
            // keeps the orbit continuous apart from one frame held at 0 degrees.
            for (int i = 0; i < ID_MAX; i++)
            {
                ID_timer[i]++;
                if (ID_timer[i] > 360f)
                {
                    ID_timer[i] = 0f;
                }
            }
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
        }

        /// <summary>
        /// Motion starts after 20 frames of a shot's life. ID_count picks a ring: 0 gives ring 0, 1
        /// to 10 ring 1, 11 to 20 ring 2, 21 to 30 ring 3, and higher counts ring 4. The slot is
        /// anchor P, plus PP = (0, 8.5 - 1.2 × ring) rotated by the id's Z roll, plus PPP of radius
        /// 1.4 × ring turned by ID_timer × 5 degrees plus 36 degrees per ID_count modulo 10, which
        /// spreads ten counts round a ring.
        /// </summary>
        private void float_motion(int i)
        {
            float AT = gameObjects[i].action_timer;
            int id = gameObjects[i].ID;
            int id_C = gameObjects[i].ID_count;
            if (AT >= 20f) {
                int id_pos = 0;

                if (id_C == 0)
                {
                    id_pos = 0;
                }
                else if (id_C < 11)
                {
                    id_pos = 1;
                }
                else if (id_C < 21)
                {
                    id_pos = 2;
                }
                else if (id_C < 31)
                {
                    id_pos = 3;
                }    
                else
                {
                    id_pos = 4;
                }
                Vector3 P = pos_ID[id];// 基本座標
                Vector3 PP = new Vector3(0, 6.5f - 1.2f * id_pos, 0);// 本来の配置
                Vector3 PP_move = new Vector3(0, 2, 0);
                PP += PP_move;
                PP = Vector3.Transform(PP, Matrix.CreateRotationZ(roll_ID[id].Z));
                float yure = id_C % 10 * 36f;
                Vector3 PPP = new Vector3(0, id_pos * 1.4f, 0);
                PPP = Vector3.Transform(PPP, Matrix.CreateRotationZ(MathHelper.ToRadians(ID_timer[id] * 5 + yure)));
                // The offset from the slot is scaled each frame by 0.98 - f, where f grows from 0
                // at 20 frames to its 0.5 cap at 140 frames. Example: at 80 frames f = 0.25, so an
                // offset of 10 shrinks to 7.3.
                float f = (AT - 20f) / 240f;
                if (f > 0.5f)
                {
                    f = 0.5f;
                }
                gameObjects[i].Position -= (P + PP + PPP);
                gameObjects[i].Position *= (0.98f - f);        // 中心に寄らせる
                gameObjects[i].Position += (P + PP + PPP);
                gameObjects[i].move_roll = roll_ID[id];
                gameObjects[i].RotateAxis.Z = roll_ID[id].Z;
            }
        }

        /// <summary>
        /// Swap-remove: the last live shot takes slot i and the removed one is parked just past the
        /// live range. Order is not kept, and gameObjectCount must be above zero.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_03_shot_01_obj swapTemp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = swapTemp;
        }
        /// <summary>
        /// Marks every shot of the id with HP -1. Negative HP is what UpdateGameObjects checks
        /// before playing destruction effects when a shot drops out.
        /// </summary>
        public void void_ID(int id)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].HP = -1f;
                }
            }
        }
        /// <summary>
        /// Counts the id's shots into S and stores that as the next count. It then finds the first
        /// missing count below S and lowers every higher count by one, closing that single gap.
        /// Example: counts 0, 1, 3 give S = 3; 2 is missing, so 3 becomes 2.
        /// </summary>
        public void sort_one(int id) {
            int S = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    S++;
                }
            }
            shot_ID_count[id] = S;
            for (int i = 0; i < S; i++)
            {
                if (loop(i, id))
                {

                }
                else
                {
                    for (int n = 0; n < gameObjectCount; n++)
                    {
                        if (gameObjects[n].ID == id && gameObjects[n].ID_count > i)
                        {
                            gameObjects[n].ID_count--;
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Closes every gap, not just one: after a shift i is not advanced, so the same count is
        /// checked again. Example: 0, 2, 4 becomes 0, 1, 3 and then 0, 1, 2. shot_ID_count is
        /// written only after the loop.
        /// </summary>
        public void sort(int id)
        {
            int S = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    S++;
                }
            }
            for (int i = 0; i < S; )
            {
                if (loop(i, id))
                {
                    i++;
                }
                else
                {
                    for (int n = 0; n < gameObjectCount; n++)
                    {
                        if (gameObjects[n].ID == id && gameObjects[n].ID_count > i)
                        {
                            gameObjects[n].ID_count--;
                        }
                    }
                }
            }
            shot_ID_count[id] = S;
        }

        /// <summary>
        /// True when any live shot of the id holds exactly count n.
        /// </summary>
        bool loop(int n, int id)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id && gameObjects[i].ID_count == n)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// ht picks the effect. 0 and 1 call bom_ef.set_obj at the shot with different arguments.
        /// 999 calls bom_ef_2 halfway between shot and TP, for example at (2, 1) for a shot at (0,
        /// 0) and TP at (4, 2). Other values draw nothing. The effect color always has alpha 0.5.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 4, 3, col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 8, 4, col);
            }
            if (ht == 999)
            {
                Vector3 PS = TP - gameObjects[i].Position;
                PS *= 0.5f;
                PS += gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(PS, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }
        /// <summary>
        /// Hit test in the XY plane: squared distance is compared with the shot's squared radius
        /// plus H.X squared, so with radius 2 and H.X 1 a hit needs a distance under about 2.24.
        /// H.W of 999 adds a midpoint effect and damage but leaves the shot. Otherwise, H.W under
        /// 100 calls eye.set_shake, and a get_hit_type result of 9 only lowers HP. Any other result
        /// explodes the shot, adds its damage and removes it at once.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float damage = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 T = gameObjects[i].Position - P;
                Vector2 T_vec = new Vector2(T.X, T.Y);

                if (T_vec.LengthSquared() < gameObjects[i].get_hit_range() + H.X*H.X)
                {
                    if (H.W != 999)
                    {//敵の大きさと攻撃内容
                        if (H.W < 100f)
                        {
                            eye.set_shake(0.5f, 0.8f);
                        }
                        {
                            float out_ = all_e.get_hit_type(0, H.W);
                            if(out_ == 9)
                            {
                                gameObjects[i].HP -= D;//　弱攻撃の時
                            }
                            else
                            {
                                set_bom(i, 1 , P);			// 爆発発生
                                gameObjects[i].HP -= D;//　強攻撃の時
                                damage += gameObjects[i].get_damage();
                                // Removed here without the score, item or debris of the update
                                // pass; i-- makes the loop retest the shot swapped into slot i.
                                void_obj(i);
                                i--;
                                continue;
                            }
                        }
                    }
                    else
                    {//敵の大きさと攻撃内容
                        set_bom(i, 999, P);
                    }
                    // Type-9 hits and 999 hits reach here, so the shot stays live and still adds
                    // its damage.
                    damage += gameObjects[i].get_damage();
                }

            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            if (damage > 0f)
            {
                return damage;
            }
            else
            {
                return 0;
            }
        }
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 n = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                n = gameObjects[i].Position;
            }
            return n;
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
            return 0f;
        }
        /// <summary>
        /// Lowers that shot's HP by D through add_HP(-D); removal and its effects are left to
        /// UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        #region Draw

        public override void Draw(GameTime gameTime)
        {

            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// Two passes over the same shots: first at 0.6 scale with DestinationBlend SourceColor,
        /// then at full scale with One. InverseSourceAlpha is set at the end, so later drawing sees
        /// that mode.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Each model part gets its own Begin and End, and within them shots go in batches of at
        /// most MaxInstances. Example: 120 shots with MaxInstances 50 give batches of 50, 50 and
        /// 20. Entries past 20 in the last batch keep old values, but only currDraw instances are
        /// drawn.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect e = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // 1000 個が 5 だと 200 個ずつにして呼び出す
                for (int i = 0; i < gameObjectCount; )
                {
                    int currDraw = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < currDraw; j++, i++)
                    {
                        // Per instance, param0 holds position and scaled size, param1 the rotation
                        // axis and angle, and param2 the RGBA color.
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
                    }

                    e.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    e.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    e.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new parameter values to the active effect before
                    // the batch is drawn.
                    e.CommitChanges();

                    part.Draw(currDraw);
                }

                part.End();
            }
        }

        #endregion
        /// <summary>
        /// Always returns 0; hit checks that apply damage go through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
