/*
 * Drives a pair of arms, one model per slot, that are placed relative to jiki_pos and carry
 * blade-shaped hit segments. move() eases each active arm's roll and scale toward targets set by
 * selected_flg and action_flg, rebuilds the blade vector and root offset from the resulting
 * rotations, and writes pos and roll. hit_check and hit_check_EX test a point against those blades
 * only while selected and all_e.get_jiki_flg() is true; they return a decaying damage value and
 * spawn chip and light effects at the hit point. The shared selected_timer, action_timer and
 * damage_sorce tie the two arms together. draw_sub renders the arms with an additive pass for
 * emissive parts, whose alpha follows selected_timer, and hit tests see whatever the latest move()
 * left in pos, sord_pos and sord_col_vect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    /// <summary>
    /// Slot 0 loads the right-hand model and slot 1 the left. Most per-arm math uses the side sign
    /// z = 1 - 2l, so slot 0 gives +1 and slot 1 gives -1, mirroring the X offsets and Z rolls.
    /// </summary>
    class ARENA_E3_SHOT03:ARM_BASE
    {
        /// <summary>
        /// Number of arm slots passed to the base class. The local per-arm arrays below are sized
        /// with it, and the constructor fills exactly indices 0 and 1.
        /// </summary>
        const int JIKI_MAX = 2;
        /// <summary>
        /// Number of models passed to the base class; mod_name gets one path per slot.
        /// </summary>
        const int MOD_MAX = 2;

        /// <summary>
        /// Effect hub used by the hit tests for the player flag, the hit-type decoder, the hit
        /// sound and the light effect spawned on hits.
        /// </summary>
        All_effect all_e;

        //人為系
        Chip_effect_01 chip;

        //フラグ系
        float selected_timer;//選択用Timer（経過時間依存の値を扱う）

        //座標系
        Vector3[] arm_set_pos = new Vector3[JIKI_MAX];//組込座標・腕パーツへの組込座標
        /// <summary>
        /// Per-arm roll in degrees. Only Z is ever driven away from zero; X and Y start at zero and
        /// the easing steps only multiply them. Copied into roll[l] at the end of each move() pass.
        /// </summary>
        Vector3[] arm_set_roll = new Vector3[JIKI_MAX];//組込回転
        /// <summary>
        /// Holds the starting scale of 2 on each axis. move() eases scale[l] toward multiples of
        /// it, so changing it rescales both the selected and idle sizes.
        /// </summary>
        Vector3[] scale_def = new Vector3[JIKI_MAX];//通常時拡大率保持用

        //攻撃毎ポリゴン系
        jiki_arm_01_pori_effect_01_enemy[] pori = new jiki_arm_01_pori_effect_01_enemy[JIKI_MAX];


        /// <summary>
        /// Blade vector from root to tip, of length scale.X * d_scl; scale 4.4 gives 9.46. It is
        /// refreshed only while selected_timer is above zero and otherwise keeps its last value.
        /// </summary>
        Vector3[] sord_col_vect = new Vector3[JIKI_MAX];//剣部分の当たり判定用ベクトル。
        /// <summary>
        /// Offset from pos[l] to the blade root: half the blade length out along the arm, lowered
        /// by a quarter of scale.Y, then rotated like the blade.
        /// </summary>
        Vector3[] sord_pos = new Vector3[JIKI_MAX];//剣の機体のスタート座標からのポス

        /// <summary>
        /// Damage for the next hit, shared by both arms. It grows by one per active arm each move()
        /// while below 12 and drops to 30% (floor 0.5) on each hit, so it can settle just under 13;
        /// 3.6 climbs to 12.6.
        /// </summary>
        float damage_sorce;
        /// <summary>
        /// Blade length per unit of scale.X; it also scales the radius term of the distance test in
        /// hit_check_damage_sord.
        /// </summary>
        float d_scl = 2.15f;//システム側で持つべき数字・・・とりあえず適当に。

        //========================
        //========================
        //構築と廃棄
        //========================
        //========================

        public ARENA_E3_SHOT03(Game game, EYE_STATE E, All_effect AL , int Random_Seed)
            :base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
        {
            // Kept for the hit tests, which reach the player flag, hit types, sound and light
            // effects through it.
            all_e = AL;

            // Model paths for slots 0 and 1; the draw loop indexes mod[l] with the same slot
            // numbers.
            mod_name[0] = "MODEL/jiki/body/jiki_arm_06_right";//差し替えようのタグ
            mod_name[1] = "MODEL/jiki/body/jiki_arm_06_left";

            HP[0] = 100f;
            pos[0] = Vector3.Zero;
            roll[0] = Vector3.Zero;
            // Both arms start at scale 2, and scale_def records that as the base for the eased
            // sizes.
            scale[0] = Vector3.One * 2;
            scale_def[0] = scale[0];
            timer[0] = 0;
            dead_timer[0] = 0f;//ベース側のタイマーの初期化
            flg[0] = false;

            HP[1] = 100f;
            pos[1] = Vector3.Zero;
            roll[1] = Vector3.Zero;
            scale[1] = Vector3.One * 2;
            scale_def[1] = scale[1];
            timer[1] = 0;
            dead_timer[1] = 0f;
            flg[1] = false;

            arm_set_pos[0] = Vector3.Zero;
            arm_set_pos[1] = Vector3.Zero;
            arm_set_roll[0] = Vector3.Zero;
            arm_set_roll[1] = Vector3.Zero;

            sord_col_vect[0] = Vector3.Zero;
            sord_col_vect[1] = Vector3.Zero;

            sord_pos[0] = Vector3.Zero;
            sord_pos[1] = Vector3.Zero;

            hit_size[0] = new Vector4(0.5f, 0f, 0f, 1f);
            hit_size[1] = new Vector4(0.5f, 0f, 0f, 1f);

            boost_roll_speed = 1f;


            // The chip effect is spawned from hit_check_damage_sord. It is added to
            // game.Components so the game updates it, and Dispose releases it.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // One trail effect per arm, fed on each move() while the arm is active and
            // selected_timer is above zero.
            pori[0] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[0]);

            pori[1] = new jiki_arm_01_pori_effect_01_enemy(game, E, AL, Random_Seed);
            game.Components.Add(pori[1]);



            // DrawOrder 値の大きいコンポーネントで描画処理が呼び出される。
            this.DrawOrder = 50;

            // UpdateOrder 値の小さいコンポーネントで更新、衝突判定処理が呼び出される。
            this.UpdateOrder = 20;
        }

        /// <summary>
        /// Releases the chip effect and both trail effects created in the constructor before the
        /// base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            pori[0].Dispose();
            pori[1].Dispose();

            // このコンポーネントが生成したリソースを解放する処理
            base.Dispose(disposing);
        }

        //==============================
        //==============================
        //更新関連
        //==============================
        //==============================
        protected override void move()
        {
            // Each pass mirrors its math through z and ends by writing pos[l] and roll[l].
            for (int l = 0; l < MAX; l++)
            {
                float z = -l * 2 + 1;
                // timer counts 0 to 99 and wraps to 0 on reaching 100.
                timer[l]++;
                if (timer[l] >= 100)
                {
                    timer[l] = 0;
                }


                // Pose, scale and blade change only for active arms. The placement after this
                // block runs for every slot.
                if (flg[l] == true)
                {
                    // damage_sorce, selected_timer and action_timer are shared, so with both arms
                    // active each one changes twice per move() call; selected_timer then rises 4
                    // per call.
                    if (damage_sorce < 12f)
                    {
                        damage_sorce++;
                    }

                    if (selected_flg == true)
                    {
                        selected_timer += 2f;
                        if (selected_timer > 100f)
                        {
                            selected_timer = 100f;
                        }

                        // With action_flg set, action_timer drops one per step toward 0. The arm
                        // rolls 10 degrees a step, clamped to ±90: slot 0 heads to +90 and slot 1
                        // to -90.
                        if (action_flg == true)
                        {
                            //両手持ちへ移行
                            action_timer--;
                            if (action_timer < 0f)
                            {
                                action_timer = 0f;
                            }
                            arm_set_roll[l].Z += z * 10f;//人差し指外せ的な感じの・・・
                            if (arm_set_roll[l].Z > 90f)
                            {
                                arm_set_roll[l].Z = 90f;
                            }
                            if (arm_set_roll[l].Z < -90f)
                            {
                                arm_set_roll[l].Z = -90f;
                            }
                        }
                        else
                        {
                            // Without action_flg, action_timer recovers toward 100 and the roll
                            // eases back toward -25z.
                            action_timer++;
                            if (action_timer > 100f)
                            {
                                action_timer = 100f;
                            }
                            // Subtract the target, shrink by 0.9, add the target back: the roll
                            // closes 10% of its gap to -25z degrees each step. For slot 0 starting
                            // at 0 it goes -2.5, then -4.75.
                            arm_set_roll[l] -= new Vector3(0f, 0f, -25f * z);
                            arm_set_roll[l] *= 0.9f;
                            arm_set_roll[l] += new Vector3(0f, 0f, -25f * z);
                        }

                        //拡大率のコントロール

                        scale[l] -= scale_def[l] * 2.2f;
                        // Size uses the same easing, closing 30% of the gap to scale_def * 2.2 per
                        // step, so the default 2 heads for 4.4.
                        scale[l] *= 0.7f;
                        scale[l] += scale_def[l] * 2.2f;
                    }
                    else
                    {
                        // A deselected arm fades selected_timer to 0 and raises action_timer, both
                        // at 2 per step.
                        selected_timer -= 2f;
                        if (selected_timer < 0f)
                        {
                            selected_timer = 0f;
                        }

                        action_timer += 2f;
                        if (action_timer > 100f)
                        {
                            action_timer = 100f;
                        }
                        // Eases the roll toward -30z degrees, closing 5% of the gap per step.
                        arm_set_roll[l] -= new Vector3(0f, 0f, -30f * z);
                        arm_set_roll[l] *= 0.95f;
                        arm_set_roll[l] += new Vector3(0f, 0f, -30f * z);

                        // Shrinks toward scale_def * 0.7 (1.4 for the default), closing 20% of the
                        // gap per step.
                        scale[l] -= scale_def[l] * 0.7f;
                        scale[l] *= 0.8f;
                        scale[l] += scale_def[l] * 0.7f;
                    }


                    //剣部分のベクトル決定
                    if (selected_timer > 0f)
                    {
                        // The blade is built along local X and rotated by arm X, Y, Z, then
                        // jiki_roll X, Y, Z. This is the order draw_ramber_EX uses for the world
                        // matrix, so the hit segment follows the drawn model. roll[l] and pos[l]
                        // still hold the previous pass's values, because they are only written at
                        // the loop end.
                        sord_col_vect[l] = new Vector3(scale[l].X * d_scl * z, 0f, 0f);

                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationX(MathHelper.ToRadians(roll[l].X)));
                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationY(MathHelper.ToRadians(roll[l].Y)));
                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationZ(MathHelper.ToRadians(roll[l].Z)));

                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        sord_col_vect[l] = Vector3.Transform(sord_col_vect[l], Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // temp_a is the blade midpoint along local X. temp_b lowers it by a
                        // quarter of scale.Y and, once rotated, becomes the blade root offset
                        // stored in sord_pos.
                        Vector3 temp_a = new Vector3(scale[l].X * d_scl * z * 0.5f, 0f, 0f);
                        Vector3 temp_b = temp_a + new Vector3(0f, -scale[l].Y * 0.25f, 0f);

                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationX(MathHelper.ToRadians(roll[l].X)));
                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationY(MathHelper.ToRadians(roll[l].Y)));
                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[l].Z)));

                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        temp_b = Vector3.Transform(temp_b, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        sord_pos[l] = temp_b;

                        Vector3 temp_c;
                        temp_c = temp_a;
                        // temp_c is the same midpoint lowered by up to 0.25 as selected_timer
                        // reaches 100; it anchors the trail effect.
                        temp_c += new Vector3(0f, -0.25f, 0f) * selected_timer / 100f;

                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationX(MathHelper.ToRadians(roll[l].X)));
                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationY(MathHelper.ToRadians(roll[l].Y)));
                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationZ(MathHelper.ToRadians(roll[l].Z)));

                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        temp_c = Vector3.Transform(temp_c, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

                        // The trail is placed half a blade beyond temp_c and sized from 55% of the
                        // blade length.
                        pori[l].set_obj(pos[l] + temp_c + sord_col_vect[l] * 0.5f, 25f, arm_set_roll[l], jiki_roll, new Vector3(0f, -0.1f, 0f), sord_col_vect[l].Length() * 0.55f, new Vector4(1f, 0.1f, 0.25f, 0.4f));
                    }
                }



                // X offset built from the timers. At action_timer 100 and selected_timer 100, slot
                // 0 gets 1.2 - 0.1 = 1.1, times 0.8 = 0.88. At action_timer 0 it becomes 1 - 0.7 -
                // 0.1 - 1.5 = -1.3, times 0.8 = -1.04, crossing to the other side.
                arm_set_pos[l] = new Vector3(z + z * action_timer / 100f * 0.2f, 0f, 0f);
                Vector3 temp = arm_set_pos[l];
                temp.X = temp.X - z * 0.7f * (100f - action_timer) / 100f;
                temp.X = temp.X - z * 0.2f * (0.5f + (100f - selected_timer) / 200f);//攻撃時手を伸ばす
                temp.X = temp.X - z * 1.5f * (100f - action_timer) / 100f;//手が開く
                temp *= 0.8f;//手の位置が離れとるから調整

                // The offset is rolled about Z only, by jiki_roll then arm_set_roll, so X and Y
                // rolls do not move the arm's position.
                temp = Vector3.Transform(temp, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                temp = Vector3.Transform(temp, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[l].Z)));


                // These writes are what hit_check_damage_sord and the next move() pass read.
                pos[l] = jiki_pos + temp;
                roll[l] = arm_set_roll[l];
            }


        }

        /// <summary>
        /// Returns the shared selection fade, from 0 to 100.
        /// </summary>
        public float get_select_timer()
        {
            return selected_timer;
        }


        //========================
        //========================
        //当たり判定関連
        //========================
        //========================
        public override float hit_check(Vector3 P, Vector4 H, float D)//当たり判定・Pが弾の現在座標
        {
            float damage = 0f;

            // Tests both blades only while selected and while all_e's player flag is set;
            // otherwise it returns 0. The EX arguments are passed as zero here.
            if (selected_flg == true)
            {
                if(all_e.get_jiki_flg() == true)
                {
                    damage += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
                }
            }

            return damage;
        }

        public override float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0f;

            // Same gate as hit_check, but forwards the caller's EX_V and EX_N.
            if (selected_flg == true)
            {
                if (all_e.get_jiki_flg() == true)
                {
                    damage += hit_check_damage_sord(P, H, D, EX_V, EX_N);
                }
            }

            return damage;
        }

        /// <summary>
        /// Sums damage over active arms whose extended blade passes close enough to P; H.X is the
        /// incoming radius and H.W an encoded hit type. Each hit decays damage_sorce, so a point
        /// touching both arms in one call takes the full value and then 30% of it, for example 12 +
        /// 3.6 = 15.6.
        /// </summary>
        private float hit_check_damage_sord(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            float damage = 0f;

            for (int l = 0; l < MAX; l++)
            {
                if (flg[l] == false)
                {
                    continue;
                }
                float z = -l * 2 + 1;
                // col_vect is the radius H.X along the side axis, rotated about Z only by
                // jiki_roll.Z plus roll[l].Z. col_vect2 adds it to the blade vector.
                Vector3 col_vect = new Vector3(H.X * z, 0f, 0f);//剣部分を再計算、槍を上下に振り回す場合とか壊れて頓挫になるわな。

                col_vect = Vector3.Transform(col_vect, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[l].Z)));
                Vector3 col_vect2 = sord_col_vect[l] + col_vect;

                Vector3 v1 = col_vect2;
                Vector3 v2 = col_vect;
                Vector3 v3 = P - (pos[l] + sord_pos[l]);//剣の置いてある場所からのベースの座標をプレイヤーの座標を引いて計算して剣のスタート座標を原点としたプレイヤー座標を作る
                // t_sord and t_hit are the dot products of v3 with v1 and v2, each divided by that
                // vector's squared length. A point level with the middle of v1 gives t_sord 0.5.
                float t_sord = (v1.X * v3.X + v1.Y * v3.Y + v1.Z * v3.Z) / (v1.X * v1.X + v1.Y * v1.Y + v1.Z * v1.Z);
                float t_hit = (v2.X * v3.X + v2.Y * v3.Y + v2.Z * v3.Z) / (v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z);

                // t_sord is where the hit point projects along the blade lengthened by the hit
                // radius, with 0 at the root and 1 at the tip. t_hit is the same projection on the
                // radius vector alone, so (-1, 0) accepts points up to one radius behind the root.
                // With H.X zero, t_hit is NaN and that half of the test never passes.
                if ((t_sord > 0f && t_sord < 1f) || (t_hit > -1f && t_hit < 0f))
                {
                    Vector3 xx = new Vector3(0f, 0f, 0f);
                    xx.X = t_sord * v1.X;//プレイヤーと原点(根本）から伸ばした線上からプレイヤーへの垂線の交点
                    xx.Y = t_sord * v1.Y;
                    xx.Z = t_sord * v1.Z;
                    // The squared perpendicular distance is compared with H.X squared plus scale.Y
                    // * d_scl * 0.25, where the second term is not squared. With H.X 0.5 and
                    // scale.Y 4.4 the limit is 0.25 + 2.365 = 2.615, a distance of about 1.62.
                    if ((v3 - xx).LengthSquared() < H.X * H.X + scale[l].Y * d_scl * 0.25f)
                    {
                        // Shakes the view, adds the current damage_sorce, then drops it to 30%
                        // with a floor of 0.5.
                        eye.set_shake(0.4f, 0.9f);
                        damage += damage_sorce;
                        damage_sorce *= 0.3f;
                        if (damage_sorce < 0.5f)
                        {
                            damage_sorce = 0.5f;
                        }

                        //ダメージエフェクト
                        float hit_type = H.W;

                        // H.W is taken apart through all_e.get_hit_type at three levels; each
                        // result is subtracted after scaling by 10000, 100 and 100 in turn.
                        float HIT_TYPE = all_e.get_hit_type(0, hit_type);
                        hit_type -= HIT_TYPE * 10000f;

                        float ht = all_e.get_hit_type(1, hit_type);
                        hit_type -= ht * 100f;

                        float ht_2 = all_e.get_hit_type(2, hit_type);
                        hit_type -= ht_2 * 100f;

                        float hit_power = hit_type;

                        if (HIT_TYPE == 1f)
                        {
                            hit_power *= 1.8f;
                        }
                        else if (HIT_TYPE >= 5f && HIT_TYPE < 9f)
                        {
                            hit_power *= 0.8f;
                        }
                        // damage already holds hits from any arm checked earlier in this call, so
                        // type 6 also cuts that to 20% and type 7 clears it. damage_sorce has
                        // decayed either way.
                        if (HIT_TYPE == 6f)
                        {
                            damage *= 0.2f;
                        }
                        if (HIT_TYPE == 7f)
                        {
                            damage = 0f;
                        }
                        if (HIT_TYPE == 1f)
                        {
                            // Only HIT_TYPE 1 plays hit sound 3.
                            all_e.se.play_se_hit(3);
                        }

                        // When H.W is not 999 and the type is not 9, the hit gets two bursts of
                        // four chips and one slash light; otherwise it gets one smaller light.
                        // Both are placed at pos + sord_pos plus the blade scaled by t_sord.
                        if (H.W != 999f && HIT_TYPE != 9f)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // world_z spreads 180 ± 60. The integer argument runs 40 to 59,
                                // since rnd.Next(0, 20) returns 0 to 19, and the upward vector is
                                // 0.2 to 0.4.
                                float world_z = 180f + ((float)rnd.NextDouble() - 0.5f) * 120f;
                                chip.set_obj(pos[l] + sord_pos[l] + sord_col_vect[l] * t_sord, 1, 40 + rnd.Next(0, 20), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0f, 0.2f + (float)rnd.NextDouble() * 0.2f, 0f), new Vector4(0f, 0f, world_z, 0f), new Vector4(1f, 0.4f, 0f, 1f));
                            }
                            for (int i = 0; i < 4; i++)
                            {
                                // The second burst spreads wider, 180 ± 120, with the integer
                                // argument 20 to 39 and an upward vector of 0.4 to 0.8.
                                float world_z = 180f + ((float)rnd.NextDouble() - 0.5f) * 240f;
                                chip.set_obj(pos[l] + sord_pos[l] + sord_col_vect[l] * t_sord, 1, 20 + rnd.Next(0, 20), 0.8f + (float)rnd.NextDouble(), -0.00f, new Vector3(0f, 0.4f + (float)rnd.NextDouble() * 0.4f, 0f), new Vector4(0f, 0f, world_z, 0f), new Vector4(1f, 0.8f, 0f, 1f));
                            }

                            float num = 1f;//水平面に出す角度の数なんだけどここは1で強制で・・・1面だけ斬れてるようにしとけば良いんじゃない？
                            // The slash roll is 90z degrees off the arm roll, jittered by ±22.5.
                            // num 1 makes the loop run once, and scl1 falls in 6.4 to 12.8.
                            float ofr = ((float)rnd.NextDouble() - 0.5f) * 45f;
                            ofr += 90f * z;
                            for (float j = 0; j < num; j++)
                            {
                                float scl1 = (2f + (float)rnd.NextDouble() * 2f) * 3.2f;
                                all_e.light_01.set_obj(pos[l] + sord_pos[l] + sord_col_vect[l] * t_sord, 15f, new Vector3(0f, 0.35f, 0f), roll[l] + new Vector3(0f, 0f, ofr), Vector3.Zero, scl1, -scl1 * 0.08f, new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                        else
                        {
                            float num = 1f;
                            // Random roll from 0 to 180 and scale from 1.2 to 3.0, with a first
                            // value of 10 against 15 in the branch above.
                            float r_ofr = (float)rnd.NextDouble() * 180f;
                            for (float j = 0; j < num; j++)
                            {
                                float scl1 = (1f + (float)rnd.NextDouble() * 1.5f) * 1.2f;//ここ機体の大きさ依存
                                all_e.light_01.set_obj(pos[l] + sord_pos[l] + sord_col_vect[l] * t_sord, 10f, new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, (360f / num) * j + r_ofr), Vector3.Zero, scl1, -scl1 * 0.05f, new Vector4(1f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }

            // Returns the sum, which is 0 when nothing hit or when type 7 cleared it.
            if (damage > 0f)
            {
                return damage;
            }
            return 0f;
        }

        /// <summary>
        /// Chooses an effect by ht: 0 and 1 call bom_ef with different integer arguments, and 100
        /// calls bom_ef_2. Any other ht spawns nothing.
        /// </summary>
        private void set_bom(Vector3 P, int ht, Vector3 TP)
        {
            Vector4 BOM_COL = new Vector4(0f, 1f, 1f, 1f);
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(P, 2, 1, BOM_COL);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(P, 8, 4, BOM_COL);
            }
            if (ht == 100)
            {
                all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, BOM_COL);
            }
        }




        //===========================
        //===========================
        //Z-form関連
        //===========================
        //===========================
        public override void Draw(GameTime gameTime)
        {

        }

        /// <summary>
        /// Draw is empty, so this is the path that draws the arms, at full scale and alpha.
        /// DestinationBlend is reset afterwards because an emissive part may have left it at One.
        /// </summary>
        public override void draw_sub()
        {
            draw_ramber_EX(1f, 1f);
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Draws each active arm part by part, choosing blend state and pass per part. scl
        /// multiplies the arm scale, and alfa sets the opacity of non-emissive parts.
        /// </summary>
        protected void draw_ramber_EX(float scl, float alfa)
        {

            for (int l = 0; l < MAX; l++)
            {
                if (flg[l] == true)
                {
                    ModelMesh mesh;
                    ModelMeshPart mesh_part;
                    for (int m = 0; m < mod[l].Meshes.Count; m++)
                    {
                        mesh = mod[l].Meshes[m];
                        for (int n = 0; n < mesh.MeshParts.Count; n++)
                        {
                            mesh_part = mesh.MeshParts[n];

                            int l2 = 1;
                            bool sw = false;
                            // Parts whose EmissiveColor vector is longer than 1 draw additively
                            // with pass 2, and their alfa follows selected_timer / 100, so the
                            // glow fades with selection. Other parts use pass 1 with alpha
                            // blending.
                            if (mesh_part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
                            {
                                this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                                l2 = 2;
                                sw = true;
                            }
                            else
                            {
                                this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                            }

                            mesh_part.Effect.Begin();
                            mesh_part.Effect.CurrentTechnique.Passes[l2].Begin();

                            this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, mesh_part.StreamOffset, mesh_part.VertexStride);
                            this.GraphicsDevice.VertexDeclaration = mesh_part.VertexDeclaration;
                            this.GraphicsDevice.Indices = mesh.IndexBuffer;

                            mesh_part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            mesh_part.Effect.Parameters["View"].SetValue(eye.get_view());

                            if (sw == true)
                            {
                                mesh_part.Effect.Parameters["alfa"].SetValue(selected_timer / 100f);
                            }
                            else
                            {
                                mesh_part.Effect.Parameters["alfa"].SetValue(1f * alfa);
                            }

                            // World is scale, then arm X/Y/Z roll, then jiki_roll X/Y/Z: the same
                            // order move() uses for the blade vectors.
                            Matrix world = Matrix.Identity;
                            Matrix world_2 = Matrix.Identity;
                            world *= Matrix.CreateScale(scale[l] * scl);
                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[l].X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[l].Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[l].Z));

                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

                            // Inverted before the translation is added, so world_2 undoes only
                            // scale and rotation; it is passed to set_effect_paramater_Lumber_i.
                            world_2 = Matrix.Invert(world);

                            world *= Matrix.CreateTranslation(pos[l]);

                            mesh_part.Effect.Parameters["World"].SetValue(world);

                            set_effect_paramater_Lumber_i(mesh_part, world_2);

                            // The pass was begun before the matrices and alfa were set, so
                            // CommitChanges is needed for those values to apply to this draw.
                            mesh_part.Effect.CommitChanges();
                            this.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh_part.BaseVertex, 0, mesh_part.NumVertices, mesh_part.StartIndex, mesh_part.PrimitiveCount);

                            // Pass and effect end once per part, pairing with the Begin calls
                            // above.
                            mesh_part.Effect.CurrentTechnique.Passes[l2].End();
                            mesh_part.Effect.End();
                        }
                    }
                }
            }
        }

    }
}
