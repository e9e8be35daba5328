/*
 * Runs a pair of boss sub-parts (a left and a right model) that are drawn at a shared anchor pose
 * instead of at each object's own position. set_obj spawns objects and seeds that anchor from the
 * spawn point. set_jiki_state moves the anchor to follow the boss, and set_add_color and
 * set_set_flg drive a tint fade and a split-apart, shrink-away sequence. UpdateGameObjects
 * advances the timers, tint and removal each frame. DrawGameObjectsWithShaderInstancing turns that
 * shared state into per-instance shader parameters for both models.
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
using System.Xml.Serialization;
using JoystickOffset = Microsoft.DirectX.DirectInput.JoystickOffset;		// Help us with readability


namespace jalvaNex
{
  class boss_04_sub : BOSS_01_INC
  {

    const int MOD_MAX = 2;          //モデルの種類
    const int ARM_MAX = 1;


    /// <summary>
    /// Starting HP given to every object spawned by set_obj.
    /// </summary>
    float HP_def = 50000;

    /// <summary>
    /// Anchor rotation in degrees; it is converted to radians per instance at draw time.
    /// </summary>
    Vector3 jiki_roll;
    /// <summary>
    /// Anchor position that every instance of both models is drawn at; set_obj sets it to the spawn
    /// point and set_jiki_state overwrites it later.
    /// </summary>
    Vector3 jiki_pos;



    /// <summary>
    /// Angle in degrees that advances 4 per frame and wraps after 1440; it is passed to the shader
    /// as radians.
    /// </summary>
    float wave_timer = 0;


    /// <summary>
    /// Current tint, eased each frame toward target_add_color.
    /// </summary>
    Vector4 add_color = Vector4.Zero;
    Vector4 target_add_color = Vector4.Zero;


    /// <summary>
    /// Once set_flg is true, set_timer climbs to a cap of 150; from 100 upward the parts drift and
    /// shrink, and while drawing they spread apart along X.
    /// </summary>
    bool set_flg = false;
    float set_timer = 0;

    /// <summary>
    /// Only Z is ever changed; it accumulates the backward drift applied to every drawn instance.
    /// </summary>
    Vector3 set_pos = Vector3.Zero;




    public boss_04_sub(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
      : base(game, E, AL, MOD_MAX, Random_Seed)
    {

      ID = id;
      ID_count = 0;


      mod_name[0] = "MODEL/ENEMY/ST4/BOSS/sub/boss_04_sub_left";
      mod_name[1] = "MODEL/ENEMY/ST4/BOSS/sub/boss_04_sub_right";




      jiki_roll = Vector3.Zero;

      jiki_pos = Vector3.Zero;



      damage = 100;
      atk_damage = 100;


      DrawOrder = 21;

      limit_timer = 6000;

    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }


    /// <summary>
    /// Writes a degree vector into object i's RotateAxis as radians; roll_convert_deg below does
    /// the reverse conversion.
    /// </summary>
    void roll_convert_set(int i, Vector3 R)
    {
      gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
      gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
      gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
    }
    Vector3 roll_convert_deg(int i)
    {
      Vector3 re = Vector3.Zero;

      re.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
      re.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
      re.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

      return re;


    }




    /// <summary>
    /// Called from outside each frame to pin both models to the given position and rotation
    /// (rotation in degrees).
    /// </summary>
    public void set_jiki_state(Vector3 P, Vector3 R)
    {
      jiki_pos = P;
      jiki_roll = R;


    }

    /// <summary>
    /// Runs each object's Update and sets dead_flg to 4 on every object still in range; i advances
    /// in both branches, so no object is removed here.
    /// </summary>
    public void void_part()
    {
      for (int i = 0; i < gameObjectCount; )
      {
        //位置の更新と、更新した位置から範囲外に出ていたらfalseを返す
        if (gameObjects[i].Update(lost_range, eye))
        {
          gameObjects[i].dead_flg = 4;

          i++;
        }
        else
        {
          i++;
        }

      }

    }

    public void set_add_color(Vector4 COL)
    {
      target_add_color = COL;
    }

    public void set_set_flg(bool F)
    {
      set_flg = F;
    }


    protected override void UpdateGameObjects()
    {
      // Subtracting 1440 (four full turns) leaves the angle equivalent, so any periodic use of it
      // does not jump at the wrap.
      wave_timer += 2 * 2;
      if (wave_timer > 360 * 4)
      {
        wave_timer -= 360 * 4;
      }

      // Moves add_color 3% of the remaining gap toward the target each frame, e.g. from 0 toward 1
      // it goes 0.03, then about 0.059, and so on.
      add_color -= target_add_color;
      add_color *= 0.97f;
      add_color += target_add_color;


      //1フレーム毎に全ての雲の位置を更新する
      for (int i = 0; i < gameObjectCount; )
      {

        //位置の更新と、更新した位置から範囲外に出ていたらfalseを返す
        if (gameObjects[i].Update(lost_range, eye))
        {

          // This sits inside the per-object loop, so set_timer advances 0.5 for each live object
          // per frame; it is never reset when set_flg goes false.
          if (set_flg)
          {
            set_timer += 0.5f;
            if (set_timer > 150)
            {
              set_timer = 150f;
            }
          }

          // From 100 the shared drift grows by 0.4 per live object per frame, and each object's
          // scale shrinks by 2% per frame.
          if (set_timer >= 100)
          {
            set_pos.Z -= 0.4f;

            gameObjects[i].Scale *= 0.98f;

            if (gameObjects[i].Scale < 0)
            {
              gameObjects[i].Scale = 0;
            }
          }

          //配列を一つずらす
          i++;
        }
        //範囲外に出ていたら配列から削除する
        else
        {
          // i is not advanced, so whatever void_obj leaves at index i is checked next.
          set_bom(i);

          void_obj(i);
        }
      }

      //GameObjectの数を調整
      if (targetObjectCount < gameObjectCount)
      {
        gameObjectCount = targetObjectCount;
      }
    }




    /// <summary>
    /// Ramps shot_motion between 0 and 100: it rises by 4 per call while stm is 1 and falls by 2
    /// otherwise. A value that steps past a bound is clamped on the following call, e.g. 1 becomes
    /// -1 and then 0.
    /// </summary>
    private void shot_motion_update(int i, float stm)
    {
      if (stm == 1)
      {
        if (gameObjects[i].shot_motion < 100)
        {
          gameObjects[i].shot_motion += 2 * 2;
        }
        else
        {
          gameObjects[i].shot_motion = 100;
        }
      }
      else
      {
        if (gameObjects[i].shot_motion > 0)
        {
          gameObjects[i].shot_motion -= 1 * 2;
        }
        else
        {
          gameObjects[i].shot_motion = 0;
        }
      }

    }

    /// <summary>
    /// Same 0 to 100 ramp as shot_motion_update, applied to back_motion.
    /// </summary>
    private void back_motion_update(int i, float stm)
    {
      if (stm == 1)
      {
        if (gameObjects[i].back_motion < 100)
        {
          gameObjects[i].back_motion += 2 * 2;
        }
        else
        {
          gameObjects[i].back_motion = 100;
        }
      }
      else
      {
        if (gameObjects[i].back_motion > 0)
        {
          gameObjects[i].back_motion -= 1 * 2;
        }
        else
        {
          gameObjects[i].back_motion = 0;
        }
      }

    }



    public override void set_bom(int i)
    {
      base.set_bom(i);

      // Adds an orange explosion at the removed object's position on top of the base effect.
      all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4f, 0.3f, new Vector4(1f, 0.4f, 0f, 1f));

    }





    //敵の設定
    public override void set_obj(Vector3 P, int act)
    {
      if (gameObjectCount < targetObjectCount)
      {
        //喝破する座標関係
        Vector3 velocity = new Vector3(0f, 0.23f, 0);

        //回転の設定
        Vector4 r_set_vec = new Vector4(0, 0, 180, 0);


        // Random depth offset in the range [-2.5, 2.5).
        Vector3 off_set = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);

        gameObjects[gameObjectCount++].set_obj(P, 6f, velocity, r_set_vec, off_set, new Vector4(1, 1, 1, 1), ID_count);
        // ID_count cycles from 0 to 29 and is then reused.
        ID_count++;
        if (ID_count >= 30)
        {
          ID_count = 0;
        }


        gameObjects[gameObjectCount - 1].action_mode = act;


        gameObjects[gameObjectCount - 1].set_HP(HP_def);


        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.00f, 0, 0, 000.7f + 520 + 10000f));

        // Spawning re-anchors both models at P until the next set_jiki_state call.
        jiki_pos = P;
      }
    }




    //味方が受けた攻撃
    public override void hit_damage(int i, float d)
    {
      //ゲージを減らす
      if (gameObjects[i].dead_timer == 0)
      {
        gameObjects[i].add_HP(-d);
      }

    }

    //味方が受けた攻撃
    public override void hit_bom_damage(int i, float d)
    {
      //ゲージを減らす
      if (gameObjects[i].dead_timer == 0)
      {
        // Bomb damage is quartered, e.g. 400 removes 100 HP; objects with a non-zero dead_timer
        // take no damage.
        gameObjects[i].add_HP(-d * 0.25f);
      }

    }



    public override int get_shot_type()
    {
      return 0;
    }

    protected override void DrawGameObjectsWithShaderInstancing()
    {
      for (int mod_c = 0; mod_c < M_MAX; mod_c++)
      {
        // This gives 1 for model 0 and -1 for model 1, so the two models are pushed apart in
        // opposite X directions.
        float mod_inv = 1 - 2 * mod_c;
        //どれだけの個数を一つのシェーダーに書き込めるかを返します。パーツ事に数が変わる。

        int lp = 0;

        int tec = 0;


        foreach (InstancedModelPart modelPart in instancedModel[mod_c].ModelParts)
        {

          // Grows the shared parameter arrays to the part's MaxInstances; they are never shrunk.
          if (instanceParam0.Length < modelPart.MaxInstances)
          {
            instanceParam0 = new Vector4[modelPart.MaxInstances];
            instanceParam1 = new Vector4[modelPart.MaxInstances];
            instanceParam2 = new Vector4[modelPart.MaxInstances];
          }


          Effect effect = modelPart.Effect;

          float scl = 1f;


          // lp counts parts within a model: the second part uses technique 0 and every other part
          // uses technique 1.
          if (lp == 1)
          {
            tec = 0;
          }
          else
          {
            tec = 1;
          }



          effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

          effect.Parameters["add_color"].SetValue(add_color);


          modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

          for (int i = 0; i < gameObjectCount; )
          {
            //描画するインスタンスの数を計算
            int instanceChunkSize = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

            //インスタンスの数だけ配列を描く
            for (int j = 0; j < instanceChunkSize; j++)
            {
              // At set_timer 150 the offset is 150 * 0.5 = 75, so model 0 sits at +75 and model 1
              // at -75 from the anchor.
              instanceParam0[j].X = jiki_pos.X + (mod_inv * set_timer * 0.5f);
              instanceParam0[j].Y = jiki_pos.Y;
              instanceParam0[j].Z = jiki_pos.Z + set_pos.Z;


              instanceParam0[j].W = gameObjects[i].Scale * scl;

              // Every instance shares the anchor rotation; each object contributes only its Scale,
              // Rotation and alpha.
              instanceParam1[j].X = MathHelper.ToRadians(jiki_roll.X);
              instanceParam1[j].Y = MathHelper.ToRadians(jiki_roll.Y);
              instanceParam1[j].Z = MathHelper.ToRadians(jiki_roll.Z);

              instanceParam1[j].W = gameObjects[i].Rotation;

              instanceParam2[j].X = 0;
              instanceParam2[j].Y = 0;
              instanceParam2[j].Z = 0;
              instanceParam2[j].W = gameObjects[i].color.W;


              // i advances inside the chunk loop, so the outer loop resumes at the first object
              // not yet drawn.
              i++;
            }

            //シェーダーのパラメータをセットし、適用します
            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

            effect.CommitChanges();

            //描画実行
            modelPart.Draw(instanceChunkSize);
          }

          modelPart.End_tec(tec);

          lp++;
        }
      }
    }
  }
}
