/*
 * Animates a stage backdrop of instanced map pieces and owns three child components: a map base
 * and two effect spawners. They are created in the constructor, added to the game's component
 * list, and disposed together with this one. Update eases the camera position and roll toward
 * their targets and rebuilds the view matrix. UpdateGameObjects, which Update does not call,
 * advances the wave phase, strength and frequency according to wave_flg, spawns effect objects,
 * passes the wave state to the map base, and moves the pieces. Draw sends the same wave state to
 * the instancing shader and, when All_effect's render flag is set, composites the pieces, a
 * background texture, the map base and both effect layers. LoadContent must run before any piece
 * is added, because it allocates the piece array.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Per-instance state for one map piece; DrawGameObjectsWithShaderInstancing copies position,
    /// scale, rotation and color into three Vector4 shader parameters.
    /// </summary>
    public struct Stage01mapobj
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;

        /// <summary>
        /// Angular step in radians that Update adds to RotateAxis on every call.
        /// </summary>
        public Vector3 RollV;
        /// <summary>
        /// The XYZ of R and RS arrive in degrees and are stored in radians, while R.W is stored in
        /// Rotation unchanged; LT goes into action_timer, and the alpha of C is also kept in
        /// alfa_def.
        /// </summary>
        public void set_obj(Vector3 P,float LT, float SC ,float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            RotateAxis = new Vector3(
                MathHelper.ToRadians(R.X),
                MathHelper.ToRadians(R.Y),
                MathHelper.ToRadians(R.Z));
            Rotation = R.W;
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));

            Scale = SC;
            color = C;
            alfa_def = C.W;

            action_timer = LT;
        }

        public float alfa_def, action_timer;
        /// <summary>
        /// dt is added straight to Y as a per-call displacement, so only a negative dt can retire a
        /// piece; for example, with Y=0 and dt=-2, the 61st call reaches -122 and returns false.
        /// </summary>
        public bool Update(float dt)
        {
            Position.Y += dt;

            // Each axis angle is advanced by its roll step and then passed through
            // FastMath.NormalizeRotation.
            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

            if (Position.Y < -120)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Size of the struct's marshalled layout as reported by Marshal.SizeOf.
        /// </summary>
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(Stage01mapobj)); } }

        /// <summary>
        /// Three stream-0 elements at byte offsets 0, 8 and 12, which follow from an 8-byte Vector2
        /// and a 4-byte Color.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

    }

    class Stage06map : DrawableGameComponent
    {

        public const int InitialGameObjectCount = 100;

        /// <summary>
        /// Cap on live pieces: set_obj refuses new pieces at this count, and UpdateGameObjects
        /// trims down to it; it starts at 100 while the array has MAX=110 slots.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        protected const int MAX = 110;

        private EYE_STATE eye;
        private Game this_game;

        private All_effect all_e;

        /// <summary>
        /// Slots [0, gameObjectCount) are live; retired pieces are swapped just past that range.
        /// </summary>
        private Stage01mapobj[] gameObjects;
        private int gameObjectCount = 0;

        private System.Random rnd;

        private Model mod;
        private InstancedModel instancedModel;

        //ShaderInstancing用、描画の一括化
        Vector4[] instanceParam0 = new Vector4[50];
        /// <summary>
        /// Grown to part.MaxInstances on demand while drawing, and reused between batches.
        /// </summary>
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        //地面発光タイマー
        private float emissive_timer = 0;
        private float emissive_alfa = 0;

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        protected Vector3 eye_pos;
        protected Matrix view = Matrix.Identity;

        protected Vector3 eye_point;

        protected Vector3 eye_roll;
        protected Vector3 eye_top;

        protected Matrix projection = Matrix.Identity;

        /// <summary>
        /// The _K factors are the easing fractions applied each Update: 1 keeps the current value
        /// and 0 snaps to the target.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;

        private Texture2D tex;
        private Texture2D white_tex;

        private SpriteBatch sprite;

        STAGE_6_MAP_BASE map_base;
        /// <summary>
        /// wave_timer is a phase in degrees, wrapped at 1440; wave_pow and wave_hz are sent to both
        /// the shader and map_base.
        /// </summary>
        float wave_timer = 0;
        float wave_pow = 0;
        float wave_hz = 0;
        int wave_flg = 0;

		stage6_map_effect ef;
        stage6_map_effect_2 ef2;
        /// <summary>
        /// Counts calls to UpdateGameObjects; the spawn cadence uses it modulo 5 and modulo 10.
        /// </summary>
        float ef_timer = 0;
        /// <summary>
        /// All three child components share Random_Seed, and adding them to Components lets the
        /// game update and draw them; the loop seeds the map base with one object at the origin.
        /// </summary>
        public Stage06map(Game game, EYE_STATE E,All_effect AL,int Random_Seed)
			: base(game)
		{
			this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            map_base = new STAGE_6_MAP_BASE(game,E,AL,Random_Seed);
            this_game.Components.Add(map_base);

            ef = new stage6_map_effect(game, E, AL.slow, Random_Seed);
            this_game.Components.Add(ef);

            ef2 = new stage6_map_effect_2(game, E, AL.slow, Random_Seed);
            this_game.Components.Add(ef2);

            for (int i = 0; i < 1; i++)
            {
                map_base.set_obj(
                    new Vector3(0, 00, 0),
                    5,
                    new Vector4(0, 0, 0, 0),
                    new Vector3(0, 17, 0));
            }

            this.DrawOrder = 20;
		}
        /// <summary>
        /// Child components are disposed explicitly before the base class, since this component
        /// created them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            map_base.Dispose();
            ef.Dispose();
            ef2.Dispose();

            base.Dispose(disposing);
        }
        /// <summary>
        /// The camera starts at the origin looking toward -Z; both K values of 1 hold it still
        /// until a set_target_ call lowers them.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ARENA/MAP/arena_map_2");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ARENA/MAP/arena_map_2_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            
            tex = this_game.Content.Load<Texture2D>("TEX/BG_TEX_1");
            white_tex = this_game.Content.Load<Texture2D>("TEX/white");

            sprite = new SpriteBatch(GraphicsDevice);

            InitializeGameObjects();

            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);

            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;

            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;

            eye_roll = new Vector3(0, 0, 0);

            eye_top = new Vector3(0, 1, 0);

            // Needs GraphicsDevice, which is why it runs here rather than in the constructor.
            set_view_projection_def();
        }
        /// <summary>
        /// Until this runs, gameObjects is null, so set_obj must not be called before LoadContent.
        /// </summary>
        private void InitializeGameObjects()
        {
            //ゲーム進行中にも増加する可能性あ
            gameObjects = new Stage01mapobj[MAX];
        }

        /// <summary>
        /// Uses a 45° field of view, the viewport aspect ratio, and near and far planes at 0.1 and
        /// 600.
        /// </summary>
        public void set_view_projection_def()
        {
            set_view();

            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
                GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height,
                0.1f, 600.0f);
        }
        /// <summary>
        /// Rotates the up vector and the look offset by eye_roll degrees about X, then Z, then Y.
        /// Shake X and Y move both the eye and the target, while shake Z moves only the eye. For
        /// example, with EP=(0,0,-100) and shake=(1,2,3), the eye is at eye_pos+(1,2,3) and the
        /// target at eye_pos+(1,2,-100).
        /// </summary>
        public void set_view()
        {
            Vector3 VecShake = eye.get_eye_pos_def_shake();
            Vector3 TT = eye_top;
            TT = Vector3.Transform(TT, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            TT = Vector3.Transform(TT, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            TT = Vector3.Transform(TT, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 EP = eye_point;
            EP = Vector3.Transform(EP, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            EP = Vector3.Transform(EP, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            EP = Vector3.Transform(EP, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));
            Vector3 xEP = new Vector3(VecShake.X + EP.X, VecShake.Y + EP.Y, EP.Z);

            view = Matrix.CreateLookAt(eye_pos + VecShake, eye_pos + xEP, TT);
        }
        /// <summary>
        /// Forwards the same target and factor to map_base.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP,float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;

            map_base.set_target_eye_pos(EP, K);
        }
        /// <summary>
        /// Update blends eye_roll toward this value, so it is a set of rotation angles in degrees,
        /// not a look point.
        /// </summary>
        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;

            map_base.set_target_eye_point(EP, K);
        }
        /// <summary>
        /// The emissive phase steps 0.5° per call and resets to 0 once it passes 360.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            emissive_timer += 0.5f;
            if (emissive_timer > 360)
            {
                emissive_timer = 0;
            }
            emissive_alfa = (float)Math.Sin((float)MathHelper.ToRadians(emissive_timer));
            // Maps sine from [-1,1] to [0,0.5]: 90° gives 0.5 and 270° gives 0.
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;

            // eye = target + (eye - target)*K; with eye 10, target 0 and K 0.9, the next calls
            // give 9, then 8.1, and so on.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            set_view();
        }
        /// <summary>
        /// Modes read by UpdateGameObjects: 0 decays the wave, -2 and -1 are one-shot bursts that
        /// fall back to 0, 1 and 3 settle near strength 3 and frequency 10, and 2 ramps toward 10
        /// and 15.
        /// </summary>
        public void set_wave_flg(int x)
        {
            wave_flg = x;
        }
        public void UpdateGameObjects(float dt)
        {
            ef_timer++;

            // Each call multiplies strength and frequency by 0.985, while the phase still advances
            // 4°.
            if (wave_flg == 0)
            {
                wave_timer += 4;
                wave_pow *= 9.85f / 10;
                wave_hz *= 9.85f / 10;
            }
            // The flag is cleared first so the burst fires once: 2 columns (x ±25) by 3 rows (y
            // -25, 0, 25) by 5 depths (z 0 to -12) gives 30 ef2 objects, with timer 8 - j.
            if (wave_flg == -2)
            {
                wave_flg = 0;
                for (float i = -1; i < 2; i += 2)
                {
                    for (float k = -1; k < 2; k += 1)
                    {
                        for (float j = 0; j < 5; j += 1)
                        {
                            Vector3 p = new Vector3(i * 25, k * 25, -j * 3);
                            Vector3 v = Vector3.Zero;
                            Vector3 r = Vector3.Zero;
                            Vector3 rv = new Vector3(0, 0, 3);
                            // After normalising, the color is about (0.970, 0.243, 0).
                            Vector3 col = new Vector3(1.0f, 0.25f, 0);
                            col.Normalize();
                            float timer = 8 - j;
                            ef2.set_obj(0, 300, timer, p, v, r, rv, new Vector4(col, 1));
                        }
                    }
                }
            }

            // One-shot line of 10 ef2 objects along -Z from z=0 to z=-27, with timers from 15 down
            // to 6.
            if (wave_flg == -1)
            {
                wave_flg = 0;
                for (float j = 0; j < 10; j += 1)
                {
                    Vector3 p = new Vector3(0, 0, -j * 3);
                    Vector3 v = Vector3.Zero;
                    Vector3 r = Vector3.Zero;
                    Vector3 rv = new Vector3(0, 0, 3);
                    Vector3 col = new Vector3(1.0f, 0.25f, 0);
                    col.Normalize();
                    float timer = 15 - j;
                    ef2.set_obj(0, 300, timer, p, v, r, rv, new Vector4(col, 1));
                }
            }
            // Strength rises 0.0025 per call until it reaches 3 (1200 calls from 0) and decays
            // only above 3.1, leaving a hold band. Frequency rises 0.002 per call toward 10 (5000
            // calls from 0).
            if (wave_flg == 1)
            {
                wave_timer += 2;

                if (wave_pow < 3)
                {
                    wave_pow += 0.0025f;
                }
                else if (wave_pow > 3.1f)
                {
                    wave_pow *= 9.85f / 10;
                }

                if (wave_hz < 10)
                {
                    wave_hz += 0.002f; ;
                }
                else if (wave_hz > 10.1f)
                {
                    wave_hz *= 9.85f / 10;
                }

                // rnd.Next excludes its upper bound, so x is in [-40,40], y in [-30,30], z in
                // [-20,-1], spin in [-2,2] and lifetime in [16,29]; the color channels are 0.1 to
                // 1.0 before normalising.
                if (ef_timer % 5 == 0)
                {
                    Vector3 p = new Vector3(rnd.Next(-40, 41), rnd.Next(-30, 31), rnd.Next(-20, 0));
                    Vector3 v = new Vector3(0, 0, 0);
                    Vector3 r = new Vector3(0, 0, rnd.Next(-90, 91));
                    Vector3 rv = new Vector3(0, 0, rnd.Next(-2, 3));
                    Vector3 col = new Vector3(rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f);
                    col.Normalize();
                    float timer = rnd.Next(16, 30);
                    ef.set_obj(0, 120, timer, p, v, r, rv, new Vector4(col, 1));
                }

                // Every 10th call spawns two ef2 objects at the same spot, drifting down by 0.3 to
                // 0.8 per step; the second has 90% of the first's timer.
                if (ef_timer % 10 == 0)
                {
                    Vector3 p = new Vector3(rnd.Next(-40, 41), rnd.Next(-10, 40), rnd.Next(-20, -10));
                    Vector3 v = new Vector3(0, rnd.Next(-8, -2) * 0.1f, 0);
                    Vector3 r = new Vector3(0, 0, rnd.Next(-90, 91));
                    Vector3 rv = new Vector3(0, 0, rnd.Next(-5, 6));
                    Vector3 col = new Vector3(rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f);
                    col.Normalize();
                    float timer = rnd.Next(5, 15);
                    for (float i = 0; i < 2; i++)
                    {
                        ef2.set_obj(0, 300, timer * (1 - i * 0.1f), p, v, r, rv, new Vector4(col, 1));
                    }
                }
            }
            // Faster mode: the phase advances 6° per call, and strength and frequency climb to 10
            // and 15 with no decay above those values.
            if (wave_flg == 2)
            {
                wave_timer += 6;
                if (wave_pow < 10)
                {
                    wave_pow += 0.005f;
                }
                if (wave_hz < 15)
                {
                    wave_hz += 0.005f;
                }

                if (ef_timer % 5 == 0)
                {
                    Vector3 p = new Vector3(rnd.Next(-40, 41), rnd.Next(-30, 31), rnd.Next(-20, 0));
                    Vector3 v = new Vector3(0, 0, 0);
                    Vector3 r = new Vector3(0, 0, rnd.Next(-90, 91));
                    Vector3 rv = new Vector3(0, 0, rnd.Next(-2, 3));
                    // Red-biased: red runs from 0.5 to 1.0, green and blue from 0.1 to 0.4.
                    Vector3 col = new Vector3(rnd.Next(5, 11) * 0.1f, rnd.Next(1, 5) * 0.1f, rnd.Next(1, 5) * 0.1f);
                    col.Normalize();
                    float timer = rnd.Next(16, 30);
                    ef.set_obj(0, 120, timer, p, v, r, rv, new Vector4(col, 1));
                }

                if (ef_timer % 10 == 0)
                {
                    Vector3 p = new Vector3(rnd.Next(-40, 41), rnd.Next(-10, 40), rnd.Next(-20, -10));
                    Vector3 v = new Vector3(0, rnd.Next(-8, -2) * 0.1f, 0);
                    Vector3 r = new Vector3(0, 0, rnd.Next(-90, 91));
                    Vector3 rv = new Vector3(0, 0, rnd.Next(-5, 6));
                    Vector3 col = new Vector3(rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f);
                    col.Normalize();
                    float timer = rnd.Next(5, 15);
                    for (float i = 0; i < 2; i++)
                    {
                        ef2.set_obj(0, 300, timer * (1 - i * 0.1f), p, v, r, rv, new Vector4(col, 1));
                    }
                }
            }
            // Same easing as mode 1 but spawns only ef objects, with no ef2 objects.
            if (wave_flg == 3)
            {
                wave_timer += 2;
                if (wave_pow < 3)
                {
                    wave_pow += 0.0025f;
                }
                else if (wave_pow > 3.1f)
                {
                    wave_pow *= 9.85f / 10;
                }
                if (wave_hz < 10)
                {
                    wave_hz += 0.002f; ;
                }
                else if (wave_hz > 10.1f)
                {
                    wave_hz *= 9.85f / 10;
                }

                if (ef_timer % 5 == 0)
                {
                    Vector3 p = new Vector3(rnd.Next(-40, 41), rnd.Next(-30, 31), rnd.Next(-20, 0));
                    Vector3 v = new Vector3(0, 0, 0);
                    Vector3 r = new Vector3(0, 0, rnd.Next(-90,  91));
                    Vector3 rv = new Vector3(0, 0, rnd.Next(-2, 3));
                    Vector3 col = new Vector3(rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f, rnd.Next(1, 11) * 0.1f);
                    col.Normalize();
                    float timer = rnd.Next(16, 30);
                    ef.set_obj(0, 120, timer, p, v, r, rv, new Vector4(col, 1));
                }
                

            }
            // 1440 is four full turns, so subtracting it leaves the angle unchanged modulo 360.
            if (wave_timer > 720 * 2)
            {
                wave_timer -= 720 * 2;
            }
            map_base.set_wave_state(wave_timer, wave_pow, wave_hz);
            // A retired piece is swapped with the last live one and the count drops; i is not
            // advanced, so the swapped-in piece is checked in the same pass, and order is not
            // kept.
            for (int i = 0; i < gameObjectCount; )
            {
                if (!gameObjects[i].Update(dt))
                {
                    Stage01mapobj e = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = e;
                }
                else
                    i++;
            }

            // Drops the pieces past the cap if targetObjectCount was lowered.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Adds one piece if below the cap, otherwise the piece is dropped silently. S becomes its
        /// scale, it gets lifetime 1000 and opaque grey 0.6, and R and RS are in degrees.
        /// </summary>
        public void set_obj(Vector3 P,float S, Vector4 R, Vector3 RS)
        {
            Vector4 col = new Vector4(0.6f, 0.6f, 0.6f, 1);
            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 move_vec = Vector3.Zero;
                    gameObjects[gameObjectCount++].set_obj(P, 1000f,S,0f, move_vec, R,RS ,col);
                }
            }
        }
       
        

        /// <summary>
        /// With no live pieces, nothing is drawn here, including the map base and the effect
        /// layers.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            if (all_e.get_render_flg())
            {
                // The pieces go into All_effect's render target cleared to dark grey; then come
                // the background at 80% brightness, the map base, that target drawn as a sprite,
                // and finally the ef2 and ef layers.
                Vector4 back_color = new Vector4(0.25f, 0.25f, 0.25f, 0);
                all_e.render.being();
                all_e.render.clear(back_color);
                DrawGameObjects();
                all_e.render.end();
                all_e.render.clear(back_color);

                sprite.Begin();
                sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(0.8f, 0.8f, 0.8f, 1)));
                sprite.End();

                map_base.draw_EX();

                all_e.render.draw_sprite(0, Vector4.One);

                ef2.DrawGameObjects();
                ef.DrawGameObjects();
            }
            else
            {
                DrawGameObjects();
            }
        }
        /// <summary>
        /// Sets standard alpha blending with depth testing, then draws with technique 2, instance
        /// scale 1.5 and unchanged alpha.
        /// </summary>
        private void DrawGameObjects()
        {

            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            GraphicsDevice.RenderState.DepthBufferEnable = true;

            DrawGameObjectsWithShaderInstancing(2,1.5f,1);
        }

        /// <summary>
        /// Every part receives the current wave uniforms. Parts with zero emissive color are
        /// skipped only when tec_num is 1. Pieces are drawn in batches of at most MaxInstances; for
        /// example, 110 pieces with MaxInstances 50 give batches of 50, 50 and 10.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(int tec_num , float scl,float alf)
        {
            //描画を一気にやるよ
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect e = part.Effect;
                Vector3 emi = e.Parameters["EmissiveColor"].GetValueVector3();

                e.Parameters["timer_2"].SetValue(MathHelper.ToRadians(wave_timer));
                e.Parameters["wave_pow"].SetValue(wave_pow);
                e.Parameters["wave_hz"].SetValue(wave_hz);

                if ((emi.Length() != 0)||(tec_num != 1))
                {
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    part.Begin_tec(view, projection, eye_pos,tec_num);

                    for (int i = 0; i < gameObjectCount; )
                    {
                        int cnt = Math.Min(gameObjectCount - i, part.MaxInstances);
                        for (int j = 0; j < cnt; i++, j++)
                        {
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            // W carries the scale multiplied by scl, because the shader receives
                            // position and scale in one Vector4.
                            instanceParam0[j].W = gameObjects[i].Scale * scl;

                            instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[i].Rotation;

                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;
                            // Alpha is scaled by alf, so each call can fade the whole batch.
                            instanceParam2[j].W = gameObjects[i].color.W * alf;

                        }
                        e.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        e.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        e.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // The arrays change between draws inside the same Begin_tec/End_tec pair,
                        // so the changes are committed before each part.Draw.
                        e.CommitChanges();
                        // Only the first cnt entries are drawn; entries left over from a larger
                        // earlier batch are ignored.
                        part.Draw(cnt);
                    }

                    part.End_tec(tec_num);
                }
            }
        }
    }
}
