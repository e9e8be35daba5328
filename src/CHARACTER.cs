/*
 * Manages a fixed-size pool of 3D characters that share one or more models, and draws every live
 * instance with every model using a shared lighting effect. The constructor sizes the per-instance
 * arrays by instance count and the model arrays by model count. mod_name must be filled before
 * LoadContent runs; LoadContent loads each model and gives every mesh part its own clone of the
 * lighting effect, carrying that part's diffuse and emissive colours. Update only calls the
 * overridable move, and Draw enables depth testing around draw_ramber. draw_ramber builds each
 * instance's world matrix and passes the inverse of its scale and rotation to the per-instance
 * lighting setup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using jalvaNex;

namespace jalvaNex
{
    /// <summary>
    /// All instance state lives in parallel arrays that share one index, so instance i is described
    /// by flg[i], pos[i], roll[i], scale[i] and so on, each array holding MAX entries.
    /// </summary>
    class CHARACTER : DrawableGameComponent
    {
        protected EYE_STATE eye;	//カメラセットクラスのインスタンス
        protected Game this_game;	//DLLに登録してあるゲームインスタンス

        //乱数
        protected System.Random rnd;

       //モデル関連
        protected Model[] mod;	        //キャラクターモデル
        protected string[] mod_name;	//モデルのファイル名
        protected Effect effect;		//エフェクトファイル（光当て）

        //キャラクター情報
        protected bool[] flg;                   //生存フラグ
        protected Vector3[] pos;					//位置
        protected Vector3[] speed;				//移動量
        /// <summary>
        /// roll holds degrees per axis; draw_ramber converts each component with
        /// MathHelper.ToRadians before building rotations.
        /// </summary>
        protected Vector3[] roll;                 //回転量
        protected Vector3[] roll_speed;           //回転量
        protected Vector3[] scale;				//拡大率
        protected Vector4[] color;              //表示色
        protected int[] timer;	                //カウンター
        protected float[] lost_timer;	        //ロストタイマー
        protected float[] lost_timer_def;	   //ロストタイマー初期値
        protected float[] HP;                   //体力ポイント
        protected Vector4[] hit_size;           //当たり判定

        //敵の変形動作
        protected float[] dead_timer;	        //死亡タイマー

        //キャラクター数管理変数
        protected int MAX = 1;
        /// <summary>
        /// M_MAX sizes mod and mod_name; every live instance is drawn once with each loaded model,
        /// not just with one model of its own.
        /// </summary>
        protected int M_MAX = 1;

        //プレーヤの座標
        protected Vector3 target_pos = Vector3.Zero;


        //コンストラクタ
        public CHARACTER(Game game, EYE_STATE E, int CX, int MX, int RS)
            : base(game)
        {
            this_game = game;
            eye = E;
            // Seeding with RS makes the random sequence repeat for the same seed.
            rnd = new Random(RS);

            M_MAX = MX;
            mod = new Model[MX];
            mod_name = new string[MX];

            MAX = CX;
            // New bool arrays start all false, so no instance is drawn until something sets its
            // flag.
            flg = new bool[CX];
            pos = new Vector3[CX];
            speed = new Vector3[CX];
            roll = new Vector3[CX];
            roll_speed = new Vector3[CX];
            scale = new Vector3[CX];
            color = new Vector4[CX];
            timer = new int[CX];
            lost_timer = new float[CX];
            lost_timer_def = new float[CX];
            hit_size = new Vector4[CX];
            HP = new float[CX];
            dead_timer = new float[CX];

        }

        //メモリを解放するための仕組み
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        //モデルファイルの読み込み
        protected override void LoadContent()
        {
            // The shared effect is loaded first so its parameters can receive each part's colours
            // just before it is cloned for that part.
            effect = Game.Content.Load<Effect>(@"FX/Lambert");
            effect.CurrentTechnique = effect.Techniques["Render"];
            for (int m = 0; m < M_MAX; m++)
            {
                mod[m] = Game.Content.Load<Model>(mod_name[m]);
                //モデルのエフェクト情報をリソースマネージャの物へ変更
                foreach (var mesh in mod[m].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Only the first three floats of the part's original colours are read, and
                        // alpha is forced to 1.0; draw_ramber later compares the emissive vector's
                        // length against 1, so this fixed alpha matters there.
                        float[] p = part.Effect.Parameters["DiffuseColor"].GetValueSingleArray(3);
                        effect.Parameters["DiffuseColor"].SetValue(new Vector4(p[0], p[1], p[2], 1.0f));
                        float[] p2 = part.Effect.Parameters["EmissiveColor"].GetValueSingleArray(3);
                        effect.Parameters["EmissiveColor"].SetValue(new Vector4(p2[0], p2[1], p2[2], 1.0f));
                        // The clone copies the colours just written, giving each part independent
                        // parameters; without it every part would share one effect and the last
                        // part's colours would apply everywhere.
                        part.Effect = effect.Clone(GraphicsDevice);
                        set_effect_paramater_Lumber_def(part);
                    }
                }
            }
        }

      
        //座標などキャラクターのワールド情報を定義するメソッド
        public override void Update(GameTime gameTime)
        {
            move();                         // 移動処理
        }


        //移動処理メソッド
        protected virtual void move()
        {
        }


        //キャラクターの座標を渡す
        public Vector3 get_pos(int i)
        {
            // An index at or above MAX yields Vector3.Zero instead of reading past the array;
            // get_hit_size below follows the same rule with Vector4.Zero.
            if(i >= MAX)
            {
                return Vector3.Zero;
            }
         
            return pos[i];
        }

        //ぶつかり判定の範囲情報を渡す
        public Vector4 get_hit_size(int i)
        {
            if (i >= MAX)
            {
                return Vector4.Zero;
            }

            return hit_size[i];
        }

        //キャラクタの数を渡す
        public int get_max()
        {
            return MAX;
        }

        //キャラクターＨＰ減少メソッド
        public virtual void hit_damage(int i, float d)
        {
            // HP only decreases here; nothing in this class reacts when it reaches zero or below.
            HP[i] -= d;
        }


        //ライトをあてる準備
        //共通のエフェクトパラメーターを設定します
        public void set_effect_paramater_Lumber_def(ModelMeshPart part)
        {
            //光の強さ設定
            Vector4 la = new Vector4(0.3f, 0.2f, 0.2f, 1.0f);               //環境光
            Vector4 ld = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);               //拡散光
            Vector4 ka = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);               //環境反射の係数
            Vector4 kd = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);               //拡散反射の係数
            //ハイライトの表現
            //ハイライトの強さ
            float ls = 4.0f;  // 光の反射
            float lp = 1.0f; // 光のシャープ度   //1.0fは普通　１以上はシャープになる　１以下はぼやっとなる
            Vector3 sc = new Vector3(0.6f, 0.4f, 0.1f);         //光の色


            //ライブラリのパラメータに光の強さ情報を設定
            part.Effect.Parameters["Ia"].SetValue(la);
            part.Effect.Parameters["Id"].SetValue(ld);
            part.Effect.Parameters["Ka"].SetValue(ka);
            part.Effect.Parameters["Kd"].SetValue(kd);

            //ハイライト情報を設定
            part.Effect.Parameters["m_Specular"].SetValue(ls);
            part.Effect.Parameters["m_SpecularPower"].SetValue(lp);
            part.Effect.Parameters["m_SpecularColor"].SetValue(sc);

            //アイステートクラスから行列情報を取得して設定
            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
            part.Effect.Parameters["View"].SetValue(eye.get_view());
        }                    

        //光あて処理のためにエフェクトパラメーターを設定します
        public void set_effect_paramater_Lumber_i(ModelMeshPart part, Matrix WI)
        {
            // The eye offset is passed to the shader unchanged, unlike the light and eye positions
            // below, which are transformed by WI.
            var tmp_P = eye.get_eye_dif();
            part.Effect.Parameters["Eye_pos_dif"].SetValue(tmp_P);

            var tmp_P2 = eye.get_eye_pos_def_shake();
            //カメラではなく、ライトの位置も設定
            Vector3 Lightway = new Vector3(0.0f, 0.2f, -0.5f);            //光を当てる座標
            //光の方向ベクトル
            Vector3 l_dic = Lightway;
            //光の当たる方向もキャラクターの方向に回頭させる
            l_dic = Vector3.Transform(l_dic, WI);
            part.Effect.Parameters["LightDirection"].SetValue(l_dic);

            //光の座標を設定
            Vector3 l_per = tmp_P2;
            //光も相対位置を出して、逆行列で回頭させる
            l_per = Vector3.Transform(l_per, WI);
            part.Effect.Parameters["LightPosition"].SetValue(new Vector4(l_per, 1.0f));

            //ＨＤＲ演算カメラ位置で行う場合は設定
            var m_eye = eye.get_eye_pos_def();
            // The eye position gets the same treatment as the light position: rotated and
            // inversely scaled by WI, with no translation removed.
            m_eye = Vector3.Transform(m_eye, WI);
            part.Effect.Parameters["m_EyePos"].SetValue(new Vector4(m_eye, 1.0f));
        }   




        //描画メソッド
        public override void Draw(GameTime gameTime)
        {
            //デプステスト開始
            GraphicsDevice.RenderState.DepthBufferEnable = true;

            //敵表示ルーチン
            draw_ramber();

            //デプステスト終了
            GraphicsDevice.RenderState.DepthBufferEnable = false;
        }

        //３Ｄモデル描画ルーチン
        protected void draw_ramber()
        {
            for (int m = 0; m < M_MAX; m++)
            {
                foreach (var mesh in mod[m].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        //エフェクトテクニックの有効化準備
                        int TECH = 1;//光当て処理設定値

                        //マテリアルが光っている判定
                        Vector4 Em = part.Effect.Parameters["EmissiveColor"].GetValueVector4();
                        // Pass choice by emissive strength: with alpha fixed at 1, emissive
                        // (0,0,0,1) has length 1 and keeps pass 1, while (0.5,0,0,1) has length
                        // about 1.118 and selects pass 0.
                        if(Em.Length() > 1)
                        {
                            TECH = 0;//影描画設定値
                        }

                        // The effect and pass are begun once per part and shared by all instances,
                        // so the vertex source, declaration and index buffer are bound once before
                        // the instance loop.
                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[TECH].Begin();

                        GraphicsDevice.Vertices[0].SetSource(
                                mesh.VertexBuffer,
                                part.StreamOffset,
                                part.VertexStride);
                        GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;


                        // Only the parameters that differ per instance are changed inside the
                        // loop, and one draw call is issued per live instance.
                        for (int i = 0; i < this.MAX; i++)
                        {
                            //生存フラグ
                            if (flg[i] == false)
                            {
                                continue;
                            }

                            //カメラのマトリクスを取得してShaderに送信
                            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                            part.Effect.Parameters["View"].SetValue(eye.get_view());

                            //アルファ値を送る
                            part.Effect.Parameters["alfa"].SetValue(1.0f);

                            // XNA transforms row vectors, so this product scales a vertex first,
                            // then rotates about X, Y and Z in that order, and translates last.
                            Matrix wM = Matrix.Identity, WI = Matrix.Identity;
                            wM *= Matrix.CreateScale(scale[i]);
                            wM *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
                            wM *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
                            wM *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
                            // The inverse is taken before translation is appended, giving the
                            // scale-and-rotation-only inverse that set_effect_paramater_Lumber_i
                            // expects.
                            WI = Matrix.Invert(wM);
                            wM *= Matrix.CreateTranslation(pos[i]);
                            //エフェクトにワールド行列を設定
                            part.Effect.Parameters["World"].SetValue(wM);


                            //光あて処理のために光の方向等を設定
                            set_effect_paramater_Lumber_i(part, WI);


                            // Parameter changes made inside an active pass reach the device only
                            // through CommitChanges; without it each draw would use stale World
                            // and lighting values.
                            part.Effect.CommitChanges();
                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                    part.BaseVertex, 0, part.NumVertices,
                                    part.StartIndex, part.PrimitiveCount);
                        }
                        // The pass and effect are ended in reverse order of beginning, once per
                        // part after all instances are drawn.
                        part.Effect.CurrentTechnique.Passes[TECH].End();
                        part.Effect.End();
                    }
                }
            }

        }

        //引数　判定する座標　判定に使うサイズ　判定幅
        public virtual float hit_check(Vector3 P, Vector4 H, float D)
        {
            // The base version returns 0 for every input; being virtual, it can be replaced, as
            // can hit_check_EX and hit_check_boss below.
            return 0;
        }

        //ランダム湧き出し式の判定
        public virtual float hit_check_EX(Vector3 P, Vector4 H, float D, Vector3 EX_V, int EX_N)
        {
            return 0;
        }

        //ボスの判定
        public virtual float hit_check_boss(Vector3 P, Vector4 H, float D)
        {
            return 0;
        }

        //プレーヤの座標取得メソッド
        public void set_target_pos(Vector3 P)
        {
            // target_pos is only stored here; nothing in this class reads it.
            target_pos = P;
        }

    }
}
