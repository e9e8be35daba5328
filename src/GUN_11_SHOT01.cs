/*
 * Manages a pool of shots. set_obj fires a shot with fixed speed, HP and damage and adds light and
 * trail effects for it, Update advances and removes shots, and hit_check_damage tests a target
 * against every live shot. A shot whose Update returns false with HP below zero bursts into chips
 * through an owned Chip_effect_01 component before its slot is swapped out. Removal reorders the
 * pool, so indices used with get_pos and the other accessors hold only until the next update.
 * LoadContent must run before set_obj, and drawing renders each shot twice with different blends.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;


using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;

namespace jalvaNex
{
    class GUN_11_SHOT01 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// This is the cap on live shots; MAX leaves ten spare array slots beyond it.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// Slots 0 to gameObjectCount - 1 are live; later slots keep removed shots for reuse.
        /// </summary>
        private jiki_shot_01_obj[] gameObjects;
        private int targetObjectCount = InitialGameObjectCount;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// This is a shared effect holder; set_obj spawns into its light_01 and bom_ef_2 members.
        /// </summary>
        private All_effect all_e;
        /// <summary>
        /// This component owns it: it is created in the constructor, registered with the game and
        /// disposed in Dispose.
        /// </summary>
        private Chip_effect_01 chip;

        private Vector3 jiki_pos = new Vector3(0, 0, 00);
        private float limit_timer;

        /// <summary>
        /// The chip effect receives the same seed. DrawOrder 65 draws shots before components with
        /// a higher DrawOrder.
        /// </summary>
        public GUN_11_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            // Adding it to Components lets the game update and draw the chip effect itself, while
            // this class only feeds it spawns.
            this_game.Components.Add(chip);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");

            instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Allocates MAX slots and empties the pool; set_obj cannot work before this runs,
            // because the array is null until then.
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Fires one shot at P. Only r.Z is used, as the shot's rotation about Z, while the
        /// velocity is always (0, 0.85, 0). When the pool is full, the call does nothing.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            // Every shot is placed on Z = 0 whatever Z the caller passes, so the Z check in
            // hit_check_damage measures a target's distance from that plane.
            P.Z = 0;

            if (gameObjectCount < targetObjectCount) {
                Vector3 v = new Vector3(0, 0.85f, 0);
                Vector4 ro = Vector4.Zero;
                ro.Z += r.Z;
                Vector3 ro_v = new Vector3(0,0,0);
                if (gameObjectCount < targetObjectCount) gameObjects[gameObjectCount++]
                    .set_obj(P, 600f, 1.5f, 0f, v, ro, ro_v, new Vector4(0.15f, 1.4f, 0.9f, 1f));
                // The new shot is at gameObjectCount - 1 here, and it gets 4 HP, 60 damage per hit
                // and hit size (1, 0, 0, 10).
                gameObjects[gameObjectCount-1].set_HP(4f);
                gameObjects[gameObjectCount - 1].set_damage(60f);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1, 0, 0, 10)); 
                    float m = 1;
                    // With m = 1 the loop runs once, so the angle 360 / m * i + s reduces to the
                    // random s, between 0 and 180.
                    float s = (float)rnd.NextDouble()*180f;
                    for (float i = 0; i < m; i++){
                        // (0.5 + [0, 6)) * 0.4 gives a scale from 0.2 up to 2.6. The second value
                        // passed is minus a tenth of it.
                        float scl = (0.5f + (float)rnd.NextDouble() * 6f)*0.4f;
                        all_e.light_01.set_obj(gameObjects[gameObjectCount-1].Position, 3f,
                            new Vector3(0, 0, 0), new Vector3(0, 0, 360 / m * i+s), Vector3.Zero, 
                            scl,-scl*0.1f,new Vector4(0.4f,0.4f,0.6f,0.4f));
                    }
                    // Adds one trailing particle at the shot's position with lifetime factor 0.3,
                    // scale 1.5 and speed factor -0.1.
                    all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position,1,0.3f,1.5f,-0.1f,
                        new Vector4(0.6f, 0.8f, 1f, 0.5f));
            }

        }
        public void set_jiki_pos(Vector3 P) { jiki_pos = P; }

        public override void Update(GameTime gameTime)
        {
            // UpdateGameObjects advances each shot by a fixed step of 1 per frame, whatever the
            // elapsed time.
            float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {
            // i advances only for survivors, because void_obj moves the last live shot into slot
            // i, and that shot must be tested next.
            for (int i = 0; i < gameObjectCount; )
            {
                if (!gameObjects[i].Update(1f, eye))
                {
                    // A shot that ends with HP below zero, such as after void_shot sets it to -1,
                    // bursts into chips; one ending at zero or above just disappears. set_bom must
                    // run before void_obj, because void_obj moves another shot into slot i.
                    if (gameObjects[i].HP<0)
                    {

                       set_bom(i);
                    }

                    void_obj(i);
                }
                else i++;
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Removes a shot in constant time: slot i takes the last live shot, and the removed one is
        /// parked just past the live range for reuse.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj gameObject = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = gameObject;
        }

        /// <summary>
        /// Spawns two chips at the shot in its colour with alpha 0.8. Each gets a rotation of 180
        /// plus or minus 60 (so 120 to 240), a second argument of 15 to 29, a scale of 1.5 to 2.5
        /// and an upward speed of 0.35 to 0.65.
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 col = gameObjects[i].color; col.W = 0.8f;
            for (int j = 0; j < 2; j++)
            {
                float ro = 180+((float)rnd.NextDouble()-0.5f)*120;
                chip.set_obj(gameObjects[i].Position, 1, 15+rnd.Next(0,15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3(0, 0.35f+(float)rnd.NextDouble() * 0.3f, 0), new Vector4(0,0,ro, 0), col);
            }

        }

        //当たり判定出力用
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // Returns the summed damage of every live shot that overlaps a target at P, using H.X
            // as the target's size, or 0 when nothing hits.
            if(gameObjectCount==0)return 0;
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                // The cheaper Z test runs first. Both tests compare a squared distance with
                // get_hit_range() plus H.X squared. Example: get_hit_range() 1 and H.X 2 give a
                // threshold of 5, so an XY offset of (2, 0), squared 4, counts as a hit.
                float Z_H = (P.Z - gameObjects[i].Position.Z);
                if (Z_H * Z_H > gameObjects[i].get_hit_range()+H.X*H.X ) continue;
                Vector3 a = gameObjects[i].Position - P;
                Vector2 A = new Vector2(a.X,a.Y);
                if (A.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // A hit spawns chips and lowers HP by 100 at once, but the shot stays in the
                    // pool until its Update returns false. Each hitting shot adds its own damage,
                    // so two 60-damage shots return 120.
                    set_bom(i);
                    gameObjects[i].add_HP(-100);
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
            if(damage>0)return damage;
            return 0;
        }
        /// <summary>
        /// Marks every live shot with HP -1 without removing it, so each bursts into chips once its
        /// Update returns false.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount;i++ )
            {
                gameObjects[i].HP = -1;
            }
        }

        //制限タイマー
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// This is the live shot count; valid indices for the accessors below run from 0 to this
        /// value minus one.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 ans = Vector3.Zero;
            // For i above the live count, the zero vector is returned instead of pool data.
            if (i <= gameObjectCount) ans = gameObjects[i].Position;
            return ans;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)  return gameObjects[i].get_damage();
            return 0;
        }
        /// <summary>
        /// Lowers the HP of shot i by D; the shot leaves the pool later, through UpdateGameObjects.
        /// </summary>
        public void set_damage(int i ,float D)
        {
            if (i <= gameObjectCount) gameObjects[i].add_HP(-D);
        }
        //--------------------

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            // The first pass draws at 0.6 scale with a SourceColor destination blend; the second
            // draws at full scale and adds onto the target with Blend.One.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            // Restores the InverseSourceAlpha destination blend so later components draw with
            // normal alpha blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }

        /// <summary>
        /// For each shot, three parameter rows go to the shader: position with Scale * scl,
        /// rotation axis with its angle, and the full colour. Shots are batched by MaxInstances, so
        /// 120 shots with a limit of 50 draw as 50, 50 and 20.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The three arrays grow together and never shrink.
                if (instanceParam0.Length < part.MaxInstances) {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int numInstances = Math.Min(gameObjectCount - i, part.MaxInstances);//配列とオブジェクト数の低い方

                    for (int j = 0; j < numInstances; j++, i++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
      // CommitChanges pushes the new arrays to the device before the draw, because the effect is
      // already active after part.Begin.
      effect.CommitChanges();
                    part.Draw(numInstances);
                }
                part.End();
            }
            
        }
        /// <summary>
        /// This version reports no hit for any input.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
