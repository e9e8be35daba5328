/*
 * A drawable game component that pods derive from. It holds parallel per-instance arrays sized by
 * the instance count and model arrays sized by the model count. LoadContent loads each named model
 * and gives every mesh part its own clone of the Lambert effect, carrying that part's diffuse and
 * emissive colors. Update forwards to the virtual move(). Draw turns on depth testing, renders
 * every active instance with every model, then turns it off. set_part and void_part switch the flg
 * array that gates drawing. Subclasses override move, hit_check, draw_sub and the shot queries.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;



namespace jalvaNex
{
    class POD_BASE:DrawableGameComponent
    {
        protected EYE_STATE  eye;		// 視点

        protected Game this_game;		// ゲーム本体

        protected Random rnd;		//  乱数宣言

        /// <summary>
        /// MAX is the instance count and the length of every per-instance array below; M_MAX is the
        /// model count and the length of mod and mod_name.
        /// </summary>
        protected int MAX = 1;			// モデルの表示数
        
        protected Model[] mod;			// 雑魚敵 モデル宣言
        protected int M_MAX = 1;		// モデルの数
        /// <summary>
        /// Subclass constructors must fill each entry before LoadContent runs, because it loads
        /// every model by this name.
        /// </summary>
        protected string[] mod_name;	// モデル名

        //--- エフェクト ---//
        protected Effect effect;

        //--- モデル情報 ---//
        protected bool[] flg;			// フラグ変数宣言
        protected Vector3[] pos;		// 位置変数宣言
        protected Vector3[] speed;		// ラグ付けベクトル
        protected Vector3[] roll;		// 回転変数宣言
        protected Vector3[] roll_speed;	// 回転の移動量
        protected Vector3[] scale;		// スケーリング
        protected Vector4[] color;		// 必要かどうか分からない
        protected int[] timer;			// タイマー
        protected float[] lost_timer;	// 消滅タイマー
        protected float[] lost_timer_def;	// 消滅タイマーの初期化値
        protected float[] HP;			// 耐久力
        protected Vector4[] hit_size;	// 当たり判定の大きさ
        protected float[] dead_timer;	// 死んでからのタイマー

        protected Vector3 jiki_pos;			// 自機の位置
        protected Vector3 jiki_roll;		// 自機の回転
        /// <summary>
        /// Only zeroed here; subclasses raise it toward 100 in their move().
        /// </summary>
        protected float action_timer;		// 行動後回復するまでのタイマー

        /// <summary>
        /// Defaults to 1; subclasses override it (POD_16 uses 1.2) and others read it through
        /// get_gage_k.
        /// </summary>
        protected float gage_k = 1.0f;		// ゲージの増加スピード
        // -------------- //

        // パーツと選択と連携する
        protected bool selected_flg;
        protected float select_timer;

        /// <summary>
        /// CX sets the instance count, MX the model count, and RS seeds rnd, so equal seeds give
        /// the same random sequence.
        /// </summary>
        public POD_BASE(Game game, EYE_STATE E, int CX, int MX, int RS):base(game)
        {
            this_game = game;	// ゲーム

            // テクニック制御
            eye = E;

            // 乱数シードをランダムで指定
            rnd = new Random(RS);

            // 配列確保
            M_MAX = MX;
            // Model slots stay null until LoadContent fills them.
            mod = new Model[MX];
            mod_name = new string[MX];

            MAX = CX;
            flg = new bool[CX];			//	フラグ
			pos = new Vector3[CX];		// 	 位置
			speed = new Vector3[CX];	//ラグ付けベクトル
			roll = new Vector3[CX];		// 	回転
			roll_speed = new Vector3[CX];//回転の移動量
			scale = new Vector3[CX];		// スケーリング値
			color = new Vector4[CX];	// 必要かどうか分かんねぇ
			timer = new int[CX];		// タイマー
			lost_timer = new float[CX]; // 消滅タイマー
			lost_timer_def = new float[CX];  // 消滅タイマーの初期化値
            hit_size = new Vector4[CX];	// 当たり判定
			HP = new float[CX];			// HP
            dead_timer = new float[CX]; // 死んでからのタイマー

            // 自機の位置
            jiki_pos = Vector3.Zero;
            jiki_roll = Vector3.Zero;

            // Ship position, roll and action_timer start at zero until set_jiki_state and move
            // change them.
            action_timer = 0;
        }

        // 削除処理
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the shared effect once, then rewires every part of every model to its own copy.
        /// </summary>
        protected override void LoadContent()
        {
            // エフェクト読み込み
            effect = this_game.Content.Load<Effect>("FX/Lambert");		// ランバート

            // Each clone made below takes this technique; the draw loops then pick pass 0 or 1
            // within it.
            effect.CurrentTechnique = effect.Techniques["Render"];	// render markir テクニック

            for (int D=0; D < M_MAX; D++) 
            {
                // The name comes from mod_name[D], which the subclass set in its constructor.
                mod[D] = this_game.Content.Load<Model>(mod_name[D]);		// モデル読み込み

                // ランバートの表示に置き換える
                foreach (ModelMesh mesh in mod[D].Meshes)
                {
                    // モデルが持つテクスチャのリストからテクスチャを取得して適応
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // effectの置き換え
                        float[] diff;
                        float[] emss;

                        // ディフューズ
                        diff = part.Effect.Parameters["DiffuseColor"].GetValueSingleArray(3);
                        // Only the first three floats (RGB) are read; w is forced to 1.
                        effect.Parameters["DiffuseColor"].SetValue(new Vector4(diff[0], diff[1], diff[2], 1));

                        // エミッシブ
                        emss = part.Effect.Parameters["EmissiveColor"].GetValueSingleArray(3);
                        // Forcing w to 1 is what the draw loops rely on when they test whether the
                        // length exceeds 1.
                        effect.Parameters["EmissiveColor"].SetValue(new Vector4(emss[0], emss[1], emss[2], 1));

                        // effect の置き換え
                        part.Effect = effect.Clone(base.GraphicsDevice);
                        // Each part owns a separate clone, so the per-part World and lighting
                        // values set while drawing do not bleed into other parts.
                        set_effect_paramater_Lumber_def(part);
                    }
                }
            }
        }

        // 更新
        public override void Update(GameTime gameTime)
        {
            // Every frame does nothing but call move(); gameTime is not passed on, so subclass
            // timers count frames.
            move();
        }

        // 動き
        protected virtual void move()
        {
        }

        // 参照処理
        public Vector3 get_pos(int i)
        {
            // Indices at or above MAX yield zero instead of throwing; a negative index is not
            // guarded.
            if (i >= MAX)
            {
                return Vector3.Zero;
            }
            return pos[i];
        }

        /// <summary>
        /// Uses the same bound rule as get_pos.
        /// </summary>
        public Vector4 get_hit_size(int i)
        {
            if (i >= MAX)
            {
                return Vector4.Zero;
            }
            return hit_size[i];
        }

        public int get_max()
        {
            return MAX;
        }

        /// <summary>
        /// The base pod reports no shots: zero count, zero positions, zero sizes, zero damage. Pods
        /// with shots override these.
        /// </summary>
        public virtual int get_shot_max()
        {
            return 0;
        }

        public virtual Vector3 get_shot_pos(int i)
        {
            return Vector3.Zero;
        }

        public virtual Vector4 get_shot_hit_size(int i)
        {
            return Vector4.Zero;
        }

        public virtual float get_shot_damage(int i)
        {
            return 0;
        }

        public virtual void set_shot_damage(int i, float D)
        {
        }

        // 自身に与えられたダメージ処理
        public void hit_damage(int i, float d)
        {
            // Subtracts with no clamp, so HP can go below zero, and there is no bounds check on i.
            HP[i] -= d;
        }

        public void set_selected_flg(bool F)
        {
            selected_flg = F;
        }

        #region //--- 描画 ---//

        /// <summary>
        /// Sets fixed material and light constants plus the current camera matrices. It runs once
        /// per part at load; the draw loops refresh View and Projection each frame.
        /// </summary>
        public void set_effect_paramater_Lumber_def(ModelMeshPart part)
        {
            // Effect設定
            Vector4 ia = new Vector4(0.3f, 0.2f, 0.2f, 1.0f);	// アンビエントマテリアル
            Vector4 id = new Vector4(0.5f, 0.5f, 0.5f, 1.0f);	// ディフューズマテリアル
            Vector4 ka = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);	// アンビエントライト
            Vector4 kd = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);	// ディフューズライト
            float ks = 4.0f;									// スペキュラ

            // エフェクトパラメーターの設定
            part.Effect.Parameters["Ia"].SetValue(ia);
            part.Effect.Parameters["Id"].SetValue(id);
            part.Effect.Parameters["Ka"].SetValue(ka);
            part.Effect.Parameters["Kd"].SetValue(kd);

            part.Effect.Parameters["m_Specular"].SetValue(ks);		// スペキュラの設定
            part.Effect.Parameters["m_SpecularPower"].SetValue(1.0f);
            part.Effect.Parameters["m_SpecularColor"].SetValue(new Vector3(0.6f, 0.4f, 0.1f));


            part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
            part.Effect.Parameters["View"].SetValue(eye.get_view());
        }

        public void set_effect_paramater_Lumber_i(ModelMeshPart part ,Matrix WI)
        {
            // Sets the per-draw lighting inputs in model space, using the inverse world matrix WI
            // passed in by the draw loops.
            part.Effect.Parameters["Eye_pos_dif"].SetValue(eye.get_eye_dif());	// 視線

            Vector3 eye_pos = eye.get_eye_pos_def_shake();		// 視点の位置
            Vector3 obj_light = new Vector3(0, 0.2f, -0.5f);	// 照射する方向

            Vector3 ll = obj_light;
            // The fixed light direction (0, 0.2, -0.5) is taken into model space, so lighting
            // stays fixed in the world as the model turns.
            ll = Vector3.Transform(ll, WI);
            part.Effect.Parameters["LightDirection"].SetValue(ll);

            Vector3 ep = eye_pos;
            ep = Vector3.Transform(ep, WI);
            // The light position uses the shaken eye position, while m_EyePos below uses the
            // unshaken one.
            part.Effect.Parameters["LightPosition"].SetValue(new Vector4(ep,1));

            Vector3 e = eye.get_eye_pos_def();
            e = Vector3.Transform(e, WI);
            part.Effect.Parameters["m_EyePos"].SetValue(new Vector4(e, 1));	// 視点の位置
        }


        /// <summary>
        /// Depth testing is switched on only around this draw and left off afterward, so components
        /// drawn later start with it disabled.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.RenderState.DepthBufferEnable = true;

            draw_ramber();	// 描画処理

            GraphicsDevice.RenderState.DepthBufferEnable = false;
        }

        protected void draw_ramber()
        {
            // Loops run model, then mesh, then part, then instance. Buffers and the pass are set
            // once per part, and every active instance is drawn inside it with its own World
            // matrix.
            for (int D = 0; D < M_MAX; D++)
            {
// モデルに描かれているすべてのメッシュについて順に処理を行う。
                foreach (ModelMesh mesh in mod[D].Meshes)
                {
                    // モデルが持つテクスチャのリストからテクスチャを取得して適応
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // effectの呼び出し
                        int pass = 1;
                        // EmissiveColor was stored with w = 1, so its length is above 1 exactly
                        // when RGB is nonzero; those parts use pass 0.
                        if(part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1)
                        {
                            pass = 0;
                        }

                        // effectの開始

                        part.Effect.Begin();
                        part.Effect.CurrentTechnique.Passes[pass].Begin();

                        // Vertex and index buffers are bound once per part and shared by all
                        // instances drawn below.
                        GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                        GraphicsDevice.Indices = mesh.IndexBuffer;

                        // モデルの描画
                        for (int i = 0; i < MAX; i++)
                        {
                            // Only instances switched on by set_part are drawn; void_part hides
                            // them.
                            if (flg[i])
                            {
                                part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
                                part.Effect.Parameters["View"].SetValue(eye.get_view());
                                part.Effect.Parameters["alfa"].SetValue(1.0f);
                                

                                Matrix world = Matrix.Identity;
                                Matrix WI = Matrix.Identity;

	                            // スケール行列×回転行列×平行移動行列の順に掛ける
	                            world *= Matrix.CreateScale(scale[i]);
	                            world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
	                            world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
	                            world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));

                                // The inverse is taken before translation, so it covers only scale
                                // and rotation.
                                WI = Matrix.Invert(world);

                                world *= Matrix.CreateTranslation(pos[i]);
	                            
	                            // ワールド行列を登録
	                            part.Effect.Parameters["World"].SetValue(world);
                                set_effect_paramater_Lumber_i(part , WI);

                                // Needed because World and the lighting values change inside an
                                // active pass for each instance.
                                part.Effect.CommitChanges();

	                            // モデルを描画
	                            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                            }
                        }

                        // effect終了
                        part.Effect.CurrentTechnique.Passes[pass].End();
                        part.Effect.End();
                    }
                }
            }
        }
        #endregion

        // ポッドごとの当たり判定
        public virtual float hit_check(Vector3 P , Vector4 H , float D)
        {
            // The base pod deals no damage; POD_05 and POD_16 return their shots' damage instead.
            return 0;
        }

        // 自機の情報の取得
        public virtual void set_jiki_state(Vector3 P , Vector3 R)
        {
            // Stores the ship state that move() and the draw loops read; overrides should call
            // this so jiki_pos and jiki_roll stay current.
            jiki_pos = P;
            jiki_roll = R;
        }

        public virtual void void_part()
        {
            for (int i = 0; i < MAX; i++)
            {
                // Clearing flg stops drawing of every instance; other state is kept for the next
                // set_part.
                flg[i] = false;
            }
        }

        public virtual void set_part(Vector3 P , Vector3 R)
        {
            for (int i = 0; i < MAX; i++)
            {
                // Every instance gets the same position and roll and is switched on.
                pos[i] = P;
                roll[i] = R;
                flg[i] = true;
            }
        }

        // SUB
        public virtual void draw_sub()
        {

        }

        public float get_gage_k()
        {
            return gage_k;
        }
    }
}
