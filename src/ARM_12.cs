/*
 * Drives one jointed blade attachment that follows jiki_pos. Each move() call blends it between a
 * folded pose and a deployed pose, runs a thrust-and-return attack on key input, and rebuilds the
 * blade axis and base. While the shared all_e context reports the friendly side, hit_check and
 * hit_check_EX test a probe against that axis as a capsule. A hit is turned into damage using a
 * packed hit code and resistance, and it spawns sparks, lights and hit-stop. draw_sub renders the
 * model part by part, and the first two parts move with the blade tip. Hit tests and drawing read
 * the per-slot arrays that the last move() call wrote.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class ARM_12 : ARM_BASE
    {
        /// <summary>
        /// JIKI_MAX is passed to the base as the slot count and sizes every per-slot array here, so
        /// index 0 is the only slot these arrays hold.
        /// </summary>
        const int JIKI_MAX = 1;
        const int MOD_MAX = 1;

        All_effect all_e;
        Chip_effect_01 chip;

        /// <summary>
        /// Deploy blend shared by all slots, from 0 (folded) to 100 (deployed); it rises or falls
        /// by 2 per move() call, so a full transition takes 50 calls.
        /// </summary>
        float selected_timer;
        /// <summary>
        /// Attack phase: 0 is idle, 1 moves the tip outward, 2 brings it back; a thrust can only
        /// start from phase 0.
        /// </summary>
        float atk_flg;
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
        /// <summary>
        /// Rest scale captured in the constructor; every scale easing in move() targets a multiple
        /// of it.
        /// </summary>
        Vector3[] scale_def =new Vector3 [JIKI_MAX];


        jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];


        /// <summary>
        /// Blade axis from base to end, rebuilt in move() from scale.X times d_scl; the hit test
        /// uses it as the capsule segment.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
        /// <summary>
        /// Blade base offset from pos: sord_top_pos carried through the same rotations as
        /// sord_col_vect.
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];
        /// <summary>
        /// Blade length per unit of X scale: at the rest scale 2 the axis is 8.4 long, and at the
        /// deployed 3.6 it is 15.12.
        /// </summary>
        float d_scl = 4.2f;
        /// <summary>
        /// Tip offset in local, unrotated space; its X moves during a thrust, and the first two
        /// mesh parts are translated by it when drawn.
        /// </summary>
        Vector3[] sord_top_pos = new Vector3[JIKI_MAX];

        /// <summary>
        /// Puts every slot at rest, keeps the shared context in all_e, and registers the spark
        /// emitter and the pori object as game components so they update alongside this one.
        /// </summary>
        public ARM_12(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            all_e = AL;
            mod_name[0] = "MODEL/ARENA/02/arm/ARENA2_arm";

            for (int i = 0; i < MAX; i++)
            {
                HP[i] = 100f;
                pos[i] = Vector3.Zero;
                roll[i] = Vector3.Zero;
                scale[i] = Vector3.One * 2f;
                // scale_def copies scale after it is set, so changing the 2f above also moves
                // every easing target.
                scale_def[i] = scale[i];
                timer[i] = 0;
                dead_timer[i] = 0f;
                flg[i] = false;
                arm_set_pos[i] = Vector3.Zero;
                arm_set_roll[i] = Vector3.Zero;
                sord_col_vect[i] = Vector3.Zero;
                sord_pos[i] = Vector3.Zero;
                sord_top_pos[i] = Vector3.Zero;
                hit_size[i] = new Vector4(0.5f, 0, 0, 1);
            }
            boost_roll_speed = 1f;
            chip = new Chip_effect_01(game, E, Random_Seed); game.Components.Add(chip);

                 
           // Only slot 0 gets a pori instance, matching the single slot; move() feeds it on every
           // call while selected_timer is above 0.
           pori[0] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed); game.Components.Add(pori[0]);
         
            
            DrawOrder = 50;
            UpdateOrder = 20;
        }
        


        /// <summary>
        /// Disposes the two helper objects made in the constructor before the base teardown runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {                      
         

        
            chip.Dispose();

            pori[0].Dispose();



            base.Dispose(disposing);
        }


        /// <summary>
        /// Within each slot the order matters: pose and scale easing come first, then the blade
        /// vectors from the new scale and roll, then the final position from selected_timer.
        /// </summary>
        protected override void move()
        {

            for (int i = 0; i < MAX; i++)
            {
                // muki is -1 for slot 0 and would be +1 for index 1; it mirrors every direction
                // below.
                float muki = i * 2 - 1;

                // timer loops through 0 to 99.
                timer[i]++;
                if (timer[i] >= 100)
                {
                    timer[i] = 0;
                }

                if (all_e.get_jiki_flg())//味方なら
                {
                    if (selected_flg)
                    {
                        all_e.set_def_add(0.75f); 
                        selected_timer += 2f;
                        if (selected_timer > 100f) selected_timer = 100f;                        
                        // Roll steps 10 degrees per call toward muki*90; from the folded -70, slot
                        // 0 reaches -90 in two calls.
                        arm_set_roll[i].Z += muki * 10;
                        if (arm_set_roll[i].Z > 90 ) arm_set_roll[i].Z =  90;
                        if (arm_set_roll[i].Z < -90) arm_set_roll[i].Z = -90;

                       
                        // Easing toward 1.8 times rest: each call keeps 70% of the gap, so a
                        // component starting at 2 goes 2.48, 2.816 and on toward 3.6.
                        scale[i] -= scale_def[i] * 1.8f;
                        scale[i] *= 0.7f;
                        scale[i] += scale_def[i] * 1.8f; 
                       
                        //攻撃
                         if ((all_e.key.get_key_log(0) & 1) == 1 && atk_flg == 0f)
                        {
                            // Because the phase check below comes after this, the tip already
                            // moves on the same call the thrust starts.
                            atk_flg = 1f;
                           
                        }
                         // Phase 1 moves the tip 2.5 per call along muki; for slot 0, starting
                         // from the rest value 5, it passes 2.5, 0 and so on, reaches -15 on the
                         // eighth call and switches to phase 2.
                         if (atk_flg == 1f)
                        {
                            sord_top_pos [i] += new Vector3(muki * 2.5f,0f,0f);
                            if (sord_top_pos[i].X <= muki*15) atk_flg = 2f;
                        }
                         else
                         {
                             // In phases 0 and 2 the tip climbs back 1.2 per call and is snapped
                             // to 5 once it is no longer below it, so for one call it can sit at
                             // 5.4.
                             if (sord_top_pos[i].X < 5f)
                             {
                                 sord_top_pos[i].X += 1.2f;
                             }
                             else
                             {
                                 sord_top_pos[i].X = 5f;
                             }
                         }
                         // Phase 2 ends once the tip is back above 2.5: from -15 that takes 15
                         // calls, landing at 3.0, so a full thrust lasts 23 calls before another
                         // can start.
                         if (atk_flg == 2f && sord_top_pos[i].X > 2.5f )
                         {
                             atk_flg = 0f;
                         }
                        boost_roll_speed = 0.35f;
                    }
                    else
                    {
                        // Folding shrinks the tip offset by 0.8 and then by 0.5, keeping 40% per
                        // call.
                        sord_top_pos[i] *= 0.8f;
                        atk_flg = 0f;
                        boost_roll_speed = 1f;
                        sord_top_pos[i] *= 0.5f;
                        selected_timer -= 2;
                        if (selected_timer < 0) selected_timer = 0;
                        action_timer += 2f;
                        if (action_timer > 100f) action_timer = 100f;

                        // Same easing pattern: roll keeps 95% of its gap to 70*muki, so slot 0
                        // settles toward -70 degrees.
                        arm_set_roll[i] -= new Vector3(0, 0, 70 * muki);
                        arm_set_roll[i] *= 0.95f;
                        arm_set_roll[i] += new Vector3(0, 0, 70 * muki);


                        // Folded scale eases toward 0.8 times rest in X and 1.2 times rest in Y
                        // and Z, keeping 80% of the gap per call.
                        scale[i].X -= scale_def[i].X * 0.8f;
                        scale[i].X *= 0.8f;
                        scale[i].X += scale_def[i].X * 0.8f;

                        scale[i].Y -= scale_def[i].Y * 1.2f;
                        scale[i].Y *= 0.8f;
                        scale[i].Y += scale_def[i].Y * 1.2f;

                        scale[i].Z -= scale_def[i].Z * 1.2f;
                        scale[i].Z *= 0.8f;
                        scale[i].Z += scale_def[i].Z * 1.2f;

                    }
                    // The blade vectors are rebuilt while any deploy blend remains, so they keep
                    // tracking the arm while it folds away.
                    if (selected_timer > 0f)
                    {
                        float m;
                        m = 0f;

                        // The axis starts along X with length scale.X*d_scl and is turned by the
                        // slot roll and then jiki_roll, X, Y, Z in turn; these rotations keep its
                        // length.
                        sord_col_vect[i] = new Vector3(scale[i].X * (d_scl) * muki, 0, 0);
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + (m * muki))));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[i] = Vector3.Transform(sord_col_vect[i], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z))); 
                        

                        Vector3 v, v2;
                        // v and the Y term are both multiplied by zero, so v2 is just sord_top_pos
                        // put through the same rotations, and sord_pos becomes the rotated tip
                        // offset.
                        v = new Vector3((scale[i].X * (d_scl) * muki) * 0f, 0, 0);
                        v2 = new Vector3(0, -scale[i].Y * 0f, 0) + v + sord_top_pos [i];
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z + (m * muki))));
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        sord_pos[i] = v2;

                        // The effect is placed at the blade midpoint, the base plus half the axis,
                        // with a size of 0.55 times the axis length.
                        pori[i].set_obj ( pos [i] + sord_pos[i] +  sord_col_vect[i]*0.5f,25f,arm_set_roll [i]+new Vector3(0f,0f,m*muki),jiki_roll,new Vector3 (0f ,-0.2f,0f),sord_col_vect [i].Length()*0.55f,new Vector4(0.25f,1.2f,1.5f,0.5f ));
                    }

                    

                  
                }
                else//味方じゃなかったら
                {
                    // Outside the friendly side the tip offset decays and scale eases toward 0.8
                    // times rest, keeping 95% of the gap; selected_timer is left unchanged here.
                    sord_top_pos[i] *= 0.8f;
                    scale[i] -= scale_def[i] * 0.8f;
                    scale[i] *= 0.95f ;
                    scale[i] += scale_def[i] * 0.8f; 
                }
                
                
                    // The attachment offset blends with selected_timer: for slot 0, arm_set_pos.X
                    // is -3 folded and -2 deployed, and after the two corrections below p.X is
                    // -2.75 folded and -1.05 deployed.
                    arm_set_pos[i] = new Vector3 ( (muki+muki*((100f-selected_timer)/100f)*0.5f)*2f,0f,0f);
                    Vector3 p = arm_set_pos [i];
                    p.X -= muki * 0.7f*selected_timer /100f;
                    p.X -= muki * 0.25f;
                    // p turns with jiki_roll.Z and then with the arm's own Z roll, so that roll
                    // swings the arm about jiki_pos.
                    p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                    p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));

                    // p2 drops the arm 4 units when folded and not at all when deployed, while its
                    // X goes from -0.25 to -1.8 for slot 0; it turns only with jiki_roll.Z.
                    Vector3 p2=new Vector3 (0,-4,0);
                    p2.X =  muki * 1.8f*selected_timer /100f + muki * 0.25f *(100f - selected_timer) / 100f;
                    p2.Y *= ((100f - selected_timer) / 100f);
                    p2 = Vector3.Transform(p2, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                    pos[i] = jiki_pos + p + p2 ;
                    // roll copies the eased arm_set_roll, and both drawing and the blade axis use
                    // it.
                    roll[i] = arm_set_roll[i];        
            }
        }

        /// <summary>
        /// Returns damage only while deployed on the friendly side, and 0 otherwise; the result is
        /// scaled by the Y component of the shared resistance vector.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float r = 0;
            if (selected_flg && all_e.get_jiki_flg())
            {
                r += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);

            }
            r *= all_e.get_resist().Y;
            return r;
        }
        /// <summary>
        /// Same gate and resistance scaling as hit_check.
        /// </summary>
        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float r = 0;
            if (selected_flg && all_e.get_jiki_flg())
            {
                r += hit_check_damage_sord(P, H, D, EX_V, EX_N);
                
            }
            r *= all_e.get_resist().Y;
            return r;
        }


        /// <summary>
        /// Treats the blade as a capsule whose segment runs from H.X behind the base to H.X past
        /// the axis end. A probe at P hits when its perpendicular distance from the axis line is
        /// under the radius tested below. Damage is summed over every slot that is hit.
        /// </summary>
        float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float r = 0;

            for (int i = 0; i < MAX; i++)
            {
                // This muki is the negative of the one in move(), so it is +1 for slot 0; here it
                // only sets the light roll on heavy hits.
                float muki = -(float)(i * 2 - 1);


                // Clamping the length to at least 1 keeps the divide bounded; for an axis at least
                // 1 long, A points along the axis and is H.X long.
                float scl = sord_col_vect[i].Length();

                if (scl <= 1f) scl = 1f;
                float a = H.X / scl;
                Vector3 A = sord_col_vect[i] * a;


                Vector3 AB = sord_col_vect[i] + A;

                Vector3 AP = P -( pos [i] + sord_pos[i]);

                // T is the projection of AP onto AB as a fraction of AB, and t2 is the same
                // against A. A t2 between -1 and 0 means P lies behind the base by up to H.X. If
                // H.X is 0, A is zero and t2 is NaN, so both of its comparisons fail.
                float T = (AB.X * AP.X + AB.Y * AP.Y + AB.Z * AP.Z) / (AB.X * AB.X + AB.Y * AB.Y + AB.Z * AB.Z);
                    float t2= (A.X * AP.X + A.Y * AP.Y + A.Z * AP.Z) / (A.X * A.X + A.Y * A.Y + A.Z * A.Z);

                if (((T > 0 && T < 1) || (t2 > -1 && t2 < 0)))
                {
                    Vector3 ABT;


                    ABT.X = T * AB.X;
                    ABT.Y = T * AB.Y;
                    ABT.Z = T * AB.Z;

                    // ABT is the foot of the perpendicular on the axis line. The squared distance
                    // is compared with H.X squared plus a term from the blade Y scale: with Y
                    // scale 3.6 and H.X 0.5 that is 0.25 + 3.78 = 4.03, a radius of about 2.0.
                    if ((AP - ABT).LengthSquared() < (H.X * H.X + scale[i].Y * d_scl * 0.25f))
                    {
                        eye.set_shake(0.4f, 0.9f);
                        // Each hit adds a base of 20, or 450 while in phase 1; the boost roll flag
                        // then multiplies it by 1.5.
                        r += 20;
                        if (atk_flg  == 1f) r += 430f;


                            if (all_e.get_jiki_boost_roll_flg()) r *= 1.5f;
                            // H.W carries a packed hit code. Each field read by get_hit_type is
                            // subtracted at its weight (10000, then 100, then 100), and whatever
                            // remains becomes hit_scl.
                            float hit_type_power = H.W;
                            // なんか回りくどいやり方だけど、自分なりにdamage情報を6桁で作った
                            float hit_type =
                                all_e.get_hit_type(0, hit_type_power);
                            hit_type_power -= hit_type * 10000f;

                            float hit_timer =
                                all_e.get_hit_type(1, hit_type_power);
                            hit_type_power -= hit_timer * 100f;
                            
                            float hit_type_sub =
                                all_e.get_hit_type(2, hit_type_power);
                            hit_type_power -= hit_type_sub * 100f;
                            
                            float hit_scl = hit_type_power ;


                            // Types 5 to 8 take 1.5 times damage and 0.8 times hit_scl before
                            // set_hit_stop; the per-type factors below apply after it, so hit_scl
                            // is already final when it is sent.
                            if (hit_type == 1) hit_scl *= 1.25f;
                            if (hit_type >= 5 && hit_type < 9) { r *= 1.5f; hit_scl *= 0.8f; }

                            all_e.set_hit_stop(new Vector4(hit_scl, hit_type_sub, hit_timer, 0f));
                               
                            // Net factors after the 1.5: type 6 gives 1.125, type 7 zeroes the
                            // hit, and type 8 gives 7.5, so a thrust hit of 450 with type 8
                            // becomes 3375.
                            if (hit_type == 6)
                            {
                                r *= 0.75f;
                            }
                            if (hit_type == 7)
                            {
                                r = 0f;
                            }

                            if (hit_type == 8)
                            {
                                r *= 5f;
                            }

                         


                            if (hit_type == 1)
                            {
                                all_e.se.play_se_hit(3);
                            }

                            // Types 1, 6, 7 and 8 spawn two bursts of four sparks and one larger
                            // light at the contact point, the base plus the axis times T; type 5
                            // and all other types get one small light at a random angle. Type 7
                            // still spawns these even though its damage is 0.
                            if (hit_type == 1 || (hit_type > 5 && hit_type < 9))
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    // EX varies around 180 by up to 60 either way in this burst,
                                    // and by up to 120 in the next.
                                    float EX = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * T, 1, 40 + rnd.Next(0, 20),
                                  1.5f + (float)rnd.NextDouble() * 1f,
                                  -0.01f,
                                  new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0f),
                                  new Vector4(0, 0f, EX, 0), new Vector4(1f, 0.4f, 0.0f, 1f));



                                }

                                for (int j = 0; j < 4; j++)
                                {
                                    float EX = 180 + ((float)rnd.NextDouble() - 0.5f) * 240;
                                    chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * T, 1, 20 + rnd.Next(0, 20),
                                    0.8f + (float)rnd.NextDouble() * 1f,
                                  -0.0f,
                                  new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0f),
                                  new Vector4(0, 0f, EX, 0), new Vector4(1f, 0.8f, 0.0f, 1f));
                                }

                                float j_count = 1;
                                // ml tilts the light by up to 22.5 degrees either way around
                                // 90*muki, on top of the slot roll.
                                float ml = (((float)rnd.NextDouble() - 0.5f) * 45f);
                                ml += 90f * muki;
                                for (float j = 0; j < j_count; j++)
                                {
                                    float Jscl = (2f + (float)rnd.NextDouble() * 2f) * 3.2f;
                                    all_e.light_01.set_obj(
                                   pos[i] + sord_pos[i] + sord_col_vect[i] * T, 15,
                                   new Vector3(0, 0.35f, 0),
                                   roll[i] + new Vector3(0f, 0f, ml),
                                   Vector3.Zero,
                                Jscl, -Jscl * 0.08f,
                                new Vector4(1, 0.4f, 0.15f, 0.2f)
                                   );

                                }
                            }
                            else
                            {

                                float j_count = 1;
                                 // ang is a random roll from 0 to 180; with j_count at 1 the loop
                                 // runs once, at that angle.
                                 float ang = (float)(rnd.NextDouble() * 180f);
                                for (float j = 0; j < j_count; j++)
                                {
                                    float Jscl = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                                    all_e.light_01.set_obj(
                                   pos[i] + sord_pos[i] + sord_col_vect[i] * T, 10,
                                   new Vector3(0, 0.35f, 0),
                                   new Vector3(0f, 0f, (360f / j_count) * j + ang),
                                   Vector3.Zero,
                                Jscl, -Jscl * 0.05f,
                                new Vector4(1, 0.4f, 0.15f, 0.2f)
                                   );

                                }
                            }
                        
                    }
                }
            }

            // A type 7 hit therefore returns 0 just like a miss, although the shake, hit-stop and
            // effects have already run.
            if (r > 0f) return r;
            return 0f;
        }

        /// <summary>
        /// Spawns a cyan burst at P chosen by ht: 0 and 1 use bom_ef with different arguments, 100
        /// uses bom_ef_2, and any other value spawns nothing.
        /// </summary>
        void set_bom(Vector3 P, int ht,Vector3 TP)
        {
            Vector4 bom_col = new Vector4(0f, 1f, 1f, 1f);
            if (ht == 0 )
            {
                all_e.bom_ef.set_obj(P, 2, 1, bom_col);
            }
            if (ht == 1 )
            {
                all_e.bom_ef.set_obj(P, 8, 4, bom_col );
            }
            if (ht == 100 )
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, bom_col);

            }
        }

        /// <summary>
        /// Draw is left empty; rendering goes through draw_sub.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }

        public override void draw_sub()
        {
            draw_ramber_EX(1f, 1f);
        }

        /// <summary>
        /// Draws each active slot's mesh one part at a time with its own world matrix. p counts
        /// parts within a mesh and picks the transform: parts 0 and 1 take the slot roll and move
        /// with the blade tip, parts 2 and 3 take the roll at pos, and later parts skip the slot
        /// roll and sit at jiki_pos.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
        {
            for (int i = 0; i < MAX; i++)
            {
                if (flg[i])
                {
                    int p = 0;
                    
                    foreach (ModelMesh mesh in mod[i].Meshes)
                    {
                         p = 0;
                        foreach (ModelMeshPart meshpart in mesh.MeshParts)
                        {
                            int pass_no = 1;
                            // Parts whose EmissiveColor vector is longer than 1 use pass 0; all
                            // others use pass 1.
                            if (meshpart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1) pass_no = 0;

                                // The pass begins before the parameters are set, so the
                                // CommitChanges call below is needed to push them before drawing.
                                meshpart.Effect.Begin();
                                meshpart.Effect.CurrentTechnique.Passes[pass_no].Begin();

                                this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshpart.StreamOffset, meshpart.VertexStride);
                                this.GraphicsDevice.VertexDeclaration = meshpart.VertexDeclaration;
                                this.GraphicsDevice.Indices = mesh.IndexBuffer;

                                meshpart.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                meshpart.Effect.Parameters["View"].SetValue(eye.get_view());
                                meshpart.Effect.Parameters["alfa"].SetValue(1f * alfa);


                               Matrix world=Matrix .Identity ;
                                Matrix inv_world= Matrix.Identity;
                                // Scale first, then the slot roll, then jiki_roll, in the same X,
                                // Y, Z order used for the blade axis in move().
                                world *= Matrix.CreateScale(scale[i] * scl);

                                if (p < 4)
                                {
                                    world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                                    world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                                    world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                                }
                                world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                                world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                                world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                                // Inverted before the translation is added, so inv_world undoes only
                                // scale and rotation.
                                inv_world = Matrix.Invert(world);

                                if (p < 2)
                                {
                                    // The tip offset is turned by jiki_roll.Z and then roll.Z,
                                    // matching how move() turns the attachment offset p.
                                    Vector3 top_offset = sord_top_pos [i];
                                    top_offset = Vector3.Transform(top_offset, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                                    top_offset = Vector3.Transform(top_offset, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));
                                    world *= Matrix.CreateTranslation(pos [i]+ top_offset );
                                }
                                else if (p < 4)
                                {
                                    world *= Matrix.CreateTranslation(pos[i]);
                                }
                                else
                                {
                                    world *= Matrix.CreateTranslation(jiki_pos);
                                }

                                meshpart.Effect.Parameters["World"].SetValue(world);
                                set_effect_paramater_Lumber_i(meshpart, inv_world);

                                meshpart.Effect.CommitChanges();


                                // Draws this part's triangles from the mesh buffers bound above.
                                this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, meshpart.BaseVertex, 0, meshpart.NumVertices, meshpart.StartIndex, meshpart.PrimitiveCount);

                                // The pass ends before the effect, mirroring the Begin order, and
                                // p advances so the next part picks its own transform.
                                meshpart.Effect.CurrentTechnique.Passes[pass_no].End();
                                meshpart.Effect.End();
                           p++;
                        }
                    }
                }
            }
        }
    }
}
