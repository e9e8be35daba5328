/*
 * Manages a pool of boss bullets kept in a fixed array, where each bullet belongs to one of 30
 * numbered groups and holds a slot index inside its group. set_obj adds bullets, and
 * UpdateGameObjects takes them through three timed phases: braking, gathering into a rotating ring
 * around the group centre given by set_pos_ID, then an upward drift once move_start is called.
 * Dead bullets are swap-removed, with explosion, chip, item and score effects. hit_check_damage
 * tests another object against the bullets, and Draw renders them in two blended instanced passes.
 * The per-group arrays are shared state, written through the public setters and read on every
 * update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class boss_02_shot_01 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;
        protected const int ID_MAX = 30;
        private EYE_STATE eye;
        private Game this_game;
        private enemy_03_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;
        int ef_timer;

        Chip_effect_01 chip;

        float limit_timer;

        /// <summary>
        /// Caps the live bullets at 100 of the MAX array slots; set_obj refuses new bullets at this
        /// count.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        // Instance Shader Params
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Per-group state indexed by bullet ID from 0 to ID_MAX-1: pos_ID is the ring centre,
        /// shot_ID_count is the next slot index handed out, and ID_timer is the ring's rotation in
        /// degrees.
        /// </summary>
        protected Vector3[] pos_ID = new Vector3[ID_MAX];
        protected Vector3[] roll_ID = new Vector3[ID_MAX];
        protected int[] shot_ID_count = new int[ID_MAX];
        protected float[] ID_timer = new float[ID_MAX];

        public boss_02_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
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
                ID_timer[i] = 0;
            }

            // The chip effect is registered as its own game component so it updates and draws by
            // itself; Dispose releases it together with this component.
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
        /// Load the bullet models and set up instancing.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/BOSS/s1/boss_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/BOSS/s1/boss_shot_01_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // gameObjects is allocated only here, so set_obj must not be called before LoadContent
            // has run.
            InitializeGameObjects();
        }
        /// <summary>
        /// Initialize the bullet array and count.
        /// </summary>
        void InitializeGameObjects()
        {
            gameObjects = new enemy_03_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(int id, Vector3 P, Vector3 r, float d, float sv)
        {
            // Bullets are flattened onto the Z=0 plane; the ring placement and the hit test work
            // in X and Y.
            P.Z = 0;
            float ses = 1;
            for (float i = 0; i < ses; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 v = new Vector3(0, sv, 0);
                    Vector4 R = new Vector4(r.X, r.Y, r.Z, 0);
                    Vector3 v2 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    v2 *= 0;

                    for (int j = 0; j < 1; j++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // The group's current shot_ID_count becomes this bullet's slot index,
                            // which later picks its ring position; the count is incremented below
                            // so the next bullet of the group gets the next slot.
                            gameObjects[gameObjectCount++].set_obj(id, shot_ID_count[id], P, 100, 1.5f + d, 0, v, R, v2, new Vector4(0.5f, 0.2f, 0f, 1));
                            
                            // Hit points scale with d: d=1 gives 200, or 250 in hard mode.
                            float h = 200 * d;
                            if (all_e.get_hard() == 1)
                            {
                                h *= 1.25f;
                            }
                            gameObjects[gameObjectCount - 1].set_HP(h);


                            // Damage the bullet deals: 5 plus 5 per difficulty step, e.g. 15 at
                            // difficulty 2.
                            float damage_num = 5 + all_e.get_dif() * 5;
                            gameObjects[gameObjectCount - 1].set_damage(damage_num);


                            // The hit radius grows with d as well, e.g. 1.5 at d=1.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1 + d * 0.5f, 0, 0, 50250.99f));

                            shot_ID_count[id]++;
                        }
                    }
                }
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        public void set_pos_ID(int id,Vector3 P, Vector3 R)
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
        public void add_ID_timer(int id, float add)
        {
            ID_timer[id] += add;
        }
        public void set_ID_timer(int id, float t)
        {
            ID_timer[id] = t;
        }

        /// <summary>
        /// Update bullet object position, orientation.
        /// Purge bullet objects which are no longer alive.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            // i advances only when a bullet survives, because void_obj moves the last live bullet
            // into slot i and that bullet must be processed too.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(2, eye))
                {
                    float t = gameObjects[i].action_timer;
                    int bid = gameObjects[i].ID;
                    int cid = gameObjects[i].ID_count;
                    // m is the phase length in updates: below 120 the bullet only brakes, from 120
                    // to 240 it gathers into its ring slot, and after 240 it may drift upward.
                    float m = 120;
                    if (t < m)
                    {
                        //ブレーキ
                        gameObjects[i].Velocity *= 0.99f;
                    }
                    else if(t < m + m)
                    {
                        // Slots 0 to 19 form the inner ring of radius 4 and slots 20 and up the
                        // outer ring of radius 8, each with positions 18 degrees apart plus the
                        // group's ID_timer rotation; e.g. slot 25 sits at 90 degrees on the outer
                        // ring.
                        int ROW = 0;
                        if (cid < 20)
                        {
                            ROW = 1;
                        }
                        else
                        {
                            ROW = 2;
                        }
                        Vector3 pp = pos_ID[bid];
                        float r = (cid % 20) * 18;
                        Vector3 S = new Vector3(0, 0 + ROW * 4, 0);
                        S = Vector3.Transform(S,
                        Matrix.CreateRotationZ(MathHelper.ToRadians(ID_timer[bid] + r)));
                        // inter grows linearly from 0 toward 0.3 over the gathering phase; e.g. at
                        // t=180 it is 0.15.
                        float inter = (t - m) / (float)m;
                        inter *= 0.3f;
                        if (inter > 0.4f)
                        {
                            inter = 0.4f;
                        }

                        // Shifting into slot-relative space, scaling, then shifting back closes
                        // fraction inter of the remaining distance to the slot on each update, so
                        // the bullet eases in instead of jumping.
                        gameObjects[i].Position -= (pp + S);

                        gameObjects[i].Position *= (1.0f - inter);

                        gameObjects[i].Position += (pp + S);

                        float rot = MathHelper.ToRadians(ID_timer[bid] + r);

                        // When heading and target angle are more than half a turn apart, the
                        // heading is moved by a full turn so the easing below turns the shorter
                        // way.
                        if (rot - gameObjects[i].move_roll.Z > 3.14f)
                        {
                            gameObjects[i].move_roll.Z += 6.28f;
                        }
                        if (rot - gameObjects[i].move_roll.Z < -3.14f)
                        {
                            gameObjects[i].move_roll.Z -= 6.28f;
                        }
                        // Same easing as the position: the heading keeps 96 percent of its offset
                        // from the target angle each update, and the result becomes the drawn
                        // rotation axis Z.
                        gameObjects[i].move_roll.Z -= rot;

                        gameObjects[i].move_roll.Z *= 0.96f;

                        gameObjects[i].move_roll.Z += rot;

                        gameObjects[i].RotateAxis.Z = gameObjects[i].move_roll.Z;


                        //ブレーキ
                        gameObjects[i].Velocity *= 0.99f;


                    }
                    else
                    {
                        // move_start sets scall_vect to 1; such bullets gain 0.01 upward speed per
                        // update until their Y speed reaches 0.5.
                        if (gameObjects[i].scall_vect == 1)
                        {
                            if (gameObjects[i].Velocity.Y < 0.5f)
                            {
                                gameObjects[i].Velocity.Y += 0.01f;
                            }
                        }
                    }
                    
                    i++;
                }
                else
                {
                    // A bullet leaves the pool when Update reports it finished, but only one whose
                    // HP fell below zero explodes and sheds chips, and only while limit_timer is
                    // positive does it also drop an item and add 10 points per unit of scale.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0,Vector3.Zero);
                        if (limit_timer > 0)
                        {
                            if (gameObjects[i].Scale >= 3)
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 3, gameObjects[i].color * 2, 0.7f * gameObjects[i].Scale, 0.6f, 120);
                            }
                            else
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 3, gameObjects[i].color * 2, 0.6f * gameObjects[i].Scale, 0.6f, 120);
                            }
                            all_e.add_score(10 * gameObjects[i].Scale);
                        }
                        all_e.se.play_se_bom(4);
                        // Bullets of scale 3 or more shed 5 chips instead of 3, each aimed between
                        // 90 and 270 degrees with random life and speed.
                        int chip_num = 3;
                        if (gameObjects[i].Scale >= 3)
                        {
                            chip_num = 5;
                        }
                        for (int j = 0; j < chip_num; j++)
                        {
                            float angl = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20),
                                2 + (float)rnd.NextDouble(), -0.05f,
                                new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0),
                                new Vector4(0, 0, angl, 0), gameObjects[i].color * 2.5f);
                        }
                    }
                    void_obj(i);
                }
            }

            // Keeps the live count within targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // Each group's ring turns 2 degrees per update and wraps once it passes 360.
            for (int i = 0; i < ID_MAX; i++)
            {
                ID_timer[i] += 2;
                if (ID_timer[i] > 360)
                {
                    ID_timer[i] -= 360;
                }
            }

            ef_timer++;
            if (ef_timer > InitialGameObjectCount)
            {
                ef_timer = 0;
            }
        }
        /// <summary>
        /// Swap-removal: the removed bullet trades places with the last live one and the count
        /// drops, so removal is constant time but bullet order changes.
        /// </summary>
        void void_obj(int i)
        {
            enemy_03_shot_01_obj obj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = obj;
        }
        /// <summary>
        /// Marks every bullet of the group with HP -1, so the next update destroys them through the
        /// explosion and reward path.
        /// </summary>
        public void void_ID(int id)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].HP = -1;
                }
            }
        }
        /// <summary>
        /// Starts the upward drift for every bullet whose HP is not negative.
        /// </summary>
        public void move_start()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].HP >= 0)
                {
                    gameObjects[i].scall_vect = 1;
                }
            }
        }
        /// <summary>
        /// Counts the group's bullets and stores that as the next slot index, then finds the first
        /// slot number from 0 to count-1 that no bullet holds and shifts each higher slot down by
        /// one, closing only that gap; e.g. slots {0,2,3} become {0,1,2}.
        /// </summary>
        public void sort_one(int id)
        {
            int counter = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    counter++;
                }
            }
            shot_ID_count[id] = counter;
            for (int i = 0; i < counter; i++)
            {
                if (!(loop(i, id)))
                {
                    for (int j = 0; j < gameObjectCount; j++)
                    {
                        if (gameObjects[j].ID == id && gameObjects[j].ID_count > i)
                        {
                            gameObjects[j].ID_count -= 1;
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Like sort_one but keeps closing gaps, retrying the same i after each shift, until slot
        /// numbers 0 to count-1 are all held; e.g. slots {1,3} first become {0,2}, then {0,1}.
        /// </summary>
        public void sort(int id)
        {
            int counter = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    counter++;
                }
            }

            for (int i = 0; i < counter; )
            {
                if (!(loop(i, id)))
                {
                    for (int j = 0; j < gameObjectCount; j++)
                    {
                        if (gameObjects[j].ID == id && gameObjects[j].ID_count > i)
                        {
                            gameObjects[j].ID_count -= 1;
                        }
                    }
                }
                else
                {
                    i++;
                }
            }
            shot_ID_count[id] = counter;
        }
        /// <summary>
        /// Reports whether any live bullet of group id holds slot n.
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
        /// ht picks the effect: 0 for destruction, 1 for a direct hit, 999 for a bomb, placed
        /// halfway between the bullet and TP; all of them use the bullet's colour at half alpha.
        /// </summary>
        void set_bom(int i, int ht,Vector3 TP)//0  yuga   1   nomal
        {
            Vector4 C = gameObjects[i].color;
            C.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 12, 3, C);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15, 3, -0.15f, C * 2.5f);//hanashi
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 8, 4, C);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 5, -0.3f, C * 2.5f);//hanashi
            }
            if (ht == 999)
            {
                Vector3 tp = TP - gameObjects[i].Position;
                tp = tp * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(tp, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, C);
            }
        }


        /// <summary>
        /// Tests P with radius H.X against every bullet in the X-Y plane and returns the summed
        /// damage of the bullets touched, or 0 if none. H.W picks the reaction: 999 is a bomb,
        /// which shows an effect and counts damage but leaves the bullet as it is; other values
        /// shake the camera when below 100 and then ask all_e for a hit type.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float hit_damage = 0;
            if (gameObjectCount == 0)
            {
                return hit_damage;
            }
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 dis = gameObjects[i].Position - P;
                Vector2 dis2 = new Vector2(dis.X, dis.Y);
                // The squared distance is compared with the bullet's own get_hit_range plus the
                // square of H.X, so no square root is needed.
                if (dis2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            eye.set_shake(2f, 0.8f);
                        }

                        float hit_type2 = all_e.get_hit_type(0, H.W);
                        // Hit type 9 only lowers HP and counts damage; the bullet stays in the
                        // pool.
                        if (hit_type2 == 9)
                        {
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            //当たった
                            set_bom(i,1,P);
                            gameObjects[i].HP -= D;
                            hit_damage += gameObjects[i].get_damage();
                            void_obj(i);
                            i--;
                            continue;
                        }
                    }
                    else
                    {
                        //バクダン
                        set_bom(i,999,P);
                    }
                    hit_damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            if (hit_damage > 0)
            {
                return hit_damage;
            }
            return 0;
        }
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            // Returns Vector3.Zero when i is greater than the live count.
            Vector3 t = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                t = gameObjects[i].Position;
            }
            return t;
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
        /// Applies D as damage by lowering the bullet's HP by that amount.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Draw the bullets using shader instancing.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }
        void DrawGameObjects()//stock_enemy_shot eye_state aから参考
        {
            // Draws the same bullets twice, first a 0.8-scale pass blended with SourceColor, then
            // a full-size additive pass, and finally sets the destination blend back to
            // InverseSourceAlpha.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.8f);

            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);

            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        void DrawGameObjectsWithShaderInstancing(float scl)//stock_enemy_shot eye_state aから参考
        {
            foreach (InstancedModelPart im in instancedModel.ModelParts)
            {
                // The parameter arrays start at 50 entries and grow to the part's MaxInstances, so
                // one batch always fits.
                if (instanceParam0.Length < im.MaxInstances)
                {
                    instanceParam0 = new Vector4[im.MaxInstances];
                    instanceParam1 = new Vector4[im.MaxInstances];
                    instanceParam2 = new Vector4[im.MaxInstances];
                }

                Effect effect = im.Effect;
                im.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Bullets are sent in batches of at most MaxInstances; e.g. 100 bullets with a
                // limit of 40 give draws of 40, 40 and 20.
                for (int i = 0; i < gameObjectCount; i += im.MaxInstances)
                {
                    int n = Math.Min(gameObjectCount - i, im.MaxInstances);

                    for (int b = 0; b < n; b++)
                    {
                        // Each instance packs position with drawn scale, rotation axis with angle,
                        // and RGBA colour into three Vector4 values for the shader.
                        instanceParam0[b].X = gameObjects[i + b].Position.X;
                        instanceParam0[b].Y = gameObjects[i + b].Position.Y;
                        instanceParam0[b].Z = gameObjects[i + b].Position.Z;
                        instanceParam0[b].W = gameObjects[i + b].Scale * scl;

                        instanceParam1[b].X = gameObjects[i + b].RotateAxis.X;
                        instanceParam1[b].Y = gameObjects[i + b].RotateAxis.Y;
                        instanceParam1[b].Z = gameObjects[i + b].RotateAxis.Z;
                        instanceParam1[b].W = gameObjects[i + b].Rotation;

                        instanceParam2[b].X = gameObjects[i + b].color.X;
                        instanceParam2[b].Y = gameObjects[i + b].color.Y;
                        instanceParam2[b].Z = gameObjects[i + b].color.Z;
                        instanceParam2[b].W = gameObjects[i + b].color.W;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new parameter values to the effect before each
                    // batch is drawn.
                    effect.CommitChanges();

                    im.Draw(n);
                }

                im.End();
            }

        }
        /// <summary>
        /// Always reports no damage; the real collision test is hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
