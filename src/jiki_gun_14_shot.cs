/*
 * Keeps a pool of up to MAX jiki_shot_01_obj projectiles, spawns them two at a time through
 * set_obj, and draws them in instanced batches with additive blending. Live objects occupy indices
 * 0 to gameObjectCount − 1. UpdateGameObjects steps each one, leaves an ef1 trail, and removes
 * finished ones by swapping them with the last live slot. hit_check_damage tests the pool against
 * one target and applies damage, effects, HP loss and a speed floor. LoadContent must run before
 * set_obj, since it allocates the pool.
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

using InstancePipeline;

namespace jalvaNex
{
    class jiki_gun_14_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// set_obj stops adding once gameObjectCount reaches targetObjectCount, which starts at
        /// this value, below MAX.
        /// </summary>
        public const int InitialGameObjectCount = 10;

        protected  const int MAX = 12;
        private EYE_STATE eye = null;
        private Game this_game;
        
        private jiki_shot_01_obj[] gameObjects;

        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;

        Random rnd = null;
        Model mod;
        private InstancedModel instancedModel = null;

        All_effect all_e;
        Chip_effect_01 chip;
        jiki_gun_14_shot_effect ef1;

        /// <summary>
        /// Per-instance shader parameters; the instanced draw grows them to a part's MaxInstances
        /// when needed.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Set by set_obj to (0, 1.2, 0); it is also the reference for the speed floor in
        /// hit_check_damage.
        /// </summary>
        private Vector3 def_speed;
        private Vector4 def_color;

        Vector3 jiki_pos = new Vector3(0,0,0);

        /// <summary>
        /// Creates and registers the chip and ef1 effect components; the pool itself is built
        /// later, in LoadContent.
        /// </summary>
        public jiki_gun_14_shot(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;
            rnd = new Random( Random_Seed);
            chip = new Chip_effect_01( game , E ,  Random_Seed);
            game.Components.Add( chip);

            ef1 = new jiki_gun_14_shot_effect(game,E,AL,Random_Seed);
            game.Components.Add(ef1);

            this.DrawOrder = 65;
        }

        /// <summary>
        /// Disposes the two effect components this object created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            ef1.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The instanced model is switched to shader instancing, which the draw path relies on.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Allocates MAX slots with none live; set_obj fills them from index 0.
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Adds two projectiles at P with Z forced to 0 while room remains, then spawns muzzle
        /// effects at P even if the pool was full.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0f;
            def_speed = new Vector3(0, 1.2f, 0f);

            P.Y = P.Y + 0f;

            int k;
            float l = 2f;
            // k is 0 then 1; the second projectile is larger, with scale 0.9 against 0.5 and hit
            // size X 3.25 against 2.5.
            for (k = 0; k < l; k++)
            {

                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 s = (def_speed);
                    Vector4 r0 = Vector4.Zero;
                    r0.Z = r0.Z + r.Z;
                    // Random offset per projectile, X within ±12.5 and Y within ±40.
                    Vector3 P0 = new Vector3(
                        ((float)rnd.NextDouble() - 0.5f) * 25f,
                        ((float)rnd.NextDouble() - 0.5f) * 80f, 
                    0);//弾のバラケ

                    def_color = new Vector4(1,0.1f,1,2);

                    // The post-increment writes the next free slot; the lines below reach it
                    // through gameObjectCount − 1.
                    gameObjects[gameObjectCount++].set_obj(
                     P,//ポジション
                     600,
                     0.5f + 0.4f * k,//スケール
                     0,//回転
                     s,//速度
                     r0,//回転軸
                     P0,

                     def_color
                     );

                    // With 3500 HP and 600 lost per normal hit, the sixth hit leaves 3500 − 6 ×
                    // 600 = −100.
                    gameObjects[gameObjectCount - 1].set_HP(3500);
                    gameObjects[gameObjectCount - 1].set_damage(600);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f+0.75f*k,0f,0f,10f));
                }
            }

            float l0, l1;

            l0 = 3f;
            // Three streaks 120 degrees apart, turned together by a random 0 to 180 degree start;
            // each is sized 0.4 to 5.2 (0.5 to 6.5, times 0.8).
            l1 = (float)rnd.NextDouble() * 180f;

            float m;
            for (k = 0; k < l0; k++)
            {
                m = 0.5f + (float)rnd.NextDouble() * 6f;
                m *= 0.8f;
                all_e.light_01.set_obj(P, 3, Vector3.Zero, new Vector3(0,0,360/l0*k + l1), Vector3.Zero, m,  - m *0.1f, def_color);
            }



            all_e.bom_ef_2.set_obj_3(P, 2, 0.3f,           2f, -0.1f      , def_color);
            all_e.bom_ef_3.set_obj(P, 30,    4f, -0.5f, def_color);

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
            // i advances only when an object survives; after a removal, the object swapped into
            // slot i is checked in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                // Objects advance by a fixed step of 1 per call.
                if (gameObjects[i].Update(1, eye))
                {

                    ef1.set_obj(gameObjects[i].Position, Vector3.Zero);

                    i += 1;
                }
                else
                {
                
                    // Only an object with HP below zero gets the destruction burst; others vanish
                    // quietly.
                    if(gameObjects[i].HP<0){
                        set_bom(i, 1, Vector3.Zero);
                        all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15, 4f, 0.4f, gameObjects[i].color);
                    }

                    void_obj(i);
                }
            }

            // Clamps the live count to targetObjectCount, as hit_check_damage also does.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove: the last live object fills slot i, and the removed one is parked just past
        /// the live range for reuse. Object order is not kept.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Effects in the object's colour at alpha 0.8: x 1 gives a burst, and x 0 gives three
        /// chips halfway to P. Any other x, such as the -1 used for barriers, spawns nothing.
        /// </summary>
        private void set_bom(int i,int x,Vector3 P)
        {
            Vector4 c = gameObjects[i].color;
            c.W = 0.8f;
            if (x == 1)
            {
                all_e.bom_ef_2.set_obj(gameObjects[i].Position, 0, 3, c);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30, 2f, 0.1f, c);
            }
            else if (x == 0)
            {
                float baratuki;
                float hiagari;
                int j,k;
                k = 3;
                for (j = 0; j < k; j++)
                {
                    // baratuki falls between 90 and 270 and hiagari between 0.35 and 0.7, one
                    // random pair per chip.
                    baratuki = 180f + ((float)rnd.NextDouble() - 0.5f) * 180f;
                    hiagari = 0.35f + (float)rnd.NextDouble() * 0.35f;
                    chip.set_obj(
                            gameObjects[i].Position + (P - gameObjects[i].Position)*0.5f,
                            1, 15+rnd.Next(0,15),
                            1.5f + (float)rnd.NextDouble(), -0.01f,
                            new Vector3(0f, hiagari, 0f),
                            new Vector4(0,0, baratuki , 0),
                            c
                        );
                }
            }
        }

        /// <summary>
        /// Only H.X (size) and H.W (hit type) are read from H.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float ans = 0;

            for (int j = 0; j < gameObjectCount; j++)
            {
                // A cheap Z-gap test against the same threshold as the XY test below filters out
                // most projectiles first.
                float h = P.Z - gameObjects[j].Position.Z;

                if (h * h <= gameObjects[j].get_hit_range() + H.X * H.X)//j番目の弾の可能性がある
                {
                    Vector3 p = gameObjects[j].Position - P;
                    Vector2 p2 = new Vector2(p.X, p.Y);

                    // Squared XY distance against get_hit_range() plus H.X squared, with no square
                    // root taken.
                    if (p2.LengthSquared() < gameObjects[j].get_hit_range() + H.X * H.X)//j番目の弾とヒットした
                    {
                        float h_type = all_e.get_hit_type(0, H.W);

                        // Every hit adds the projectile's damage once, whatever the type.
                        ans += gameObjects[j].get_damage();

                        if (h_type == 1)//相手が普通のときは
                        {

                            set_bom(j, 0, P);
                            gameObjects[j].add_HP(-gameObjects[j].get_damage());
                            ef1.set_obj_2(gameObjects[j].Position, Vector3.Zero);
                        }
                        // For types 5 to 8, four times more is added (5 × 600 = 3000 per
                        // projectile in total), and the projectile keeps its HP.
                        if (h_type >= 5 && h_type < 9)//相手がバリアのときは
                        {
                            set_bom(j, -1, P);
                            ans += gameObjects[j].get_damage() * 4;
                        }

                        // Any hit raises a Y speed below 0.15 × 1.2 = 0.18 up to 0.18.
                        if (gameObjects[j].Velocity.Y < def_speed.Y * 0.15f)//弾の速度制限
                        {
                            gameObjects[j].Velocity.Y = def_speed.Y * 0.15f;
                        }

                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // Never returns a negative total.
            if (ans > 0) {return ans;}

            return 0;
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Returns Vector3.Zero when i exceeds gameObjectCount; the getters below use the same i
        /// &lt;= gameObjectCount test.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 p = Vector3.Zero;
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
        /// <summary>
        /// Subtracts D from projectile i's HP.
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
            // Additive blending for the projectiles; InverseSourceAlpha is restored afterwards for
            // later draws.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Per model part, writes up to MaxInstances objects and draws them in one call; 12 objects
        /// with MaxInstances 5 go in batches of 5, 5 and 2.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {

                // The arrays only grow, so every batch fits.
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect =  modelPart.Effect;

                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // i advances inside the inner loop, which ends the outer loop once all live
                // objects are written.
                for (int i = 0; i < gameObjectCount;)
                {
                    int len = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int j = 0; j < len; j++)
                    {
                        // Packs position with scale × scl, then rotation axis with angle, then
                        // RGBA colour.
                        instanceParam0[j].X =   gameObjects[i].Position.X;
                        instanceParam0[j].Y =   gameObjects[i].Position.Y;
                        instanceParam0[j].Z =   gameObjects[i].Position.Z;
                        instanceParam0[j].W =   gameObjects[i].Scale*scl;

                        instanceParam1[j].X =   gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y =   gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z =   gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W =   gameObjects[i].Rotation;

                        instanceParam2[j].X =   gameObjects[i].color.X;
                        instanceParam2[j].Y =   gameObjects[i].color.Y;
                        instanceParam2[j].Z =   gameObjects[i].color.Z;
                        instanceParam2[j].W =   gameObjects[i].color.W;

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();

                    modelPart.Draw(len);
                }

                modelPart.End();
            }
        }

        /// <summary>
        /// Always returns 0; collisions are handled by hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
