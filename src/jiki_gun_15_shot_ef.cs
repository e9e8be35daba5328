/*
 * Runs a small pool of the player's shots, at most 20 live in a 30-slot array. set_obj launches a
 * shot with a target taken from all_e.target. UpdateGameObjects slows each live shot and emits a
 * trail that fades with its remaining life. hit_check_damage tests a point against every shot as a
 * cylinder along Z. Dead shots are removed by swapping them with the last live slot, and a hit
 * classed as type 1 by all_e.get_hit_type spawns a blast with light streaks.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;
#endregion

namespace jalvaNex    {
    class jiki_gun_15_shot_ef : Microsoft.Xna.Framework.DrawableGameComponent    {
        private EYE_STATE eye ;
        private Microsoft.Xna.Framework.Game this_game;
        public const int InitialGameObjectCount = 20;
        protected const int MAX = 30;

        jiki_shot_03_obj[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;
        Model mod;

        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        All_effect all_e;
        jiki_shot_01_effect effect;
        Vector3 jiki_pos = new Vector3(0f, 0f, 0f);

        public jiki_gun_15_shot_ef(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game ){
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            // The trail component is added to the game separately and released by Dispose.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            DrawOrder = 65;
        }
        protected override void Dispose(bool disposing){
            effect.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent(){
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        void InitializeGameObjects(){
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 RR){
            // Shots are flattened onto Z = 0.
            P.Z = 0f;

            if (gameObjectCount < targetObjectCount){
                Vector3 V = new Vector3(0f, 2f, 0f);
                // Only the Z rotation from RR is kept for the shot's facing.
                Vector4 R = new Vector4(0f, 0f, RR.Z, 0f);
                Vector3 rr = Vector3.Zero;
                // Random spin around Y from -7.5 to 7.5.
                rr.Y = (((float)rnd.NextDouble() - 0.5f)) * 15f;
                if (gameObjectCount < targetObjectCount){
                    Vector4 CO = new Vector4(0f + 0f, 0.4f, 1.2f, 1f);
                    // rnd.Next(-10, 10) gives an integer from -10 to 9 because the upper bound is
                    // exclusive.
                    gameObjects[gameObjectCount++].set_obj(P, 8f, 2.8f, 0f, V, R, rr, CO, rnd.Next(-10, 10));
                    gameObjects[gameObjectCount - 1].set_HP(50f);
                    gameObjects[gameObjectCount - 1].set_damage(100f); 
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f,0f,0f,10f));
                    // The shot locks onto the ID the shared target tracker reports at launch,
                    // along with that target's position at that moment.
                    int id = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(id,all_e.target.get_pos( id));
                }
            }
        }
        public void set_jiki_pos(Vector3 P){
            jiki_pos = P;
        }
        public override void Update(GameTime gameTime){
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);
        }
        void UpdateGameObjects(float dt) {

            for (int i = 0; i < gameObjectCount; ){
                // Update returns false once the shot should leave the pool.
                if (gameObjects[i].Update(1.1f, eye))
                {
                    // s is the fraction of life left, so the trail size 5·s² falls off quickly:
                    // 1.25 at half life.
                    float s = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    // Forward speed decays 5 percent per frame, so a speed of 2 drops to about 1.2
                    // after 10 frames.
                    gameObjects[i].Velocity.Y *= 0.95f;
                    effect.set_obj(20f, gameObjects[i].Position, 5f * s * s, 0.2f,new Vector4(0.6f,0.5f,0.4f,1f));
                    i++;
                }
                else {
                    // i is not advanced because the former last live shot now sits in slot i and
                    // still needs its update.
                    void_obj(i); 
                }
            }
            if (targetObjectCount < gameObjectCount)  {
                gameObjectCount = targetObjectCount;
            }
        }

        void void_obj(int i){
            jiki_shot_03_obj sw;

            sw = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = sw;
        }
        /// <summary>
        /// Type 0 is the full blast: two explosion effects plus num light streaks spaced evenly
        /// around the circle from a random start angle below 180 degrees. Each streak has a speed
        /// from 7.5 to 11.25 and a negative term of 5 percent of it. Any other type spawns a
        /// smaller blast.
        /// </summary>
        void set_bom(int i,int type){
            if (type == 0) {
                Vector4 C;
                C = gameObjects[i].color;
                C.W = 1f;
                all_e.bom_ef.set_obj_3(gameObjects[i].Position, 4,  1.1f, 3f, 1.8f, C);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60f, 8f, -0.2f,C);
                int num = 2;
                float ras = (float)rnd.NextDouble() * 180f;
                for (float k = 0f; k < num; k++){
                    float sp = (3f + ((float)rnd.NextDouble() * 1.5f)) * 2.5f;
                    all_e.light_01.set_obj( gameObjects[i].Position, 15f,new Vector3(0f,0.35f,0f),
                        new Vector3(0f,0f,((360f/num) *k) + ras),Vector3.Zero ,sp,-sp*0.05f, C);

                }
            }
            else { 
                Vector4 C;
                C = gameObjects[i].color;
                C.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, C);
            }
        }
        /// <summary>
        /// Returns the summed damage of every shot within reach of P and subtracts D from the HP of
        /// each one.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D){
            float da = 0f;
            if (gameObjectCount == 0){
                return 0f;
            }
            for (int i = 0; i < gameObjectCount; i++){
                // The depth gap is tested against the same squared reach as the planar distance,
                // so the hit volume is a cylinder along Z rather than a sphere. If get_hit_range()
                // returned 6.25 and H.X were 1, a planar gap of 2.5 (6.25) would hit and 3 (9)
                // would miss.
                float h = P.Z - gameObjects[i].Position.Z;
                if (!(h * h > gameObjects[i].get_hit_range() + H.X * H.X))
                {
                    Vector3 p = gameObjects[i].Position - P;
                    Vector2 p2 = new Vector2(p.X, p.Y);
                    if (p2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        // Only hit type 1 triggers the blast; damage applies to every type.
                        float hit_type = all_e.get_hit_type( 0, H.W);
                        if (hit_type == 1f){
                            set_bom(i,0);
                        }
                        da += gameObjects[i].get_damage();
                        gameObjects[i].add_HP(-D);
                    }
                }
            }
            // Same trim as in UpdateGameObjects, for a lowered targetObjectCount.
            if (targetObjectCount < gameObjectCount)  {
                gameObjectCount = targetObjectCount;
            }

            if (da > 0f) {
                return da;
            }
            return 0f;

        }


        public int get_max(){
            return gameObjectCount;
        }
        public Vector3 get_pos(int i){
            Vector3 V = Vector3.Zero;
            if (i <= gameObjectCount){
                V = gameObjects[i].Position;
            }
            return V;
        }
        public Vector4 get_hit_size(int i){
            if (i <= gameObjectCount){
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        public float get_damage(int i){
            if (i <= gameObjectCount){
                return gameObjects[i].get_damage();
            }
            return 0f;
        }
        public void set_damage(int i, float D){
            if (i <= gameObjectCount){
                gameObjects[i].add_HP(-D);
            }
        }
        public override void Draw(GameTime gameTime){
        }
        void DrawGameObjects(){
            DrawGameObjectsWithShaderInstancing(1f);
        }
        /// <summary>
        /// Batches at most MaxInstances shots per draw call, packing position and scale, rotation,
        /// and a fixed white colour into the three parameter arrays.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl){

            foreach (InstancedModelPart part in instancedModel.ModelParts){
                // Resize the instance arrays if this model part has more instances than we can currently fit.
                if (instanceParam0.Length < part.MaxInstances){
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Draw the mesh multiple times to fit all of the instances into the graphics card's register space.
                for (int index = 0, instanceBufferSize; index < gameObjectCount; ){
                    instanceBufferSize = Math.Min(gameObjectCount - index, part.MaxInstances);

                    for (int i = 0; i < instanceBufferSize; i += 1){

                        instanceParam0[i].X = gameObjects[index + 0].Position.X;
                        instanceParam0[i].Y = gameObjects[index + 0].Position.Y;
                        instanceParam0[i].Z = gameObjects[index + 0].Position.Z;
                        instanceParam0[i].W = gameObjects[index + 0].Scale * scl;

                        instanceParam1[i].X = gameObjects[index + 0].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[index + 0].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[index + 0].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[index + 0].Rotation;

                        instanceParam2[i].X = 1f;
                        instanceParam2[i].Y = 1f;
                        instanceParam2[i].Z = 1f;
                        instanceParam2[i].W = 1f;

                        index += 1;
                    }


                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(instanceBufferSize);
                }

                part.End();
            }
        }


		public virtual float hit_check(Vector3 P, Vector4 H){
            return 0f;
        }
    }
}
