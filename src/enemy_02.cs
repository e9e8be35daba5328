/*
 * Drives a pool of enemies, each combining a movement pattern and a firing pattern taken from the
 * act value given to set_obj. The ones digit of act picks movement and the tens digit picks shot
 * cadence. Each update moves every live enemy, emits a muzzle glow into a shared effect, and
 * advances its shot timer to fire into its own enemy_02_shot_01 pool. It also turns the model
 * toward the aim. Enemies whose Update returns false are removed, with explosion, item drop, score
 * and sound only when HP is below zero. Outside hit and shot queries are forwarded to the shot
 * pool, and drawing is instanced per model part.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class enemy_02 : CHARACTER_INC
    {

        /// <summary>
        /// Passed to the base as the number of models this enemy uses.
        /// </summary>
        const int MOD_MAX = 1;

        enemy_02_shot_01 shot01;

        public enemy_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST1/enemy_02";

            // The shot pool is registered as its own game component, so the game runs its update
            // and draw apart from this class; Dispose below disposes it as well.
            shot01 = new enemy_02_shot_01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            // This assignment sets the field; hit_check declares a local of the same name, which
            // hides it there.
            damage = 100;

            DrawOrder = 50;

        }

        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }

        protected override void UpdateGameObjects()
        {
            // i advances only for enemies still alive. After void_obj, slot i is examined again
            // and holds whatever now occupies it.
            for (int i = 0; i < gameObjectCount; ){
                if (gameObjects[i].Update(lost_range,eye)){

                // Movement 0 combines a sideways sway with the enemy's own velocity.
                if (gameObjects[i].action_mode % 10 == 0)
                {
                    gameObjects[i].move_roll.Z = 180;

                    Vector3 mv = new Vector3(0.12f, 0, 0);
                    mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer % 360)));
                    // Zeroing Y leaves a sway of 0.12 times cos(action_timer degrees): +0.12 at 0,
                    // about 0 at 90 and -0.12 at 180.
                    mv.Y = 0;

                    Vector3 mv1 = gameObjects[i].Velocity;
                    // A 180-degree turn negates X and Y. If Velocity holds the (0, 0.1, 0) that
                    // set_obj passes, the enemy drifts about 0.1 toward negative Y each update.
                    mv1 = Vector3.Transform(mv1, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                    gameObjects[i].Position += mv1 + mv;
                }
                // Movement 1 mirrors movement 0: the sway starts at -0.12, so it begins by moving
                // toward negative X.
                if (gameObjects[i].action_mode % 10 == 1)
                {
                    gameObjects[i].move_roll.Z = 180;

                    Vector3 mv = new Vector3(-0.12f, 0, 0);
                    mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer % 360)));
                    mv.Y = 0;

                    Vector3 mv1 = gameObjects[i].Velocity;
                    mv1 = Vector3.Transform(mv1, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                    gameObjects[i].Position += mv1 + mv;
                }
                if (gameObjects[i].action_mode % 10 == 2)
                {
                    // For the first 140 ticks the enemy eases toward move_target_pos, keeping 97%
                    // of the remaining gap each update; a gap of 10 becomes 9.7, then about 9.41.
                    if (gameObjects[i].action_timer < 140)
                    {
                        gameObjects[i].Position -= gameObjects[i].move_target_pos;
                        gameObjects[i].Position *= 0.97f;
                        gameObjects[i].Position += gameObjects[i].move_target_pos;
                    }
                    else
                    {
                        // After that it leaves sideways at 0.5 per update, away from X = 0.
                        // Exactly at 0 a random shift of -0.5, 0 or +0.5 is applied first; if it
                        // is still 0, the else branch sends it toward positive X.
                        if (gameObjects[i].Position.X == 0)
                            gameObjects[i].Position.X += rnd.Next(-1, 2) * 0.5f;
                        if (gameObjects[i].Position.X < 0)
                            gameObjects[i].Position.X -= 0.5f;
                        else
                            gameObjects[i].Position.X += 0.5f;
                    }
                }


                // Muzzle point 0.5 units along the aim's local Y axis, rotated by shot_roll.Z in
                // degrees.
                Vector3 mv_pos = new Vector3(0, 0.5f, 0);
                mv_pos = Vector3.Transform(mv_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

                gameObjects[i].shot_timer += 1;
                // On even ticks from 2 to 58 one green glow particle is emitted at the muzzle, 29
                // per shot cycle.
                if (gameObjects[i].shot_timer > 0 && gameObjects[i].shot_timer < 60)
                {
                    if (gameObjects[i].shot_timer % 2 == 0)
                        all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + mv_pos, 1, 20, new Vector2(1, 1), 0.07f, 0.05f, 1.2f + (float)rnd.NextDouble() * 1.2f, -0.01f, new Vector4(0.2f, 1, 0.4f, 0.8f));
                }



                // Firing pattern 0: a short burst with the aim frozen, then re-aiming.
                if (gameObjects[i].action_mode / 10 == 0)
                {
                    if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 50)
                    {
                        // Fires at ticks 32, 40 and 48, three shots each, with positions jittered
                        // by up to 0.25 in X and Y.
                        if (gameObjects[i].shot_timer % 8 == 0)
                        {
                            for (float c = 0; c < 3; c++)
                            {
                                Vector3 cw_pos = new Vector3(((float)rnd.NextDouble() - 0.5f) * 0.5f, ((float)rnd.NextDouble() - 0.5f) * 0.5f, 0);
                                Vector3 roll = new Vector3(0, 0, 0);
                                shot01.set_obj(gameObjects[i].Position + mv_pos + cw_pos, gameObjects[i].shot_roll + roll, 1, 1);
                            }
                        }
                    }
                    else
                    {
                        // Outside the burst window the aim turns toward target_pos. Each of the
                        // ten homing calls takes the previous result as input, so the aim turns in
                        // ten steps per update.
                        for (int c = 0; c < 10; c++)
                            gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1);
                    }

                    // Reset at tick 161; the next update increments to 1, so the cycle lasts 161
                    // updates.
                    if (gameObjects[i].shot_timer>160)
                        gameObjects[i].shot_timer = 0;


                }
                // Firing pattern 1 re-aims every update, including during the burst.
                if (gameObjects[i].action_mode / 10 == 1)
                {

                    for (int c = 0; c < 10; c++)
                        gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1);

                    if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 60)
                    {
                        // Between ticks 31 and 59 only tick 45 is a multiple of 15, so there is
                        // one volley of ten shots per cycle.
                        if (gameObjects[i].shot_timer % 15 == 0)
                        {
                            for (float c = 0; c < 10; c++)
                            {
                                Vector3 cw_pos = new Vector3(((float)rnd.NextDouble() - 0.5f) * 1f, ((float)rnd.NextDouble() - 0.5f) * 1f, 0);

                                // Each shot gets an angle offset between -5 and 5 degrees and a
                                // position jitter of up to 0.5.
                                Vector3 roll = new Vector3(0,0, ((float)rnd.NextDouble() - 0.5f) * 10);
                                shot01.set_obj(gameObjects[i].Position + mv_pos + cw_pos, gameObjects[i].shot_roll + roll, 1.5f, 1);
                            }
                        }
                    }

                    if (gameObjects[i].shot_timer > 110)
                        gameObjects[i].shot_timer = 0;

                }

                // Firing pattern 2 re-aims every update and fires fans at ticks 35, 40, 45, 50 and
                // 55. A tens digit of 3 or more matches none of the three patterns, so that enemy
                // fires no shots.
                if (gameObjects[i].action_mode / 10 == 2)
                {

                    for (int c = 0; c < 10; c++)
                        gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1);

                    if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 60)
                    {
                        if (gameObjects[i].shot_timer % 5 == 0)
                        {
                            for (float c = 0; c < 5; c++)
                            {
                                // Five shots spread at -60, -30, 0, 30 and 60 degrees around the
                                // aim.
                                Vector3 roll = new Vector3(0,0,30*(c-2));
                                shot01.set_obj(gameObjects[i].Position + mv_pos, gameObjects[i].shot_roll + roll, 1.5f, 1);
                            }
                        }
                    }

                    if (gameObjects[i].shot_timer > 180)
                        gameObjects[i].shot_timer = 0;

                }





                // X and Y tumble by RollV each update; the spin from set_obj has only a Y
                // component, between -10 and 10.
                gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);

                // shot_roll is kept in degrees; converting it here makes the model face its
                // current aim.
                gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));

                ++i;
                }else{

                    // Rewards and the explosion happen only when HP dropped below zero; an enemy
                    // removed for any other reason disappears silently.
                    if(gameObjects[i].HP<0){
                    set_bom(i);
                    all_e.item.set_obj(gameObjects[i].Position,28,new Vector4(0f,1.25f,0.2f,1f),1.5f,0.7f,180f);
                    all_e.add_score(1000);
                    all_e.se.play_se_bom(1);
                    }
                    void_obj(i);
                }
            }

            // Keeps the live range within the spawn limit.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;

        }


        /// <summary>
        /// Adds a green burst from bom_ef_3 on top of the base explosion.
        /// </summary>
        public override void set_bom(int i){
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position,25f,4f,0.6f,new Vector4(0f,1.0f,0.4f,1.0f));
        }

        public void set_obj(Vector3 P, int act, Vector3 TP)
        {
            
            // When the pool is full, the spawn request is ignored.
            if (gameObjectCount < targetObjectCount){

                Vector3 vel = new Vector3(0f, 0.1f, 0f);

                Vector4 roll = new Vector4(0, 0, 180, 0);

                Vector3 spin = new Vector3(0, ((float)rnd.NextDouble() - 0.5f) * 20, 0);

                gameObjects[gameObjectCount++].set_obj(P,TP,3,vel,roll,spin,new Vector4(1,1,1,1),ID_count);
                // ID_count wraps after 30, so IDs cycle from 0 to 29.
                ID_count++;
                if (ID_count >= 30)
                    ID_count = 0;

                // After the post-increment, gameObjectCount - 1 is the slot just filled.
                gameObjects[gameObjectCount - 1].action_mode = act;

                // HP grows with difficulty, for example 150 + 2 × 50 = 250 at difficulty 2.
                float hhp = 150f + all_e.get_dif() * 50f;

                gameObjects[gameObjectCount - 1].set_HP(hhp);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f, 0f, 0f,10550.5f));
    
            }

        }
        
        /// <summary>
        /// Returns only damage from this enemy's shots at P; the enemy bodies add nothing here.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

            damage += shot01.hit_check_damage_sord(P, H, D);

            return damage;
        }

        /// <summary>
        /// The same resistance vector is returned for every enemy index.
        /// </summary>
        public override Vector4 get_resist(int i)
        {
            return new Vector4(1.1f, 2f, 1, 1);
        }



        public override int get_shot_type(){
            return 0;
        }

        /// <summary>
        /// There is only one shot pool, so sn is ignored by these accessors, and i indexes shot01
        /// directly.
        /// </summary>
        public override int get_shot_max(int sn){
            return shot01.get_max();
        }

        public override Vector3 get_shot_pos(int sn, int i)
        {
            return shot01.get_pos(i);
        }
        
        public override Vector4 get_shot_hit_size(int sn, int i){
            return shot01.get_hit_size(i);
        }

        public override float get_shot_damage(int sn,int i){
            return shot01.get_damage(i);
        }

        public override void hit_shot_damage(int sn, int i,float D){
            shot01.set_damage(i,D);
        }

       //描画
        protected override void DrawGameObjectsWithShaderInstancing()
        {

            // Each model's parts are drawn in turn over all live enemies.
            for(int m=0;m<M_MAX;++m){
            int count = 0;
            foreach (InstancedModelPart part in instancedModel[m].ModelParts){

                // Grows all three arrays so one batch can fill a part's instance limit.
                if (instanceParam0.Length < part.MaxInstances){
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;
                bool flag_EN = false;
                // A part with a nonzero EmissiveColor uses technique 1 and gets an extra glow
                // pass.
                Vector3 vec_EN = effect.Parameters["EmissiveColor"].GetValueVector3();

                int t = 0;
                
                if (vec_EN.Length() != 0){
                    flag_EN = true;
                    t = 1;
                }

                // Begin_tec and End_tec receive the same technique index t.
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),t);



                for (int i = 0; i < gameObjectCount; )
                {
                        // Batches of at most MaxInstances enemies each, with one draw call per
                        // batch.
                        int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < batchSize; ++j)
                        {
                            //Position
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            instanceParam0[j].W = gameObjects[i].Scale;
                            //Rotation
                            instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[i].Rotation;
                            //color
                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;
                            instanceParam2[j].W = gameObjects[i].color.W;

                            ++i;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                    part.Draw(batchSize);
                }

                // Glow pass: each enemy is redrawn additively at 1.05 times its size and 20%
                // alpha; only the W components are rewritten before resending.
                if (flag_EN)
                {
                    GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                    for (int i = 0; i < gameObjectCount; )
                    {

                        int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < batchSize; ++j)
                        {
                            //Scale
                            instanceParam0[j].W = gameObjects[i].Scale*1.05f;
                            //color
                            instanceParam2[j].W = gameObjects[i].color.W*0.2f;

                            ++i;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(batchSize);
                    }
                    // DestinationBlend is set back to InverseSourceAlpha after the glow pass.
                    GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                }

                part.End_tec(t);
                ++count;
            }

            }//M_MAX
        }





      }
    }
