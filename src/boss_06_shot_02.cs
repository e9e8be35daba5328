/*
 * Keeps a pool of up to 200 boss projectiles that are spawned in groups of three, moved and grown
 * each frame, hit-tested as line segments and drawn with shader instancing. LoadContent allocates
 * the pool, so it must run before set_obj. Live objects sit in indices 0 to gameObjectCount - 1.
 * set_obj appends to the end of that range, and UpdateGameObjects removes an object by swapping it
 * with the last live one. Projectiles destroyed with negative HP trigger an explosion and sound,
 * plus an item and score while limit_timer is positive. hit_check_damage_sord returns the summed
 * damage of every overlapping projectile.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{        
    /// <summary>
    /// ÇËÇ·ÇÅÇì¶Ç∑ElE
    /// </summary>
    class boss_06_shot_02 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 200;
        /// <summary>
        /// The array holds MAX (210) slots, but set_obj and the end of UpdateGameObjects keep
        /// gameObjectCount at or below targetObjectCount (200).
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        boss_01_shot_02_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;
        Model mod;
        InstancedModel instancedModel;

        int ef_timer;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// Set through set_limit_timer. While it is above zero, each projectile destroyed with
        /// negative HP drops an item and adds 200 score.
        /// </summary>
        float limit_timer;//Å@è¡ñ≈ÇÃÇœÇÒÇ®ÉVÅ[ÉhÇÕ, ï\é¶éûä‘ÇÕñ≥å¿Ç≈Ç»Ç¢Ç™Åe ìÆÇ≠é˜ä‘ã§ñdãEÇÕéwíËÇ≥ÇÍÇÈÇÃÇ≈,ä‘èîÇÃÉÅÉCÉìÇ∆Çµñ≥å¿ÇÃÇÕÇÕÇÍóÕñ≥Çµ

        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-batch shader buffers. They start at 50 entries and are reallocated in
        /// DrawGameObjectsWithShaderInstancing whenever a model part allows more instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Also creates a companion effect component with the same camera, effect set and seed, and
        /// registers it with game.Components so the game updates and draws it.
        /// </summary>
        public boss_06_shot_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);//ÉâÉìÉ_ÉÄê∂ê¨Ç…égópÇ∑ÇÈèâä˙íl
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            // The companion effect was added to game.Components in the constructor, so it is
            // disposed here together with this component.
            effect.Dispose();
            base.Dispose(disposing);
        }




        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST6/BOSS/s2/booss_shot_02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST6/BOSS/s2/booss_shot_02_in");


            // Select the shader instancing technique.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool is allocated only after the models load, so any set_obj call made before
            // LoadContent has no array to write into.
            InitializeGameObjects();
        }


        private void InitializeGameObjects()
        {
            gameObjects = new boss_01_shot_02_obj[MAX];
            // Empties the live range. The swap-based removal keeps old data in slots past
            // gameObjectCount until set_obj overwrites them.
            gameObjectCount = 0;
        }

        /// <param name="M">î≠écå¸Ç´. -2Å` +2 ÇÃÇ®ÇÂÇ» 0 Ç™ñ{óàÇÃîÕàÕ</param>
        /// <param name="dr">ï˚å¸îªíË, É~ÉTÉCÉãã≠Ç≥</param>
        /// <param name="P">Ç«Ç±Ç©</param>
        /// <param name="r">êÖïΩÉçÅ[Éã ,êÇíºÉçÅ[Éã,Ç∆Ç±Ç©</param>
        /// <param name="d">çUåÇóÕ</param>
        /// <param name="s">ãóó£</param>
        /// <param name="COL">êFçÏ 0,0,0 Ç∆å©ï™ÇØÇ™Ç¬Ç¢ÇƒÇ»Ç¢éûÇ≈Ç±Ç±Ç…êFÇîíÇ≠Ç∑ÇÈ</param>
        public void set_obj(int M,float dr,Vector3 P, Vector3 r,  float d, float s, Vector4 COL)
        {

            // Flattens the spawn point onto the Z = 0 plane, which is the plane the update
            // rotation and hit test work in.
            P.Z = 0;

            // RD takes -1, 0 and 1, giving three shots. Each one is skipped once the pool is full.
            // Example: r.Z = 0 and dr = 0.3 give travel angles DR.Z of -0.3, 0 and 0.3, with TR.Z
            // of 8, 0 and -8.
            for (float RD = -1; RD < 2; RD++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Base scale (0, 0.4, 0) is multiplied by s before set_obj receives it.
                    Vector3 scl = new Vector3(0, 0.4f, 0);
                    Vector4 DR = new Vector4(r.X, r.Y, r.Z + RD * dr, 0);
                    Vector3 TR = new Vector3(0, 0, r.Z + RD * (-8));
                    if (gameObjectCount < targetObjectCount)
                    {
                        // The post-increment fills the new slot, so the lines below reach that
                        // same object through gameObjectCount - 1.
                        gameObjects[gameObjectCount++].set_obj(M, P, 240, 2, 0, scl * s, DR, TR, COL);

                        // HP grows with d and difficulty. Example: d = 1 and get_dif() = 2 give 30
                        // + 30 = 60.
                        float a = 30 * d + all_e.get_dif() * 15.0f;
                        gameObjects[gameObjectCount - 1].set_HP(a);

                        // Damage dealt is (1 + difficulty) * 0.5. Example: difficulty 2 gives 1.5.
                        float b = 1 + all_e.get_dif() * 1.0f;
                        gameObjects[gameObjectCount - 1].set_damage(b * 0.5f);
                        float sc = gameObjects[gameObjectCount - 1].Scale;
                        sc *= 2.5f;
                        // The hit length is 2.5 times the scale, its width is half that, and Z
                        // carries the shot's angle.
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sc, sc * 0.5f, DR.Z, 50350.1f));
                    }
                }
            }
        }



        protected override void UpdateGameObjects(float dt)
        {
            // Counts 0 to 101 and then wraps back to 0.
            ef_timer++;
            if (ef_timer > 100)
                ef_timer = 0;

            // éÄñSîªíË
            int i = 0;
            while (i < gameObjectCount)
            {
                // A true result keeps the object and advances it. A false result sends it to the
                // removal branch.
                if (gameObjects[i].Update(1.15f, eye))//éÄñSîªíË
                {


                    Vector3 MV = gameObjects[i].Velocity;
                    // Rotates the stored velocity by the current heading about Z, so the shot
                    // moves along its turning direction instead of a fixed axis.
                    MV = Vector3.Transform(MV, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += MV;
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    // These three lines ease move_roll.Z toward RollV.Z, computing RollV + (old -
                    // RollV) * 0.965. Example: old 1 and RollV 0 give 0.965, so the heading closes
                    // 3.5% of the gap each frame.
                    gameObjects[i].move_roll.Z -= gameObjects[i].RollV.Z;
                    gameObjects[i].move_roll.Z *= 0.965f;
                    gameObjects[i].move_roll.Z += gameObjects[i].RollV.Z;

                    // Any Y speed below 1.5 is multiplied by 1.02 each frame. Example: 1.0 passes
                    // 1.5 after 21 frames (1.02^21 ≈ 1.52).
                    if (gameObjects[i].Velocity.Y < 1.5f)
                        gameObjects[i].Velocity.Y *= 1.02f;


                    float HMAX = 4.0f;
                    // When get_hard() returns 1, shots may grow to 4.8 instead of 4.0.
                    if (all_e.get_hard() == 1)
                        HMAX = 4.8f;

                    // Scale grows 2% per frame until it reaches the cap, and the hit size is
                    // recomputed from it with a 2.4 factor.
                    if(gameObjects[i].Scale < HMAX)
                    {
                        gameObjects[i].Scale *= 1.02f;
                        float sc = gameObjects[i].Scale;
                        sc *= 2.4f;
                        gameObjects[i].set_hit_size(new Vector4(sc, sc * 0.5f, MathHelper.ToDegrees(gameObjects[i].move_roll.Z), 50350.1f));
                    }
                    // The hit test rotates by hit_size.Z, so this sets it to the normalized
                    // heading every frame, after any recomputation above.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    i++;
                }
                else // Destroy game object by replacing it with the last object in the array.
                {
                    // Only negative HP counts as a kill. Otherwise the object is removed with no
                    // explosion, sound, item or score.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i,0,Vector3.Zero);
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 4, gameObjects[i].color, 2.0f, 0.6f, 120);
                            all_e.add_score(200);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    // i is not incremented here, so the object swapped into slot i is processed on
                    // the next pass of the loop.
                    void_obj(i);
                }
            }

            // Now that we are done messing with the array, trim the tail to meet targetObjectCount.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;

        }

        /// <summary>
        /// Swaps the slot with the last live object and shrinks the count. This is O(1), but it
        /// does not preserve order.
        /// </summary>
        private void void_obj(int i)
        {
            boss_01_shot_02_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// ht selects the effect: 0 for destruction, 1 for a hit spark, and 999 for an effect
        /// between the object and TP. Any other value spawns nothing.
        /// </summary>
        private void set_bom(int i , int ht , Vector3 TP)
        {
            Vector4 color = gameObjects[i].color;
            color.W = 0.5f;
            

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, color);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, color);
            }
            if (ht == 999)
            {

                // Places the effect halfway to TP. Example: position (0,0,0) and TP (10,4,0) give
                // (5,2,0).
                Vector3 mid_pos = TP - gameObjects[i].Position;
                mid_pos = (mid_pos * 0.5f) + gameObjects[i].Position;
                Vector4 col = color;
                col.W = 0.5f;
                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15f, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }




        /// <summary>
        /// Treats each projectile as a segment from Position along (0, sc) rotated by hit_size.Z.
        /// Here sc is the hit length shrunk by the remaining lifetime fraction. P hits when its
        /// projection falls strictly inside the segment and its squared distance from it is under
        /// H.X² + 2.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P , Vector4 H , float D)//H ãÖÇÃÇΩÇﬂÇ†ÇÒã˙éÅéGëœÇÃîªíËê ÇÃëÂÇ´Ç≥Ç™Ç†ÇÈÇ™, ä˘Ç…é˜ì¸ê⁄êGÇ…Ç‡égópî≠éÀísÇ…í«â¡èàóùÇ∑ÇÈÇ©ÇÙÇÌÇ©ÇÁÇÒÇÀ
        {
            float damage=0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float sc = gameObjects[i].hit_size.X;
                sc = sc * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 HV = new Vector3(0, sc, 0);
                HV = Vector3.Transform(HV, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                Vector3 N = HV;

                Vector3 P2 = P - gameObjects[i].Position;
                // a is the projection of P2 onto N as a fraction of the segment length. Example: N
                // = (0,5,0) and P2 = (1,2,0) give a = 10/25 = 0.4 and K = (0,2,0). The squared
                // distance is 1, which hits for H.X = 1 because 1 < 3.
                float a = (N.X * P2.X + N.Y * P2.Y + N.Z * P2.Z) / (N.X * N.X + N.Y * N.Y + N.Z * N.Z);
      
                if (a > 0)
                {
                    if (a < 1)
                    {
                        Vector3 K;
                        K.X = a * N.X;
                        K.Y = a * N.Y;
                        K.Z = a * N.Z;
                        if ((P2 - K).LengthSquared() < (H.X * H.X) + 2.0f)
                        {
                            // With H.W equal to 999 only the midpoint effect plays. Below 100, the
                            // hit stops time, shakes the camera, and takes 10 + D lifetime and D
                            // HP. Any other value takes 10 lifetime only.
                            if (H.W != 999f)
                            {

                                if (H.W < 100)
                                {
                                    all_e.set_hit_stop(new Vector4(0.1f, 0.5f, 2f, 0));
                                    eye.set_shake(1.2f, 0.8f);

                                    
                                    set_bom(i, 1, P);
                                    gameObjects[i].LifeTime -= 10;

                                    gameObjects[i].LifeTime -= D;
                                    gameObjects[i].HP -= D;
                                }
                                else
                                {
                                    gameObjects[i].LifeTime -= 10;
                                }
                            }
                            else
                            {
                                set_bom(i, 999, P);
                            }
                            // Every overlapping projectile adds its damage, whichever branch ran
                            // above.
                            damage += gameObjects[i].get_damage();

                        }
                    }
                }
            }

            // A total that is zero or negative is reported as 0.
            if (damage > 0)
                return damage;

            return 0;
        }




        public void void_shot()
        { 
            //é˜ä‘Ç™,çdÇ¢ÇÃÇ≈, é˜ä‘éwíËÇ≈é~ÇﬂÇÈÅB
            for (int i = 0; i < gameObjectCount; i++)
            {

                // Marks every live shot with negative HP, so each takes the explosion and reward
                // path when UpdateGameObjects removes it.
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer( float lt)
        {
            limit_timer = lt;
        }

        public int get_max()
        {
            // Returns the live count. Callers loop up to it when using get_pos, get_hit_size,
            // get_damage and set_damage.
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 gp = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero.
            if (i <= gameObjectCount)
            {
                gp = gameObjects[i].Position;
                return gp;
            }
            return gp;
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
        public void set_damage(int i , float D)
        {
            if (i <= gameObjectCount)
            {
                // Applies D as damage by adding -D to HP.
                gameObjects[i].add_HP(-D);
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while the pool is empty.
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            
            // Draws additively (DestinationBlend.One), then restores InverseSourceAlpha so later
            // components draw with that blend.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
       
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// For each model part, splits the live objects into batches of at most MaxInstances.
        /// Example: 130 objects with MaxInstances 50 give batches of 50, 50 and 30.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                if (instanceParam0.Length < part.MaxInstances)//ó]î≤ÇÊÇËèÓïÒÇ™ëÂÇ´Ç¢èÍçá
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                    
                }
                Effect effect = part.Effect;



                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // i advances only inside the batch loop, one step per packed object.
                for (int i = 0; i < gameObjectCount; )
                {

                    // Start a new bath. Determine how many instances to draw this batch.
                    int thisBatchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < thisBatchSize; j++)
                    {
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            // Drawn size shrinks with the remaining lifetime. Example: Scale 2
                            // with LifeTime 120 of 240 gives 1.
                            instanceParam0[j].W = gameObjects[i].Scale * scl * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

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

                    // The whole arrays are uploaded, but only the first thisBatchSize entries are
                    // drawn, so leftovers from a larger batch are ignored.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);


                    // Parameters were set after part.Begin, so they must be committed before the
                    // draw call.
                    effect.CommitChanges();
                    part.Draw(thisBatchSize);
                }

                part.End();
            }
        }

        

        /// <summary>
        /// ìÆÇ≠ÇΩÇ◊ÇÈ
        /// </summary>
        /// <param name="P">pos</param>
        /// <param name="H">å≥ÉTÉCÉYÇ∆é˜ï˚å¸</param>
        public virtual float hit_check(Vector3 P,Vector4 H)
        {
            // Always returns 0. Hits against this shot go through hit_check_damage_sord.
            return 0f;
        }
    }



}
