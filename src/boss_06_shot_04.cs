/*
 * Manages a pool of blade-shaped boss projectiles that spawn in place, spin, and fade over their
 * lifetime. LoadContent loads the models and creates the pool, so spawning and updating depend on
 * it running first. UpdateGameObjects moves and orients each blade and rebuilds its 150-unit
 * sword_vector segment. It also removes blades that go out of range, granting an item and score
 * when a destroyed blade dies while limit_timer is positive. hit_check_damage_sord tests a point
 * against those segments, and Draw renders two instanced passes, the second additive.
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
  class boss_06_shot_04 : Shot_base_enemy
  {

    /// <summary>
    /// Pool capacity is MAX (110), but set_obj stops spawning once targetObjectCount (100) blades
    /// are live.
    /// </summary>
    public const int InitialGameObjectCount = 100;   //雲を構成するGameObjectの初期数
    protected const int MAX = 110;

    EYE_STATE eye;
    Game this_game;

    int targetObjectCount = InitialGameObjectCount;        //雲を構成するGameObjectの数

    enemy_02_shot_01_obj[] gameObjects;   //雲を構成するGameObjectの配列
    int gameObjectCount;                //Update()に入る度に変化する現在のGameObjectの配列数

    private System.Random rnd;

    private Model mod;
    private InstancedModel instancedModel;
    /// <summary>
    /// Per-chunk instance data sent to the shader; the arrays grow to the largest MaxInstances of
    /// any part.
    /// </summary>
    Vector4[] instanceParam0 = new Vector4[50];
    Vector4[] instanceParam1 = new Vector4[50];
    Vector4[] instanceParam2 = new Vector4[50];

    ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

    int ef_timer = 0;

    private enemy_02_shot_01_effect effect;

    /// <summary>
    /// When this is positive, a blade destroyed by HP loss drops an item and adds score on removal.
    /// </summary>
    float limit_timer;

    /// <summary>
    /// Timer and strength passed to the shader as wave_timer and wave_pow.
    /// </summary>
    float laser_wave_timer;
    float laser_wave_pow;




    public boss_06_shot_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
      : base(game)
    {

      this_game = game;

      eye = E;

      all_e = AL;

      rnd = new System.Random(Random_Seed);

      // Companion effect component added to the game here and disposed in Dispose.
      effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
      this.Game.Components.Add(effect);

      // Control when the manager is drawn
      DrawOrder = 65;
    }

    protected override void Dispose(bool disposing)
    {
      effect.Dispose();
      base.Dispose(disposing);
    }

		/// <summary>
		/// モデルの読み込みを行います
		/// </summary>
    protected override void LoadContent()
    {
      mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST6/BOSS/s4/boss_shot_04");
      instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST6/BOSS/s4/boss_shot_04_in");
      instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

      // Creates the pool after the models load; gameObjects is null until this runs.
      InitializeGameObjects();
    }

		/// <summary>
		/// 領域外に出たオブジェクトを初期化します
		/// </summary>
    private void InitializeGameObjects()
    {

      // Slots from gameObjectCount upward hold inactive objects; live ones are packed at the
      // front.
      gameObjects = new enemy_02_shot_01_obj[MAX];

      gameObjectCount = 0;
    }


    public void set_obj(Vector3 P, Vector3 r, float d, float s, Vector4 COL)
    {

      // Both loops run exactly once, so each call spawns at most one blade.
      float m;
      for (m = 0; m < 1; m++)
      {
        if (gameObjectCount < targetObjectCount)
        {

          Vector3 move_m = new Vector3(0, 0, 0);

          // Adds a random yaw offset of -180 to 179 degrees to the requested Y rotation.
          Vector4 r_set_vec = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0);

          // Spin speed around Y, a whole number from -5 to 5 inclusive.
          Vector3 spin = new Vector3(0, rnd.Next(-5, 5 + 1), 0);

          for (int i = 0; i < 1; i++)
          {
            if (gameObjectCount < targetObjectCount)
            {
              // The movement vector is zero, so the blade starts with zero velocity.
              gameObjects[gameObjectCount++].set_obj(P, 12, s * 3, 0, move_m * s, r_set_vec, spin, COL);
              gameObjects[gameObjectCount - 1].set_HP(300);
              // Blade damage is a tenth of d, e.g. d = 200 gives 20.
              gameObjects[gameObjectCount - 1].set_damage(d * 1f * 0.1f);

              float tt = gameObjects[gameObjectCount - 1].Scale * 2.5f;
              // The hit width is 2.5 times the spawn scale; hit_size.Z starts from the requested Z
              // rotation and is replaced every frame by the current roll.
              gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(tt, tt * 0.5f, r_set_vec.Z, 150.5f + 50000f));

            }
          }


        }

      }


    }


    /// <summary>
    /// 各GameObjectの位置の更新、
    /// 存命時間が0になったGameObjectの消去、
    /// GameObjectの初期設定などを行います。
    /// </summary>
    protected override void UpdateGameObjects(float dt)
    {
      // Counts 0 to 100 and wraps.
      ef_timer++;
      if (ef_timer > 100)
      {
        ef_timer = 0;
      }

      // Advances 1 degree per frame and wraps after 1440 degrees; the draw pass converts it to
      // radians.
      laser_wave_timer += 1;

      if (laser_wave_timer > 360 * 4)
      {
        laser_wave_timer -= 360 * 4;
      }



      //1フレーム毎に全ての雲の位置を更新する
      for (int i = 0; i < gameObjectCount; )
      {

        //位置の更新と、更新した位置から範囲外に出ていたらfalseを返す
        if (gameObjects[i].Update(5, eye))
        {


          //進行方向を向くように姿勢制御
          Vector3 velocity = gameObjects[i].Velocity;

          // Velocity is rotated by the blade's roll before it is applied, so the blade moves along
          // its facing in the XY plane.
          velocity = Vector3.Transform(velocity, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

          gameObjects[i].Position += velocity;

          gameObjects[i].RotateAxis.Y += gameObjects[i].RollV.Y;
          gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y);

          gameObjects[i].RotateAxis.Z = gameObjects[i].move_roll.Z;

          gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Z);
          // The roll is copied into hit_size.Z so collision code sees the current orientation.
          gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;


          // Builds the blade segment: 150 units along Y, pitched by RotateAxis.X and then rolled
          // by the roll; hit_check_damage_sord tests against Position plus this vector.
          Vector3 S1 = new Vector3(0, 150, 0);

          S1 = Vector3.Transform(S1, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
          //ロールする
          S1 = Vector3.Transform(S1, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

          gameObjects[i].sord_vector = S1;

          // Grows by 2.5 per frame until scale reaches at least 15, e.g. 10 becomes 12.5, then 15,
          // then stops.
          if (gameObjects[i].Scale < 15)
          {
            gameObjects[i].Scale += 2.5f;
          }

          //生存時間を減らします
          gameObjects[i].LifeTime -= 1;

          //配列を一つずらす
          i++;
        }
        //範囲外に出ていたら配列から削除する
        else
        {
          // Rewards only removals with negative HP while limit_timer is positive; HP exactly -999
          // is excluded.
          if (gameObjects[i].HP < 0 && limit_timer > 0 && gameObjects[i].HP != -999)
          {
            all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color, 1, 0.6f, 120);

            all_e.add_score(5000);
          }

          // i stays put because void_obj moves the last live blade into slot i, and that blade is
          // updated this same frame.
          void_obj(i);
        }
      }

      //GameObjectの数を調整
      if (targetObjectCount < gameObjectCount)
      {
        gameObjectCount = targetObjectCount;
      }
    }


    void void_obj(int i)
    {
      enemy_02_shot_01_obj tmp = gameObjects[i];

      // Swaps the removed blade with the last live one and shrinks the count, so order is not
      // preserved and the old object stays in the pool for reuse.
      gameObjects[i] = gameObjects[--gameObjectCount];

      gameObjects[gameObjectCount] = tmp;
    }




    public void void_shot()
    {
      for (int i = 0; i < gameObjectCount; i++)
      {
        // Sets every live blade's HP to -1.
        gameObjects[i].HP = -1;
      }


    }

    public void set_limit_timer(float lt)
    {
      limit_timer = lt;
    }




    void set_bom(int i, int ht, Vector3 TP)
    {

    }
    /// <summary>
    /// Stored and sent to the shader as wave_pow each draw.
    /// </summary>
    public void set_laser_wave_pow(float pow)
    {
      laser_wave_pow = pow;
    }

    //当たり判定。範囲内に来た弾のダメージの合計を返す
    public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
    {
      float re_damage = 0;

      for (int j = 0; j < gameObjectCount; j++)
      {
        // Only blades in the first 20% of their lifetime can hit, e.g. LifeTime above 80 when
        // LifeTime_def is 100.
        if (gameObjects[j].LifeTime > gameObjects[j].LifeTime_def * 0.8f)
        {
          //剣との当たり判定
          Vector3 vec_line = gameObjects[j].sord_vector; // 直線に使用する方向ベクトル
          Vector3 p_line = gameObjects[j].Position;     // 直線が通る点

          Vector3 vec_p = P - p_line;
          // Projects P onto the blade line as a fraction of sword_vector; only values strictly
          // between 0 and 1 fall along the blade between its base and tip.
          float temp = ((vec_line.X * vec_p.X) + (vec_line.Y * vec_p.Y) + (vec_line.Z * vec_p.Z)) / ((vec_line.X * vec_line.X) + (vec_line.Y * vec_line.Y) + (vec_line.Z * vec_line.Z));

          if (temp > 0 && temp < 1)
          {
            // The hit test compares the squared distance from P to that projected point with H.X
            // squared plus 5% of the scale squared, e.g. H.X 2 and scale 15 give 4 + 11.25 =
            // 15.25, a radius of about 3.9.
            Vector3 vec_fut = Vector3.Zero;
            vec_fut.X = temp * vec_line.X;
            vec_fut.Y = temp * vec_line.Y;
            vec_fut.Z = temp * vec_line.Z;

            // 交点を求める
            if ((vec_p - vec_fut).LengthSquared() < (H.X * H.X + gameObjects[j].Scale * gameObjects[j].Scale * 0.05f))
            {
              // Damage from every blade that touches is summed.
              re_damage += gameObjects[j].damage;

              float color_t = H.W;

              all_e.get_hit_type(0, color_t);
              // Hit stop and camera shake occur only when H.W is below 100.
              if (H.W < 100f)
              {
                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2, 0.0f));
                eye.set_shake(2, 0.8f);
              }

              // The spark is placed halfway between the blade line and P, tilted by a random ±22.5
              // degrees around the blade's roll.
              Vector3 T_set = (P - (gameObjects[j].Position + vec_line * temp)) * 0.5f;
              float ss = 1f;
              float rrr = ((float)rnd.NextDouble() - 0.5f) * 45;

              for (float i = 0; i < ss; ++i)
              {
                float length_set = (2 + (float)rnd.NextDouble() * 2) * 2.0f;

                all_e.light_01.set_obj(gameObjects[j].Position + vec_line * temp + T_set, 1f, new Vector3(0, 0.35f, 0.0f), new Vector3(0, 0, rrr + MathHelper.ToDegrees(gameObjects[j].move_roll.Z)), Vector3.Zero, length_set, -length_set * 0.08f, new Vector4(1f, 0.4f, 0.15f, 0.2f));

              }

            }
          }
        }
      }


      // Totals of zero or below are returned as 0.
      if (re_damage > 0)
      {
        return re_damage;
      }
      return 0;
    }

    public int get_max()
    {
      return gameObjectCount;
    }

    public Vector3 get_pos(int i)
    {
      Vector3 re_K = Vector3.Zero;

      // Indices above gameObjectCount return Vector3.Zero; get_hit_size, get_damage and set_damage
      // below use the same check.
      if (i <= gameObjectCount)
      {
        re_K = gameObjects[i].Position;
      }

      return re_K;

    }

    //敵のあたり判定のサイズ判定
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


    //味方が受けた攻撃
    public void set_damage(int i, float D)
    {
      if (i <= gameObjectCount)
      {
        gameObjects[i].add_HP(-D);
      }
    }






    /// <summary>
    /// アルファ合成を有効にしてGameObjectを描画します。
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      //GameObjectがないと描画されずエラーになるのでその対策
      if (gameObjectCount < 1)
        return;

      DrawGameObjects();
    }

    /// <summary>
    /// シェーダーのセッティングが終わった段階で各GameObjectを呼びだし、
    /// 描画を行います。
    /// </summary>
    private void DrawGameObjects()
    {
      //シェーダーのセッティングが終わった段階で各GameObjectを呼びだし、描画を行います。

      DrawGameObjectsWithShaderInstancing(1.7f, 0, 0.4f);
      // The first pass draws at 1.7x scale and 0.4 alpha with the current blend state. The second
      // pass, set up here, draws additively at 2x scale and full alpha.
      GraphicsDevice.RenderState.DestinationBlend = Blend.One;
      DrawGameObjectsWithShaderInstancing(2f, 1, 1f);

      // Restores standard alpha blending for later components.
      GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
    }

    /// <summary>
    /// GameObjectを描画します。
    /// </summary>
    private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf)
    {
      foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
      {

        // Parameter arrays grow to the part's MaxInstances and are shared by both passes.
        if (instanceParam0.Length < modelPart.MaxInstances)
        {
          instanceParam0 = new Vector4[modelPart.MaxInstances];
          instanceParam1 = new Vector4[modelPart.MaxInstances];
          instanceParam2 = new Vector4[modelPart.MaxInstances];

        }

        Effect effect = modelPart.Effect;

        effect.Parameters["wave_timer"].SetValue(MathHelper.ToRadians(laser_wave_timer));

        effect.Parameters["wave_pow"].SetValue(laser_wave_pow);



        modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

        for (int i = 0; i < gameObjectCount; )
        {
          //描画するインスタンスの数を計算
          int instanceChunkSize = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

          //インスタンスの数だけ配列を描く
          for (int j = 0; j < instanceChunkSize; j++)
          {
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
            // Alpha fades linearly with remaining life, e.g. at half life with color.W 1 the first
            // pass gives 0.5 * 0.4 = 0.2.
            instanceParam2[j].W = gameObjects[i].color.W * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def * alf;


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
      }
    }

    /// <summary>
    /// This class reports no point hits; blade collision goes through hit_check_damage_sord.
    /// </summary>
    public virtual float hit_check(Vector3 P, Vector4 H)
    {
      return 0;
    }

  }
}
