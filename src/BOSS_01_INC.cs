using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;

using InstancePipeline;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace jalvaNex
{
    class BOSS_01_INC : DrawableGameComponent 
    {
        public const int InitialGameObjectCount = 1;        // start of initial game object count

        protected EYE_STATE eye;
        protected int M_MAX = 1;	//モデルの最大数
        protected const int MAX = 2;        //敵の最大数
        protected Game this_game;
        protected System.Random rnd;       //乱数
        protected BOSS01Object[] gameObjects;    // array of game objects
        /// <summary>
        /// Slots 0 to gameObjectCount-1 are the live objects. Slots past that are kept for reuse.
        /// </summary>
        protected int gameObjectCount;              // how many game objects we're actually using
        /// <summary>
        /// Upper limit that UpdateGameObjects enforces on the live count.
        /// </summary>
        protected int targetObjectCount = InitialGameObjectCount;

        protected Model[] mod;	// XNAのモデルを読み込む変数
        protected string[] mod_name;

        /// <summary>
        /// Starting size. DrawGameObjectsWithShaderInstancing enlarges these when a model part
        /// allows more instances.
        /// </summary>
        protected Vector4[] instanceParam0 = new Vector4[50]; // position, scale (per model instance)
        protected Vector4[] instanceParam1 = new Vector4[50]; // rotate axis, rotation (per model instance)
        protected Vector4[] instanceParam2 = new Vector4[50]; // color (per model instance)
        
        protected InstancePipeline.InstancedModel[] instancedModel; // XNAのモデルを読み込む変数 instansis用
        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        protected All_effect all_e;

        protected Vector3 target_pos;

        /// <summary>
        /// Passed to each object's Update, which decides from it whether the object is lost.
        /// </summary>
        protected float lost_range = 4.0f;           //ロストする判定範囲
        protected float damage;         // このボスのヒットダメージ
        protected float atk_damage;     // このボスの攻撃力


        protected int ID;               //モデル、総合判定ID
        protected int ID_count;         // IDのカウント数

        protected float limit_timer;    //次に進むタイマー（とりあえずウェープの切り替え目安）
        
        //戻るフラグ
        protected bool return_flg = false;
        protected float return_action_flg = 0;

        // name : ゲームオブジェクトコンストラクタ
        // explanation : 雑魚の敵機コントラクタ 
        // arg   :           
        // return:                     
        public BOSS_01_INC(Game game, EYE_STATE E, All_effect AL, int MX, int RS)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;
            // A fixed seed gives the same random sequence on every run.
            rnd = new System.Random(RS);

            // MX sets both the number of models loaded and the size of the model arrays.
            M_MAX = MX;

            mod = new Model[MX];
            instancedModel = new InstancedModel[MX];
            mod_name = new string[ MX ];

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        // name : LoadContent
        // explanation : ゲームグラフィクＬｏａｄメソッド
        // arg   :               
        // return:                     
        protected override void LoadContent()
        {
            //モデルのロード
            for (int i = 0; i < M_MAX; i++)
            {
                // Each of the first M_MAX names must be set before content loads, both as given
                // and with "_in" added for the instanced version.
                mod[i] = this_game.Content.Load<Model>(mod_name[i]);

                instancedModel[i] = this_game.Content.Load<InstancedModel>(mod_name[i] + "_in");
                // Shader instancing is the technique DrawGameObjectsWithShaderInstancing relies
                // on.
                instancedModel[i].SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);        // set instancing technique
            }

            InitializeGameObjects();
        }

        // name : InitializeGameObjects
        // explanation : ゲームオブジェクトの初期化
        // arg   :         
        // return:                     
        private void InitializeGameObjects()
        {
            // MAX slots, all null at first. Any slot below gameObjectCount must hold an object
            // before Update or Draw runs.
            gameObjects = new BOSS01Object[MAX];
        }

        // name : Update
        // explanation : ゲームオブジェクトの更新メソッド
        // arg   : GameTime gameTime             
        // return:                     
        public override void Update(GameTime gameTime)
        {
            // While slow mode is on, bosses are frozen: nothing moves and nothing is removed.
            if (all_e.get_slow(0)) return;
            UpdateGameObjects();
        }

        // name : UpdateGameObjects
        // explanation : ゲームオブジェクトの更新メソッド
        // arg   :                         
        // return:                     
        protected virtual void UpdateGameObjects()
        {
            // loop through active objects and update, but also find objects that have expired
            for (int i = 0; i < gameObjectCount; )
            {
                // An object whose Update returns false is removed. i is not advanced then, because
                // void_obj moves the last live object into slot i and that object must still be
                // updated this frame.
                if (gameObjects[i].Update( lost_range,eye ))  //最後の条件は、画面内判定
                {
                    // if object is active, go to next
                    i++;
                }
                else
                {
                    void_obj(i);
                }
            }
            // Only lowers the live count, never raises it. Objects cut off here stay in the array
            // but are no longer updated or drawn.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        //オブジェクトを消す処理
        protected void void_obj(int i)
        {
            //i番目を破棄して、最後をiに上書き
            BOSS01Object a = gameObjects[i];
            ref BOSS01Object gobj_o = ref gameObjects[i];
            // Swap-remove: the last live object fills slot i and the count shrinks by one, so the
            // order of live objects is not kept. Example: with count 3, removing slot 0 puts the
            // old slot 2 in slot 0 and the count becomes 2.
            gobj_o = gameObjects[--gameObjectCount];
            // The removed object is parked just past the live range rather than dropped, so every
            // array slot keeps an object that can be set up again.
            gameObjects[gameObjectCount] = a;

        }


        // name : set_obj
        // explanation : オブジェクトセット(位置のみ）
        // arg   :                         
        // return :
        public virtual void set_obj(Vector3 P)
        {
        }

        // name : set_obj
        // explanation : オブジェクトセット
        // arg   :                         
        // return :
        public virtual void set_obj( Vector3 P , int act )
        {
        }

        // name : get_max
        // explanation : ゲームオブジェクトの数を返すゲット関数
        // arg   :                         
        // return:                     
        public int get_max()
        {
            return gameObjectCount;
        }

        // name : get_pos
        // explanation : ゲームオブジェクトの３D位置を返すゲット関数
        // arg   :              
        // return:                     
        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                ret = gameObjects[i].Position;
            }
            return ret;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }

        // name : hit_damage
        // explanation : ゲームオブジェクトにダメージセットする関数 
        // arg   :              
        // return:                     
        public virtual void hit_damage(int i, float d)
        {
            // i must be a live index below get_max(). The damage is applied as a negative HP
            // change.
            gameObjects[i].add_HP(-d);
        }

        public virtual void hit_bom_damage(int i, float d)
        {
            gameObjects[i].add_HP(-d);
        }


        // name : hit_check
        // explanation : 引数の距離で一番近い敵距離を返す。  
        // arg   :              
        // return:                     
        public virtual float hit_check(Vector3 P, Vector4 H , float D)
        {
            return 0;
        }

        // name : set_target_pos
        // explanation : targetポジションセット 
        // arg   :              
        // return:                     
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        // name : get_damage
        // explanation : ゲームオブジェクトのヒットダメージを返すゲット関数
        // arg   :                         
        // return:                     
        public float get_damage()
        {
            return damage;
        }


        //敵の属性耐性情報（攻撃料に掛け算する　1は等倍　０．２は５倍堅いしすごく効く。　2は２倍脆し半分ダメージ）X:hard Y:heat Z:cold W:magic
        public virtual Vector4 get_resist(int i)
        {
            return Vector4.One;
        }

        // name : get_atk_damage
        // explanation : ゲームオブジェクト攻撃力ゲット関数
        // arg   :                         
        // return:                     
        public float get_atk_damage()
        {
            return atk_damage;
        }



        // explanation : ゲームオブジェクトビームレーザー消滅タイマーを返すゲット関数
        // arg   :                         
        // return:                     
        public float get_dead_timer()
        {
            if (gameObjectCount > 0)
            {
                // Only the first live object's timer is reported. It returns 0 when no boss is
                // live.
                return gameObjects[0].dead_timer;
            }
            else
            {
                return 0;
            }
        }

        // name : get_id
        // explanation : ゲームオブジェクトIDゲット関数
        // arg   :                         
        // return:                     
        public int get_id(int i)
        {
            if (i <= gameObjectCount)
            {
                // The result is the object's own ID offset by this component's ID.
                return gameObjects[i].ID + ID;
            }
            else
            {
                return 0;
            }
        }

        //敵レーザーショットのロックオン用。IDをセットする
        //name : set_ID_pos_shot
        //explanation : 敵レーザーショットターゲット用。IDをセットする
        public virtual void set_ID_pos_shot()
        {
        }

        //name : lock_jammer
        //explanation : ロックオン用（上位にターゲットされている時はtrueが帰り、追っかけに行かないようにする）
        public virtual bool lock_jammer(int i)
        {
            return false;
        }

        //name : get_shot_type
        //explanation : ショットの配置方法を返す　タイプ
        public virtual int get_shot_type()
        {
            return 0;
        }

        //name : get_shot_max
        //explanation : ショットの配置方法を返す　数
        public virtual int get_shot_max( int sn )
        {
            return 0;
        }

        //name : get_shot_pos
        //explanation : ショットの配置方法を返す　座標
        public virtual Vector3 get_shot_pos(int sn , int i )
        {
            return Vector3.Zero;
        }
        //name : get_shot_hit_size
        //explanation : ショットの当たり判定を返す
        public virtual Vector4 get_shot_hit_size( int sn , int i )
        {
            return Vector4.Zero;
        }

        //name : get_shot_damage
        //explanation : ショットの当たり判定による体力増減の値を返す
        public virtual float get_shot_damage( int sn , int i )
        {
            return 0;
        }
        //name : hit_shot_damage
        //explanation : ショットのダメージ設定
        public virtual void hit_shot_damage( int sn , int i , float d )
        {
        }

        /// <summary>
        /// ゲームオブジェクトの爆発のセットメソッド
        /// </summary>
        /// <param name="i">爆発させるオブジェクトの番号</param>
        public virtual void set_bom(int i)
        {
            all_e.bom_ef.set_obj_2(gameObjects[i].Position, 18, 60,
                        new Vector2(1.0f, 1.0f),
                        0.15f, 0.15f, 4.5f, -0.05f,
                        new Vector4(1.0f, 0.2f, 0.0f, 1.0f));
        }

        // name : Draw
        // explanation : ゲームオブジェクト描画メソッド
        // arg   : GameTime gameTime             
        // return:                     
        public override void Draw(GameTime gameTime)
        {
            DrawGameObjects();
        }

        // name : DrawGameObjects
        // explanation : ゲームオブジェクト群の描画メソッド
        // arg   :                             
        // return:                     
        protected virtual void DrawGameObjects()
        {
            // XNAのデプスバッファを有効に
            GraphicsDevice.RenderState.DepthBufferEnable = true;

            // Depth testing is on only for the boss draw and is switched off again afterwards, so
            // later draws see it off.
            DrawGameObjectsWithShaderInstancing();

            // XNAのデプスバッファを無効に
            GraphicsDevice.RenderState.DepthBufferEnable = false;

        }


        // name : DrawGameObjectsWithShaderInstancing
        // explanation : ゲームオブジェクト群の描画メソッド(shader instancing)
        // arg   :                             
        // return:                     
        protected virtual void DrawGameObjectsWithShaderInstancing()
        {
            // Every live object is drawn once with each loaded model.
            for (int j = 0; j < M_MAX; j++)
            {
            // draw all game objects
            foreach (InstancedModelPart part in instancedModel[j].ModelParts)
            {
                // The parameter arrays only ever grow, to the largest MaxInstances seen, so each
                // batch fits. Slots past instanceCount keep stale values, and only the first
                // instanceCount are drawn.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];    
                }

                // using effect shader for instancing and setting parameters
                Effect effect = part.Effect;

                // Begin must be called on the InstancedModelBatch, to start the rendering process
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // The loop has no increment of its own; the inner loop advances i once per object
                // copied.
                for (int i = 0; i < gameObjectCount; )
                {
                    // determine how many objects we can draw this time
                    int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // set parameters for the game objects through instance parameters

                    for (int j1 = 0; j1 < instanceCount; j1++)
                    {
                        instanceParam0[j1].X = gameObjects[i].Position.X;
                        instanceParam0[j1].Y = gameObjects[i].Position.Y;
                        instanceParam0[j1].Z = gameObjects[i].Position.Z;
                        instanceParam0[j1].W = gameObjects[i].Scale;
                        instanceParam1[j1].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j1].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j1].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j1].W = gameObjects[i].Rotation;
                        instanceParam2[j1].X = gameObjects[i].color.X;
                        instanceParam2[j1].Y = gameObjects[i].color.Y;
                        instanceParam2[j1].Z = gameObjects[i].color.Z;
                        instanceParam2[j1].W = gameObjects[i].color.W;

                        ++i;
                    }

                    // set shader variables
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Parameter changes made after Begin reach the shader only once they are
                    // committed, so this must come before part.Draw.
                    effect.CommitChanges();

                    // Queue a primitive to be drawn in this batch
                    part.Draw(instanceCount);
                }

                // End will actually draw the queued primitives with the Graphics device
                part.End();
            }
            }
        }
        /// <summary>
        /// 敵機数ゲット
        /// </summary>
        /// <returns></returns>
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// 　リミットタイマーのゲット
        /// </summary>
        public float get_limit_timer()
        {
            return limit_timer;
        }

        /// <summary>
        /// ボスの本体座標
        /// </summary>
        public virtual Vector3 get_add_eye_point()
        {
            return Vector3.Zero;
        }

        /// <summary>
        /// 戻るフラグのセット
        /// </summary>
        public void set_return_flg()
        {
            // Nothing in this class clears this flag again.
            return_flg = true;
        }

        /// <summary>
        /// 戻るフラグゲット
        /// </summary>
        public bool get_return_flg()
        {
            return return_flg;
        }
    }
}
