/*
 * Drives a pair of arm models (index 0 uses the right-arm model, index 1 the left) that follow the
 * player body and extend a sword blade from each arm when selected. Each frame, move eases the
 * timers, arm rolls and scales toward their targets, rebuilds each blade's collision vector and
 * root, and passes the blade to its pori effect. The hit-check methods test a target sphere
 * against both blades using the geometry from the last move. On a hit they sum the damage, adjust
 * it for boost and material, and set hit stop, knockback, sparks and sound through the shared
 * All_effect. draw_sub renders both models with the same rotation order used for the blade.
 */
using System;
using Xna = Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
  /// <summary>
  /// This is a game component that implements IUpdateable.
  /// </summary>
  class ARM_01 : ARM_BASE
  {

    /// <summary>
    /// Sizes every per-arm array in this class and is passed to the base as the arm count.
    /// </summary>
    const int JIKI_MAX = 2;
    const int MOD_MAX = 2;
    /// <summary>
    /// Shared effect hub: supplies player state, key input, resist, hit types and the effect pools
    /// used on a hit.
    /// </summary>
    All_effect all_e;
    Chip_effect_01 chip;

    public ARM_01( Xna.Game game , EYE_STATE E , All_effect AL, int Random_Seed)
      : base( game , E , JIKI_MAX, MOD_MAX , Random_Seed)
    {
      // Index 0 is the right arm and index 1 the left; the sign sig in move and
      // hit_check_damage_sord depends on this order.
      all_e = AL;
      mod_name[0] = "MODEL/jiki/body/jiki_arm_01_right";
      mod_name[1] = "MODEL/jiki/body/jiki_arm_01_left";
      for ( int i = 0 ; i < MAX ; i++ )
      {
        HP[i] = 100f;
        pos[i] = Xna.Vector3.Zero;
        roll[i] = Xna.Vector3.Zero;
        // Arms start at twice unit scale, and scale_def keeps that rest size as the base for every
        // scale target in move.
        scale[i] = Xna.Vector3.One * 2f;
        scale_def[i] = scale[i];
        timer[i] = 0;
        dead_timer[i] = 0;
        flg[i] = false;
        arm_set_pos[i] = Xna.Vector3.Zero;
        arm_set_roll[i] = Xna.Vector3.Zero;
        sord_col_vect[i] = Xna.Vector3.Zero;
        sord_pos[i] = Xna.Vector3.Zero;
        hit_size[i] = new Xna.Vector4( 0.5f, 0f, 0f, 1f );
      }
      boost_roll_speed = 1f;

      chip = new Chip_effect_01( game , E, Random_Seed);
      // The chip and pori effects are registered as game components so they update on their own;
      // the arm only feeds them objects.
      game.Components.Add( chip );

      pori[0] = new jiki_arm_01_pori_effect_01( game , E, AL, Random_Seed);
      game.Components.Add(pori[0]);
      pori[1] = new jiki_arm_01_pori_effect_01( game , E , AL, Random_Seed);
      game.Components.Add(pori[1]);

      // DrawOrder and UpdateOrder fix where this component runs among the other registered
      // components.
      DrawOrder = 50;
      UpdateOrder = 20;
    }

    /// <summary>
    /// Disposes the effect components it created before the base releases its own resources.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      chip.Dispose();
      pori[0].Dispose();
      pori[1].Dispose();
      base.Dispose( disposing );
    }

    /// <summary>
    /// Ranges 0..100 and is shared by both arms; move changes it inside the per-arm loop, so one
    /// frame changes it twice (for example by 4 while selected).
    /// </summary>
    float selected_timer = 0f;
    Xna.Vector3[] arm_set_pos = new Xna.Vector3[JIKI_MAX];
    Xna.Vector3[] arm_set_roll = new Xna.Vector3[JIKI_MAX];
    Xna.Vector3[] scale_def = new Xna.Vector3[JIKI_MAX];
    Xna.Vector3[] sord_col_vect = new Xna.Vector3[JIKI_MAX];
    Xna.Vector3[] sord_pos = new Xna.Vector3[JIKI_MAX];
    /// <summary>
    /// Blade length factor: a blade is scale.X * 1.3 long, so at the selected rest scale of 4.4 it
    /// is 5.72 units.
    /// </summary>
    float d_scl = 1.3f;
    jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];
    protected override void move()
    {
      //共通パート
      for ( int i = 0 ; i < MAX ; i++ )
      {
        // Mirror sign: arm 0 gets +1 and arm 1 gets -1, so left-arm offsets, rolls and blades
        // point the opposite way.
        int sig = -i * 2 + 1;

        //計時器
        timer[i]++;
        // The per-arm timer wraps and cycles through 0..99.
        if ( timer[i] >= 100 ) timer[i] = 0;


        if ( all_e.get_jiki_flg() )
        {
          if ( selected_flg )
          {
            selected_timer += 2f;
            if ( selected_timer > 100f ) selected_timer = 100f;

            // Bit 0 of key log entry 0 extends the blades: action_timer falls toward 0 and each
            // elbow bends by 10 degrees a frame, up to ±90.
            if ( ( all_e.key.get_key_log( 0 ) & 1 ) == 1 )
            {
              action_timer -= 5f;
              if ( action_timer < 0f ) action_timer = 0f;

              //剣を出してるとき、肘がくの字に曲がる
              arm_set_roll[i].Z += sig * 10f;
              if ( arm_set_roll[i].Z > 90f ) arm_set_roll[i].Z = 90f;
              if ( arm_set_roll[i].Z < -90f ) arm_set_roll[i].Z = -90f;
            }
            else
            {
              action_timer += 2f;
              if ( action_timer > 100f ) action_timer = 100f;

              // Eases the Z roll toward -25*sig by keeping 90% of the gap each frame; from 0 on
              // arm 0 it goes to -25 + 0.9*25 = -2.5.
              arm_set_roll[i] -= new Xna.Vector3( 0f, 0f, -25f * sig );
              arm_set_roll[i] *= 0.9f;
              arm_set_roll[i] += new Xna.Vector3( 0f, 0f, -25f * sig );
            }

            //大体のスケールを変形
            float w = 1f;
            if ( all_e.get_jiki_boost_roll_flg() )
            {
              float ss = all_e.get_jiki_boost_roll_speed();
              if ( ss < 0 ) ss *= -1;
              // Boost spin enlarges the arm with spin speed: a speed of -10 gives ss 10, w 1.3 and
              // a target of 2 * 2.2 * 1.3 = 5.72 per axis.
              w += ss * 0.03f;
            }

            // Same easing form: scale moves 30% of the way toward scale_def*2.2*w each frame.
            scale[i] -= scale_def[i] * 2.2f * w;
            scale[i] *= 0.7f;
            scale[i] += scale_def[i] * 2.2f * w;
          }
          else
          {
            // Deselected: the arm relaxes to a -30*sig roll and shrinks toward 0.8 of its rest
            // scale, and the blade keeps updating until selected_timer reaches 0.
            selected_timer -= 2f;
            if ( selected_timer < 0f ) selected_timer = 0f;
            
            action_timer += 2f;
            if ( action_timer > 100f ) action_timer = 100f;

            arm_set_roll[i] -= new Xna.Vector3( 0f, 0f, -30f * sig );
            arm_set_roll[i] *= 0.95f;
            arm_set_roll[i] += new Xna.Vector3( 0f, 0f, -30f * sig );
            scale[i] -= scale_def[i] * 0.8f;
            scale[i] *= 0.8f;
            scale[i] += scale_def[i] * 0.8f;
          }

          //剣の計算
          if ( selected_timer > 0f )
          {
            //単一方向のベクトルを向ける
            sord_col_vect[i] = new Xna.Vector3( scale[i].X * d_scl * sig, 0f, 0f );

            //自機の姿勢に合わせて
            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( roll[i].X ) ) );
            // Arm roll X, Y, Z and then body roll X, Y, Z are applied in the same order as the
            // world matrix in draw_ramber_EX, so the blade follows the drawn model.
            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( roll[i].Y ) ) );
            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( roll[i].Z ) ) );

            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( jiki_roll.X ) ) );
            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( jiki_roll.Y ) ) );
            sord_col_vect[i] = Xna.Vector3.Transform( sord_col_vect[i], Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( jiki_roll.Z ) ) );

            //根元を中心に回転する剣修正分
            Xna.Vector3 sord_nez = new Xna.Vector3( scale[i].X * d_scl * sig * 0.25f, 0f, 0f );      //x

            //根元の位置
            Xna.Vector3 nez = new Xna.Vector3( 0f, -scale[i].Y * 0.25f, 0f ) + sord_nez;    //根元の位置

            //自機の姿勢に合わせて(実際にフレームのセンターが根元に来た位置から回転する)
            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( roll[i].X ) ) );
            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( roll[i].Y ) ) );
            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( roll[i].Z ) ) );

            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( jiki_roll.X ) ) );
            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( jiki_roll.Y ) ) );
            nez = Xna.Vector3.Transform( nez, Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( jiki_roll.Z ) ) );
            // sord_pos is the blade root relative to pos[i], offset a quarter blade out and down
            // by a quarter of the arm height, and rotated like the blade.
            sord_pos[i] = nez;

            // The pori effect is centred at the blade midpoint (root plus half the blade vector)
            // and sized to 0.55 of the blade length.
            pori[i].set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f,
            25f,
            arm_set_roll[i],
            jiki_roll,
            new Xna.Vector3( 0f, -0.1f, 0f ),
            sord_col_vect[i].Length() * 0.55f,
            new Xna.Vector4( 1f, 0.2f, 0f, 0.3f )
            );

          }
        }
        else
        {
          // With the player flag off, only the scale eases toward 0.8 of rest, and the blade and
          // its pori effect are not updated.
          scale[i] -= scale_def[i] * 0.8f;
          scale[i] *= 0.95f;
          scale[i] += scale_def[i] * 0.8f;
        }

        //位置計算の補助
        arm_set_pos[i] = new Xna.Vector3( sig + sig * action_timer / 100f * 0.5f, 0f, 0f );
        Xna.Vector3 arm_pos = arm_set_pos[i];

        //自機本体が動くときに少しついてくる
        arm_pos.X -= sig * 0.7f * (100f - action_timer) / 100f;
        arm_pos.X -= sig * 0.2f * (100f - selected_timer) / 100f;

        //自機の姿勢に合わせて
        arm_pos = Xna.Vector3.Transform( arm_pos, Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( jiki_roll.Z ) ) );
        // The offset turns only about Z, first by the body roll and then by the arm's own roll.
        arm_pos = Xna.Vector3.Transform( arm_pos, Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( arm_set_roll[i].Z ) ) );

        //基本設定
        pos[i] = jiki_pos + arm_pos;

        //回転
        roll[i] = arm_set_roll[i];

      }
    }

    /// <summary>
    /// Damage from a target at P with size H; blades count only while the arm is selected and the
    /// player flag is on, and the sum is scaled by resist Y.
    /// </summary>
    public override float hit_check( Xna.Vector3 P , Xna.Vector4 H , float D )
    {
      float f = 0f;

      //剣
      if ( selected_flg && all_e.get_jiki_flg() )
        f += hit_check_damage_sord( P , H , D, Xna.Vector3.Zero ,0);
      f *= all_e.get_resist().Y;
      return f;
    }
    /// <summary>
    /// Same as hit_check, but EX_V and EX_N reach the blade test, where EX_N == 1 adds knockback
    /// and the extra burst effects.
    /// </summary>
    public override float hit_check_EX( Xna.Vector3 P , Xna.Vector4 H , float D , Xna.Vector3 EX_V , int EX_N )
    {
      float f = 0f;

      //剣
      if ( selected_flg && all_e.get_jiki_flg() )
        f += hit_check_damage_sord( P , H , D , EX_V , EX_N );
      f *= all_e.get_resist().Y;
      return f;
    }

    /// <summary>
    /// For each arm, projects the target onto the blade line from sord_pos and tests its distance
    /// to that line, using the geometry left by the last move.
    /// </summary>
    float hit_check_damage_sord( Xna.Vector3 P , Xna.Vector4 H , float D , Xna.Vector3 EX_V , int EX_N  )
    {
      float damage = 0f;

      for ( int i = 0 ; i < MAX ; i++ )
      {
        int sig = -i * 2 + 1;

        // radius_vect lengthens the blade line by the target radius H.X, turned by the body and arm Z
        // roll only.
        Xna.Vector3 radius_vect = new Xna.Vector3( H.X * sig, 0f, 0f );
        radius_vect = Xna.Vector3.Transform( radius_vect, Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( jiki_roll.Z + roll[i].Z ) ) );

        Xna.Vector3 v1 = sord_col_vect[i] + radius_vect;
        Xna.Vector3 v2 = v1;
        Xna.Vector3 v3 = P - ( pos[i] + sord_pos[i] );
        // t1 is the projection of the target offset onto the widened blade: 0 at the root and 1 at
        // the tip.
        float t1 = ( v2.X * v3.X + v2.Y * v3.Y + v2.Z * v3.Z ) / ( v2.X * v2.X + v2.Y * v2.Y + v2.Z * v2.Z );
        // t2 projects the offset onto the radius vector alone; when H.X is 0 this divides zero by
        // zero, the comparisons below with NaN fail, and only t1 decides.
        float t2 = ( radius_vect.X * v3.X + radius_vect.Y * v3.Y + radius_vect.Z * v3.Z ) / ( radius_vect.X * radius_vect.X + radius_vect.Y * radius_vect.Y + radius_vect.Z * radius_vect.Z );

        //0?1に含まれれるかどうか
        if ( ( t1 > 0f && t1 < 1f )
          || ( t2 > -1f && t2 < 0f ) )
        {
          // v4 is the point on the blade line at parameter t1, so v3 - v4 is the target's offset
          // from the line.
          Xna.Vector3 v4;
          v4.X = t1 * v2.X;
          v4.Y = t1 * v2.Y;
          v4.Z = t1 * v2.Z;

          //包含判定しかしていない
          if ( ( v3 - v4 ).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.25f )
          {
            // Each hit shakes the camera through eye, separately for each arm that connects.
            eye.set_shake( 0.4f , 0.9f );
            // damage is summed over both arms, and the boost and material factors below multiply the
            // running total, so a hit by the second arm also rescales the first arm's damage.
            damage += 30f;

            if ( all_e.get_jiki_boost_roll_flg() ) damage *= 1.5f;

            //最後の１桁目を見てフラグ変換
            float w = H.W;
            // H.W packs several hit fields; get_hit_type reads them in order 0, 1, 2, and each
            // read value is scaled and subtracted before the next, with the remainder becoming q4.
            float q1 = all_e.get_hit_type( 0 , w );
            w -= q1 * 10000f;
            float q2 = all_e.get_hit_type( 1 , w );
            w -= q2 * 100f;
            float q3 = all_e.get_hit_type( 2 , w );
            w -= q3 * 100f;
            float q4 = w;

            // q4 is raised for q1 of 1 and lowered for q1 from 5 up to 9 before it goes to
            // set_hit_stop with q3 and q2.
            if ( q1 == 1f ) q4 *= 1.8f;
            else if ( q1 >= 5f && q1 < 9f ) q4 *= 0.8f;

            all_e.set_hit_stop( new Xna.Vector4( q4 , q3 , q2 , 0f ) );

            if ( q1 == 6f ) damage *= 0.2f;    //鉄は効きにくい
            if ( q1 == 7f ) damage = 0f;   //木は効かない
            if ( q1 == 8f ) damage *= 4f; //ゼリーは非常に効く


            if ( EX_N == 1 )
            {
              //衝突した場所を出す
              Xna.Vector3 hit_back_vect = pos[i] + sord_pos[i] + sord_col_vect[i] * t1;
              hit_back_vect -= P;
              hit_back_vect.Z = 0f;
              // When the target is within 0.5 of the impact point, knockback points along -Y and
              // normalizing a near-zero vector is skipped.
              if ( hit_back_vect.Length() < 0.5f ) hit_back_vect = new Xna.Vector3( 0f, -1f, 0f );
              else hit_back_vect.Normalize();

              // Knockback strength is EX_V.X, and EX_V.Y is passed as its second argument.
              all_e.add_hit_back( hit_back_vect * EX_V.X , EX_V.Y );

              //エフェクト生成
              float ff1 = ( (float)rnd.NextDouble() - 0.5f ) * 360f;
              // Runs for l = 1 and 2, so two flash and burst pairs spawn, each larger than the one
              // before, with a random base angle that drifts by up to ±15 degrees.
              for ( float l = 1f; l < 3f; l++ )
              {
                ff1 += ( (float)rnd.NextDouble() - 0.5f ) * 30f;

                float ll = ( 2f + (float)rnd.NextDouble() * 2f )*2f;
                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 15f , new Xna.Vector3( 0f , 0.35f , 0f ) , roll[i] + new Xna.Vector3( 0f , 0f , ff1 ) , Xna.Vector3.Zero , ll , -ll * 0.08f , new Xna.Vector4( 1f , 0.2f , 0.2f , 0.8f ) );
                all_e.bom_ef_3.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 10f * ( l + 1f ) , 1.5f * ( l + 1f ) , -0.4f , new Xna.Vector4( 1f , 0.2f , 0.2f , 0.8f ) );
              }
              all_e.se.play_se_hit( 4 );


            }
            else if ( q1 == 1f ) all_e.se.play_se_hit( 3 );


            //エフェクト生成(金属系
            if ( q1 == 1f || ( q1 > 5f && q1 < 9f ) )
            {
              // Spark branch for q1 of 1 and for q1 strictly between 5 and 9; it adds eight chips
              // in two sets of four, slower and wider spread in the second set.
              for ( int q = 0; q < 4; q++ )
              {
                float ff1 = 180f + ( (float)rnd.NextDouble() - 0.5f ) * 120f;
                chip.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 1 , 40 + rnd.Next( 0 , 20 ) , 1.5f + (float)rnd.NextDouble() , -0.01f , new Xna.Vector3( 0f , 0.2f + (float)rnd.NextDouble() * 0.2f , 0f ) , new Xna.Vector4( 0f , 0f , ff1 , 0f ) , new Xna.Vector4( 1f , 0.4f , 0f , 1f ) );
              }

              for ( int q = 0; q < 4; q++ )
              {
                float ff1 = 180f + ( (float)rnd.NextDouble() - 0.5f ) * 240f;
                chip.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 1 , 20 + rnd.Next( 0 , 20 ) , 0.8f + (float)rnd.NextDouble() , -0f , new Xna.Vector3( 0f , 0.4f + (float)rnd.NextDouble() * 0.4f , 0f ) , new Xna.Vector4( 0f , 0f , ff1 , 0f ) , new Xna.Vector4( 1f , 0.8f , 0f , 1f ) );
              }


              float f1 = 1;
              float f2 = ( (float)rnd.NextDouble() - 0.5f ) * 45f;
              // The single streak points sideways, 90*sig degrees, with up to ±22.5 degrees of
              // random spread.
              f2 += 90f * sig;
              for ( float l = 0f; l < f1; l++ )
              {
                float ll = ( 2f + (float)rnd.NextDouble() * 2f ) * 3.2f;
                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 15f , new Xna.Vector3( 0f , 0.35f , 0f ) , roll[i] + new Xna.Vector3( 0f , 0f , f2 ) , Xna.Vector3.Zero , ll , -ll * 0.08f , new Xna.Vector4( 1f , 0.4f , 0.15f , 0.2f ) );
              }
            }
            else
            {
              float f1 = 1f;
              // Other materials get one dimmer, shorter streak at a random angle from 0 to 180
              // degrees.
              float f2 = (float)rnd.NextDouble() * 180f;

              for ( float l = 0f; l < f1; l++ )
              {
                float ll = ( 1f + (float)rnd.NextDouble() * 1.5f )*1.2f;
                all_e.light_01.set_obj( pos[i] + sord_pos[i] + sord_col_vect[i] * t1 , 10f , new Xna.Vector3( 0f , 0.35f , 0f ) , new Xna.Vector3( 0f , 0f , 360f / f1 * l + f2 ) , Xna.Vector3.Zero , ll , -ll * 0.05f , new Xna.Vector4( 1f , 0.4f , 0.15f , 0.2f ) );
              }
            }



          }
        }
      }

      // damage is never negative here, so the caller gets 0 when nothing hit.
      if ( damage > 0f ) return damage;
      return 0f;

    }


    /// <summary>
    /// Picks a burst by hit type: 0 and 1 use bom_ef at two sizes, 100 uses bom_ef_2, and any other
    /// value spawns nothing.
    /// </summary>
    void set_bom( Xna.Vector3 P , int ht, Xna.Vector3 TP )
    {
      Xna.Vector4 ss = new Xna.Vector4( 0f , 1f , 1f , 1f );
      if ( ht == 0 ) all_e.bom_ef.set_obj( P , 2 , 1 , ss );
      if ( ht == 1 ) all_e.bom_ef.set_obj( P , 8 , 4 , ss );
      if ( ht == 100 ) all_e.bom_ef_2.set_obj_2( P , 1 , 90f , new Xna.Vector2( 1f , 1f ) , 0.1f , 0.1f , 0.8f , -0.005f , ss );
    }

    /// <summary>
    /// The standard Draw is empty, so the arms are drawn only through draw_sub.
    /// </summary>
    public override void Draw( Xna.GameTime gameTime )
    {
    }

    public override void draw_sub()
    {
      draw_ramber_EX(1f,1f);
    }

    /// <summary>
    /// Draws each arm whose flg is set, scaling the model by scl and passing alfa to the shader.
    /// </summary>
    protected void draw_ramber_EX( float scl , float alfa )
    {
      for ( int i = 0 ; i < MAX ; i++ )
      {
        if ( flg[i] )
        {
          //描画
          foreach ( ModelMesh mesh in mod[i].Meshes )
          {
            foreach ( ModelMeshPart meshpart in mesh.MeshParts )
            {

              int tech_num = 1;
              // Parts with an emissive color longer than 1 use pass 0 and all others use pass 1.
              if ( meshpart.Effect.Parameters[ "EmissiveColor" ].GetValueVector4().Length() > 1f )
              {
                tech_num = 0;
              }

              meshpart.Effect.Begin();
              meshpart.Effect.CurrentTechnique.Passes[ tech_num ].Begin();

              GraphicsDevice.Vertices[ 0 ].SetSource( mesh.VertexBuffer , meshpart.StreamOffset , meshpart.VertexStride );
              GraphicsDevice.VertexDeclaration = meshpart.VertexDeclaration;
              GraphicsDevice.Indices = mesh.IndexBuffer;

              meshpart.Effect.Parameters[ "Projection" ].SetValue( eye.get_projection() );
              meshpart.Effect.Parameters[ "View" ].SetValue( eye.get_view() );
              meshpart.Effect.Parameters[ "alfa" ].SetValue( 1f * alfa );

              Xna.Matrix world = Xna.Matrix.Identity;
              Xna.Matrix lumber = Xna.Matrix.Identity;

              world *= Xna.Matrix.CreateScale( scale[ i ] * scl );
              world *= Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( roll[ i ].X ) );
              world *= Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( roll[ i ].Y ) );
              world *= Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( roll[ i ].Z ) );

              world *= Xna.Matrix.CreateRotationX( Xna.MathHelper.ToRadians( jiki_roll.X ) );
              world *= Xna.Matrix.CreateRotationY( Xna.MathHelper.ToRadians( jiki_roll.Y ) );
              world *= Xna.Matrix.CreateRotationZ( Xna.MathHelper.ToRadians( jiki_roll.Z ) );
              // lumber is inverted before the translation is added, so it reverses only the scale
              // and rotations.
              lumber = Xna.Matrix.Invert( world );

              world *= Xna.Matrix.CreateTranslation( pos[ i ] );


              meshpart.Effect.Parameters[ "World" ].SetValue( world );
              set_effect_paramater_Lumber_i( meshpart , lumber );

              // Parameter changes made after the pass has begun must be committed before the draw
              // call to reach the shader.
              meshpart.Effect.CommitChanges();
              GraphicsDevice.DrawIndexedPrimitives( PrimitiveType.TriangleList , meshpart.BaseVertex , 0 , meshpart.NumVertices , meshpart.StartIndex , meshpart.PrimitiveCount );
              meshpart.Effect.CurrentTechnique.Passes[ tech_num ].End();
              meshpart.Effect.End();

            }
          }

        }

      }
    }

  }
}
