/*
 * Drives a pair of mirrored arm models, with the left side at index 0 and the right side at 1,
 * whose shoulders and arm angles follow targets that callers set through the set_ methods. Arm
 * angles are taken relative to the pose passed in by set_jiki_state. Each update advances the wave
 * and flap timers and fades the tint. For every live object it then eases both shoulders and both
 * arms toward their targets. Because the shoulder, arm and tint state is stored once per side
 * rather than per object, every instance of a side is drawn at the same place. Drawing sends that
 * side state, plus each object's scale, alpha and Rotation, to an instancing shader once per
 * model.
 */
using System;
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
    /// <summary>
    /// Fixed at two sides: every per-side array has length 2 and drawing indexes those arrays by
    /// model number, so the 2 passed to the base constructor and the two mod_name entries must stay
    /// in step with them.
    /// </summary>
    class boss_06_arm_2 : BOSS_01_INC
    {
        const int MOD_MAX = 2;              //同じゲームオブジェクトを入れるモデルの容量

        /// <summary>
        /// Pose fed in by set_jiki_state, with roll in degrees; it is copied into arm_jiki_pos and
        /// arm_jiki_roll at the start of each update, so one frame's math uses a single snapshot.
        /// </summary>
        Vector3 jiki_roll;    //自機のロール
        Vector3 jiki_pos;     //自機の座標

        /// <summary>
        /// Working copy used for the shoulder offset and the arm targets; set_obj seeds it in
        /// radians, but UpdateGameObjects overwrites it with jiki_roll in degrees before any use.
        /// </summary>
        Vector3 arm_jiki_roll;    //カメラ変換されているときは、計算がおかしくなるため
        Vector3 arm_jiki_pos;     //カメラ変換されているときは、計算がおかしくなるため


        /// <summary>
        /// Starting HP given to each object created by set_obj.
        /// </summary>
        float HP_def = 50000;

        /// <summary>
        /// Advanced by 4 per update and wrapped below 1440, then sent to the shader as radians in
        /// both timer and timer_2.
        /// </summary>
        float wave_timer;       //波の発生自立時間
        /// <summary>
        /// body_alfa, wave_pow and wave_hz are only written by set_body_alfa and go straight to the
        /// shader parameters alfa, wave_pow and wave_hz.
        /// </summary>
        float body_alfa;        //透明度
        float wave_pow;         //波の強さ
        float wave_hz;          //波のヘルツ数

        /// <summary>
        /// Flap phase in degrees: it starts at the act value given to set_obj, advances 1.5 per
        /// update and wraps at 1440, a whole number of 360-degree turns, so the sine flap never
        /// jumps.
        /// </summary>
        float wing_move_timer;  //羽を動かすタイマー

        //変異
        Vector3[] shol_pos = new Vector3[2];               //ショルダーの初期座標
        /// <summary>
        /// shol_roll is read as radians both by get_arm_top and by drawing, where it goes into
        /// instanceParam2.Z.
        /// </summary>
        Vector3[] shol_roll = new Vector3[2];

        /// <summary>
        /// Current arm angles in degrees, eased toward the flap-adjusted target every update and
        /// converted to radians only when drawn.
        /// </summary>
        Vector3[] arm_roll = new Vector3[2];               //アームのロール
        Vector3[] target_arm_roll = new Vector3[2];
        Vector3[] target_shol_pos = new Vector3[2];               //ショルダーの初期座標
        Vector3[] target_shol_roll = new Vector3[2];

        /// <summary>
        /// Current tint, eased toward target_add_color by 3% of the remaining gap per update.
        /// </summary>
        Vector4 add_color = Vector4.Zero;        //モデルに加える色
        Vector4 target_add_color = Vector4.Zero;

        /// <summary>
        /// Extra offset added to both shoulders before mirroring and rotation, so its X mirrors
        /// between the sides while Y and Z are shared.
        /// </summary>
        Vector3 shol_pos_add = new Vector3(0, 0, 0);            //ショルダー座標補正


        /// <summary>
        /// Light color and position handed to the shader as add_light_color and add_light_pos, set
        /// through set_laser_light.
        /// </summary>
        Vector4 laser_light_color = new Vector4(0,0,0,0);
        Vector3 laser_light_pos = new Vector3(0, 0, 0);
        /// <summary>
        /// Sets the two model paths, zeroes all side state and fixes damage, draw order and
        /// limit_timer; objects themselves are only created later by set_obj.
        /// </summary>
        public boss_06_arm_2(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, 2, Random_Seed)
        {
            ID = id;

            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST6/BOSS/wing/boss_6_wing_left";
            mod_name[1] = "MODEL/ENEMY/ST6/BOSS/wing/boss_6_wing_right";



            for (int i = 0; i < 2; i++)
            {
                shol_pos[i] = Vector3.Zero;
                shol_roll[i] = Vector3.Zero;

                target_shol_pos[i] = Vector3.Zero;
                target_shol_roll[i] = Vector3.Zero;

                arm_roll[i] = Vector3.Zero;
                target_arm_roll[i] = Vector3.Zero;
            }

            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;
            arm_jiki_pos = Vector3.Zero;
            arm_jiki_roll = Vector3.Zero;

            damage = 100;
            atk_damage = 100;

            this.DrawOrder = 21;

            limit_timer = 6000;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the degree angles R into object i's RotateAxis as radians; roll_convert_deg below
        /// does the inverse conversion.
        /// </summary>
        private void roll_convert_set(int i, Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        private Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;
            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }

        public void set_laser_light(Vector3 P,Vector4 COL)
        {
            laser_light_pos = P;
            laser_light_color = COL;
        }
        /// <summary>
        /// 体の透明度を変更
        /// </summary>
        /// <param name="alf">透明度</param>
        public void set_body_alfa(float alf,float w_pow,float w_hz)
        {
            // These values are not used in the update; they only reach the shader on the next
            // draw.
            body_alfa = alf;
            wave_pow = w_pow;
            wave_hz = w_hz;
        }

        /// <summary>
        /// ショルダーの目的座標を設定する
        /// </summary>
        /// <param name="P">自機の座標</param>
        /// <param name="R">自機のロール</param>
        public void set_target_shol_state(int i, Vector3 P, Vector3 R)
        {
            target_shol_pos[i] = P;
            target_shol_roll[i] = R;
        }
        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }

        /// <summary>
        /// ショルダーの座標補正
        /// </summary>
        /// <param name="p">同じショルダーの各モデルの座標補正</param>
        public void set_shol_pos_add(Vector3 P)
        {
            shol_pos_add = P;
        }

        /// <summary>
        /// ショルダー座標を取得する
        /// </summary>
        /// <param name="ff">左右</param>
        /// <returns>左右の座標</returns>
        public Vector3 get_shol_pos(int ff)
        {
            return shol_pos[ff];
        }

        /// <summary>
        /// Base arm target in degrees; the flap offsets and the pose roll are added on top of it in
        /// UpdateGameObjects.
        /// </summary>
        public void set_arm_roll_target(int ff, Vector3 R)
        {
            target_arm_roll[ff] = R;
        }

        /// <summary>
        /// Tip of side ff: a 20-unit arm pointing outward (-X on the left, +X on the right) is
        /// turned by the shoulder Z roll, taken as radians, then by the arm Z roll, taken as
        /// degrees, and added to the shoulder position. For the left side with shoulder roll 0 and
        /// arm Z 90, (-20,0,0) becomes (0,-20,0).
        /// </summary>
        public Vector3 get_arm_top(int ff)
        {
            Vector3 P = new Vector3(-20, 0, 0);
            if (ff == 1)
            {
                P.X *= -1;
            }

            P = Vector3.Transform(P, Matrix.CreateRotationZ(shol_roll[ff].Z));
            P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff].Z)));
            

            return shol_pos[ff] + P;
        }

        /// <summary>
        /// タスクオブジェクトの仮想椀部先端座標を取得
        /// </summary>
        /// <param name="ff">左右どちらか</param>
        /// <returns></returns>
        public Vector3 get_sord_top(int ff)//タスクオブジェクトからのものなので不正確不親切
        {
            // Uses the same computation as get_arm_top, from shol_pos, shol_roll and arm_roll.
            Vector3 P = new Vector3(-20, 0, 0);       //仮の椀部座標
            if (ff == 1)
            {
                P.X *= -1;
            }

            P = Vector3.Transform(P, Matrix.CreateRotationZ(shol_roll[ff].Z));
            P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff].Z)));
            
            return shol_pos[ff] + P;
        }


        /// <summary>
        /// Returns side ff's current arm angles in degrees.
        /// </summary>
        public Vector3 get_arm_roll(int ff,int n)
        {
            return arm_roll[ff];
        }

        /// <summary>
        /// Runs each object's own Update once, without the shoulder and arm easing, and sets
        /// dead_flg to 4 on every object whose Update returned true; nothing is removed here.
        /// </summary>
        public void void_part()
        {
            for (int i = 0; i < gameObjectCount; )
            {
                //個々の更新                        消えたか？
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    gameObjects[i].dead_flg = 4;
                }
                i++;
            }
        }


        public void set_add_color(Vector4 COL)
        {
            target_add_color = COL;
        }

        protected override void UpdateGameObjects()
        {

            // Both timers wrap at 1440 degrees, four full turns, which keeps the floats small
            // while the sine of the phase stays continuous.
            wave_timer += 4.0f;
            if (wave_timer > 360.0f * 4)
            {
                wave_timer -= 360.0f * 4;
            }
            wing_move_timer += 1.5f;
            if (wing_move_timer > 360.0f * 4)
            {
                wing_move_timer -= 360.0f * 4;
            }

            // Takes the snapshot once so that both sides of every object use the same pose this
            // frame.
            arm_jiki_pos = jiki_pos;
            arm_jiki_roll = jiki_roll;

            // Exponential ease: for example, add 0 moving toward a target of 1 gives 0.03 after
            // one update and about 0.60 after 30.
            add_color -= target_add_color;
            add_color*=0.97f;
            add_color+= target_add_color;
            
            //ゲームオブジェクトの更新
            for (int i = 0; i < gameObjectCount; )
            {
                //個々の更新                        消えたか？
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    // ff 0 gives sign +1 and ff 1 gives -1; the sign mirrors the flap offsets
                    // below.
                    for (int ff = 0; ff < 2; ff++)
                    {
                        float sign = (-ff * 2 + 1);

                        // The shoulder offset from its target is the base (-10,-1,-1) plus
                        // shol_pos_add, mirrored in X for the right side, then turned by the pose
                        // roll about Y, then X, then Z, in degrees.
                        Vector3 shol_ofs = new Vector3(-10, -1, -1);
                        shol_ofs += shol_pos_add;

                        if (ff == 1)
                        {
                            shol_ofs.X *= -1.0f;
                        }
                        shol_ofs = Vector3.Transform(shol_ofs, Matrix.CreateRotationY(MathHelper.ToRadians(arm_jiki_roll.Y)));
                        shol_ofs = Vector3.Transform(shol_ofs, Matrix.CreateRotationX(MathHelper.ToRadians(arm_jiki_roll.X)));
                        shol_ofs = Vector3.Transform(shol_ofs, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_jiki_roll.Z)));

                        // Moves 20% of the remaining gap per update toward target plus offset; for
                        // example, a shoulder 10 units away ends 8 units away.
                        shol_pos[ff] -= target_shol_pos[ff] + shol_ofs;
                        shol_pos[ff] *= 0.8f;
                        shol_pos[ff] += target_shol_pos[ff] + shol_ofs;

                        // The shoulder roll takes its target at once, with no easing.
                        shol_roll[ff] = target_shol_roll[ff];

                        // With a factor of 0.9475, the arm angles close 5.25% of their gap per
                        // update.
                        float speed = 0.9475f;
                        if (speed > 0.98f) { speed = 0.98f; }
                        
                        Vector3 arm_target = target_arm_roll[ff];
                        // Flap: X swings between 0 and -44 degrees and Y between 0 and -50 as the
                        // phase runs, times sign. At phase 90 both offsets are 0; at phase 270
                        // they are -44 and -50 on the left and +44 and +50 on the right.
                        arm_target.X += ((-22.0f+22.0f*(float)Math.Sin(MathHelper.ToRadians(wing_move_timer)))) * sign;
                        arm_target.Y += ((-25.0f+25.0f*(float)Math.Sin(MathHelper.ToRadians(wing_move_timer)))) * sign;

                        // The target is relative to the pose roll. Each axis of the current angle
                        // is then shifted by 360 when it is more than 180 from the target, so the
                        // easing turns the short way. For example, target 170 and current -170
                        // differ by 340, so current becomes 190 and eases 20 degrees down instead
                        // of 340 up.
                        Vector3 abs_target = arm_jiki_roll + arm_target;

                        //Zの取りうる値を制限
                        if (abs_target.Z - arm_roll[ff].Z > 180)
                            arm_roll[ff].Z += 360;

                        if (abs_target.Z - arm_roll[ff].Z < -180)
                            arm_roll[ff].Z -= 360;

                        if (abs_target.Y - arm_roll[ff].Y > 180)
                            arm_roll[ff].Y += 360;

                        if (abs_target.Y - arm_roll[ff].Y < -180)
                            arm_roll[ff].Y -= 360;

                        if (abs_target.X - arm_roll[ff].X > 180)
                            arm_roll[ff].X += 360;

                        if (abs_target.X - arm_roll[ff].X < -180)
                            arm_roll[ff].X -= 360;

                        // Eases all three axes toward abs_target together.
                        arm_roll[ff] -= abs_target;
                        arm_roll[ff] *= speed;
                        arm_roll[ff] += abs_target;
                    }

                    // The index advances only for live objects.
                    i++;

                }
                else
                {
                    // A dead object explodes and is then removed; the index is not advanced after
                    // the removal.
                    set_bom(i);
                    //ゲームオブジェクトを消す処理
                    void_obj(i);

                }
            }
            // If targetObjectCount has been lowered, the active count is cut to it, which drops
            // the objects past that point without explosions.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// When stm is exactly 1, shot_motion rises by 4 per call while below 100 and is then held
        /// at 100; otherwise it falls by 2 per call while above 0 and is then held at 0.
        /// </summary>
        private void shot_motion_update(int i,float stm)
        {
            if (stm == 1.0f)
            {
                if (gameObjects[i].shot_motion < 100.0f)
                {
                    gameObjects[i].shot_motion += 4.0f;
                }
                else
                {
                    gameObjects[i].shot_motion = 100.0f;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0.0f)
                {
                    gameObjects[i].shot_motion -= 2.0f;
                }
                else
                {
                    gameObjects[i].shot_motion = 0.0f;
                }
            }
        }
        /// <summary>
        /// Applies the same ramp as shot_motion_update, to back_motion.
        /// </summary>
        private void back_motion_update(int i,float stm)
        {
            if (stm == 1.0f)
            {
                if (gameObjects[i].back_motion < 100.0f)
                {
                    gameObjects[i].back_motion += 4.0f;
                }
                else
                {
                    gameObjects[i].back_motion = 100.0f;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0.0f)
                {
                    gameObjects[i].back_motion -= 2.0f;
                }
                else
                {
                    gameObjects[i].back_motion = 0.0f;
                }
            }
        }
        /// <summary>
        /// Adds an orange bom_ef_3 burst at the object's position on top of the base explosion.
        /// </summary>
        public override void set_bom(int i)
        {
            //共通爆発

            base.set_bom(i);

            //特殊爆発
            Vector4 COL = new Vector4(1, 0.4f, 0, 1);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, COL);
        }
        /// <summary>
        /// Does nothing once gameObjectCount has reached targetObjectCount.
        /// </summary>
        public override void set_obj(Vector3 P, int act)
        {


            //0～ショットカウント　生成カウント分制限
            if (gameObjectCount < targetObjectCount)
            {
                //宣言
                Vector3 scl = new Vector3(0f, 0.23f, 0);
                // A Z roll of 180 degrees; it also seeds both shoulder rolls and arm_jiki_roll
                // after conversion to radians, so Z becomes pi.
                Vector4 rot = new Vector4(0, 0, 180, 0);
                // Random Z speed in the range [-2.5, 2.5).
                Vector3 velo = new Vector3(0f, 0, (float)(rnd.NextDouble() - 0.5f) * 5);
                gameObjects[gameObjectCount++].set_obj(P, 6.0f, scl, rot, velo, new Vector4(1f, 1f, 1f, 1f), ID_count);
                // ID_count cycles from 0 to 29 and is handed to each new object.
                ID_count++;

                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                gameObjects[gameObjectCount - 1].action_mode = act;

                

                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                //ヒットサイズをセット
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f, 0, 0, 10520.7f));

                // Both shoulders snap to the spawn point, so the easing in UpdateGameObjects
                // starts from there and not from where they were before.
                for (int ff = 0; ff < 2; ff++)
                {
                    shol_pos[ff] = P;
                    shol_roll[ff] = new Vector3(MathHelper.ToRadians(rot.X), MathHelper.ToRadians(rot.Y), MathHelper.ToRadians(rot.Z));
                }

                arm_jiki_pos = P;
                arm_jiki_roll = new Vector3(MathHelper.ToRadians(rot.X), MathHelper.ToRadians(rot.Y), MathHelper.ToRadians(rot.Z));
                
                // The flap phase starts at act degrees, so different act values flap out of step.
                wing_move_timer = act;
               
            }
        }
        /// <summary>
        /// Damage counts only while dead_timer is 0; hit_bom_damage below applies the same rule
        /// with a quarter of d, so 400 becomes 100.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }
        public override void hit_bom_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }
        /// <summary>
        /// Always returns 1 for this class.
        /// </summary>
        public override int get_shot_type()
        {
            return 1;
        }
        /// <summary>
        /// Model j doubles as the side index. Each part of each model is drawn for all objects, in
        /// batches of at most part.MaxInstances. Every instance of side j shares that side's
        /// shoulder position, shoulder Z roll and arm angles; only scale, alpha and Rotation come
        /// from the object itself.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int j = 0; j < M_MAX; j++)
            {

                int p = 0;
                int technique = 0;
            
                foreach (InstancedModelPart part in instancedModel[j].ModelParts)
                {
                    // Prevent the instanceParams[] array from overflowing.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        // Growing the arrays drops their old contents, which does no harm because
                        // each batch rewrites every entry it draws.
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    Effect effect = part.Effect;
                    float size = 1.0f;

                    // The first two parts of each model use technique 0, and all later parts use
                    // technique 1.
                    if (p == 0 || p == 1)
                    {
                        technique = 0;
                    }
                    else
                    {
                        technique = 1;
                    }

                    // The shared per-part values are set before Begin_tec starts the technique.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);             //あらばステータスを色にしている
                    effect.Parameters["alfa"].SetValue(body_alfa);
                    effect.Parameters["timer_2"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["wave_pow"].SetValue(wave_pow);
                    effect.Parameters["wave_hz"].SetValue(wave_hz);

                    effect.Parameters["add_light_color"].SetValue(laser_light_color);
                    effect.Parameters["add_light_pos"].SetValue(laser_light_pos);

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), technique);        //ここにシェーダーのエフェクトをカメラ変換と一緒に送っている
                                                             //ここから敵毎に回転や座標の描写を格納する変数を代入する動きを行う
                
                    for (int offset = 0; offset < gameObjectCount; )         //offset = gameObjectCount
                    {
                        // Batching example: with 5 objects and MaxInstances 2, the outer loop
                        // draws 2, 2 and 1. offset advances inside the inner loop, which is what
                        // ends the outer loop.
                        int instanceCount = Math.Min(gameObjectCount - offset, part.MaxInstances);  //バッファ全容量を設定する
                        // 実体変数が全容量に達すると描写を実行する
                        for (int i = 0; i < instanceCount; )
                        {
                            // Set this object's shader parameters, which for our example is position and rotation.
                            instanceParam0[i].X = shol_pos[j].X;
                            instanceParam0[i].Y = shol_pos[j].Y;
                            instanceParam0[i].Z = shol_pos[j].Z;
                            instanceParam0[i].W = gameObjects[offset].Scale * size;

                            

                            // The shoulder Z roll goes in as stored, already in radians, while the
                            // arm angles below are converted from degrees.
                            instanceParam2[i].X = 0;
                            instanceParam2[i].Y = 0;
                            instanceParam2[i].Z = shol_roll[j].Z;
                            instanceParam2[i].W = gameObjects[offset].color.W;              //W = Alfa

                            instanceParam1[i].X = MathHelper.ToRadians(arm_roll[j].X);
                            instanceParam1[i].Y = MathHelper.ToRadians(arm_roll[j].Y);
                            instanceParam1[i].Z = MathHelper.ToRadians(arm_roll[j].Z);
                            instanceParam1[i].W = gameObjects[offset].Rotation;
                            // カウンタと配列の実体を作った分オフセットする
                            ++i; ++offset;

                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // Needed because these parameters change after Begin_tec has started the
                        // effect.
                        effect.CommitChanges();         //エフェクトで読み込んだモデルの配列変数、パラメータ名に値の転送を効率化するためにバッファに格納したものをビデオカードに転送する。

                        part.Draw(instanceCount);       //モデルの描写

                    }
                    part.End_tec(technique);         //現段階エフェクトの描写仮定終了
                    p++;
                }
            }
        }
    }
}
