/*
 * Keeps a pool of enemy shots and moves, damages and draws them. set_obj adds a shot at the end of
 * the live range, and UpdateGameObjects moves, spins and ages each live shot every frame. Shots
 * that end are swapped out, so live shots stay packed in indices 0 to gameObjectCount-1.
 * hit_check_damage_sord and the get/set methods read or change that live range. Drawing makes two
 * instanced passes per model part. LoadContent must run before set_obj because it allocates the
 * gameObjects array.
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
using InstancePipeline.ExtensionMethods;

namespace jalvaNex{
    class ARENA_E3_SHOT02_SHOT : Shot_base_enemy{
        /// <summary>
        /// Live shots are capped at this count, while the array holds MAX slots.
        /// </summary>
        public const int InitialGameObjectCount=50;
        protected const int MAX=60;
        
        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// These start at 50 entries and grow to a model part's MaxInstances when drawing needs
        /// more.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        ObjectInstanceVertex[] objectInstances=new ObjectInstanceVertex[MAX];

        private EYE_STATE eye;
        private Game this_game;
        private enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Goes up each update and wraps back to 0 once it passes 100.
        /// </summary>
        private int ef_timer=0;
        private enemy_02_shot_01_effect effect;

        public ARENA_E3_SHOT02_SHOT(Game game, EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game){
            this_game=game;
            this.eye=E;
            this.all_e=AL;
            this.rnd=new Random(Random_Seed);

            // The companion effect gets the same seed and is registered as a game component, so
            // the game updates and draws it; Dispose disposes it along with this object.
            effect=new enemy_02_shot_01_effect(game,E,AL,Random_Seed);
            game.Components.Add(effect);
            this.DrawOrder=65;
        }
        protected override void Dispose(bool disposing) {
            effect.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent() {
            mod=this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel=this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            // Every draw goes through the shader-instancing path with three per-instance parameter
            // arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing,null);

            InitializeGameObjects();
        }
        private void InitializeGameObjects(){
            gameObjects=new enemy_02_shot_01_obj[MAX];
            gameObjectCount=0;
        }
        /// <summary>
        /// Both loops run exactly once (M and V are 1), so each call adds at most one shot and does
        /// nothing once the pool holds targetObjectCount shots.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 r,float d,float s){
            float M=1f;
	        for(float i=0;i<M;i++){
                if(gameObjectCount < targetObjectCount){
                    // The velocity is (0, 0.02*s, 0), rotated later by move_roll.Z in
                    // UpdateGameObjects; for example, s = 50 gives 1 unit per frame.
                    var rv= new Vector3(0,0.02f,0);
                    // Random.Next excludes its upper bound, so Y gets a whole-degree offset from
                    // -180 to 179; RR's Y ranges from -10 to 10 inclusive.
                    var R=new Vector4(r.X,r.Y+rnd.Next(-180,180),r.Z,0);
                    var RR=new Vector3(0,rnd.Next(-10,10+1),0);

                    float V=1;
	                for(float j=0;j<V;j++){
                        if(gameObjectCount < targetObjectCount){
                            gameObjects[gameObjectCount++].set_obj(P,30,0.5f,0,
                                rv*s,R,RR,new Vector4(1.5f,0.40f,0.20f,1));
		                    gameObjects[gameObjectCount-1].set_HP(300f);
                            float dam=0.10f;
                            gameObjects[gameObjectCount-1].set_damage(dam);

                            // The hit size is based on the shot's current Scale: X is Scale*2.5
                            // and Y is half of X, so a scale of 4 gives (10, 5).
                            float sc=gameObjects[gameObjectCount-1].Scale;
		                    sc *= 2.5f;
		                    gameObjects[gameObjectCount-1].set_hit_size(
                                new Vector4(sc,sc*0.5f,R.Z,50150.5f));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// i only advances when a shot survives; a removed slot is refilled with the last live
        /// shot, so the same index is checked again.
        /// </summary>
        protected override void UpdateGameObjects(float dt){
            ef_timer++;
            if(ef_timer>100){
                ef_timer=0;
            }
            int i=0;
            while(i < gameObjectCount){
                // A false return from Update ends the shot here.
                if(gameObjects[i].Update(5,eye)){
                    Vector3 v=gameObjects[i].Velocity;
				    // Each frame the stored velocity is rotated about Z by move_roll.Z before it
				    // is added, so the heading follows move_roll rather than the raw velocity.
				    v=Vector3.Transform(v,Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
				    gameObjects[i].Position +=v;

				    gameObjects[i].RotateAxis.X=FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
				    gameObjects[i].RotateAxis.Y=FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
				    // Z is set from move_roll, not accumulated like X and Y, so the model faces
				    // its direction of travel.
				    gameObjects[i].RotateAxis.Z=FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    // sord_vector is a 150-unit segment from Position along the rotated +Y axis;
                    // hit_check_damage_sord tests against it.
                    gameObjects[i].hit_size.Z=gameObjects[i].RotateAxis.Z;
                    var V=new Vector3(0,150,0);
				    V=Vector3.Transform(V,Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
				    gameObjects[i].sord_vector=V;

				    // Scale grows by 1 each frame up to 15.
				    if(gameObjects[i].Scale<15){
					    gameObjects[i].Scale++;
				    }
				    // LifeTime counts down, so sparks are emitted on even frames during the first
				    // 15% of a shot's life.
				    if(gameObjects[i].LifeTime%2==0
					    && gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.85f){
					    float TN=5;
					    v.Normalize();
					    // Random offset of 0 or 1 unit, rotated to a random angle, to jitter the
					    // whole row of sparks.
					    var P=new Vector3(0,rnd.Next(2),0);
                        P=Vector3.Transform(P,Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180,180))));
					    for(float M=0;M<TN;M++){
						    // Five sparks are spread along the direction of travel, the Mth at
						    // (M+1) times 8 to 12 units.
						    var pv=v*(10+rnd.Next(-2,3))*(M+1);
						    pv+=P;
                            // Farther sparks are smaller: a distance of 20 gives 0.5, and a
                            // distance of 8 would give 1.25, which is the cap.
                            float li=10/pv.Length();
						    if(li>1.25f){
							    li=1.25f;
						    }

						    // A random tilt from -22.5 to just under 22.5 degrees, added to the
						    // shot's heading.
						    float rp=((float)rnd.NextDouble()-0.5f)*90/2;
						    float scl=(2.0f+((float)rnd.NextDouble() * 2))*li;

                            all_e.light_01.set_obj(
							    gameObjects[i].Position+pv,
							    1,new Vector3(0,0.35f,0),
							    new Vector3(0,0,rp+MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
							    Vector3.Zero,
							    scl,-scl*0.08f,new Vector4(1,0.10f,0.25f,0.2f));
					    }
				    }
				    gameObjects[i].LifeTime--;
                    i++;
			    }else{
				    // Only shots that leave with HP below zero call set_bom.
				    if(gameObjects[i].HP<0){
					    set_bom(i,0,Vector3.Zero);
				    }
                    void_obj(i);
                }
	        }
	        // Clamps the live count if targetObjectCount has dropped below it.
	        if(targetObjectCount < gameObjectCount){
		        gameObjectCount =targetObjectCount;
	        }
        }
        /// <summary>
        /// Swaps the removed shot with the last live one and shrinks the count, which keeps the
        /// live range packed but does not keep its order.
        /// </summary>
        private void void_obj(int i){
            var gObj=gameObjects[i];
            gameObjects[i]=gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount]=gObj;
        }
        private void set_bom(int i,int ht,Vector3 TP){
        }	
        /// <summary>
        /// Projects P onto each shot's segment with t = dot(wp,kp)/dot(wp,wp); for example, wp =
        /// (0,150,0) and P 75 units above the shot give t = 0.5. Only shots in their first 20% of
        /// life can hit. Damage from every shot that hits is added up.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P,Vector4 H,float D){
	        float dam=0;
	        for(int i=0;i<gameObjectCount;i++){
		        if(gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.8f ){
                    var wp=gameObjects[i].sord_vector;
                    var kp=P - gameObjects[i].Position;
			        float t=((wp.X*kp.X)+(wp.Y*kp.Y)+(wp.Z*kp.Z))/((wp.X*wp.X)+(wp.Y*wp.Y)+(wp.Z*wp.Z));
			        // A t strictly between 0 and 1 means the projection falls inside the segment.
			        if(t > 0 && t < 1){
                        Vector3 hit_p;
				        hit_p.X=t*wp.X;hit_p.Y=t*wp.Y;hit_p.Z=t*wp.Z;
				        // P hits when its squared distance from the segment is under H.X squared
				        // plus (Scale/2) squared.
				        if((kp-hit_p).LengthSquared() < H.X*H.X + gameObjects[i].Scale*gameObjects[i].Scale*0.25f){
					        dam+=gameObjects[i].damage;
					        			
					        float HT=H.W;
					        float ht=all_e.get_hit_type(0,HT);
					        var st=Vector3.Zero;
					        st=P-(gameObjects[i].Position+wp*t);
					        st=Vector3.Zero;
					        // Hit type 1, taken from H.W, draws a spark twice as large.
					        if(ht==1){
						        float TN=1;
						        float rp=((float)rnd.NextDouble()-0.5f)*90/2;
						        for(float M=0;M<TN;M++){
							        float S=2.0f+((float)rnd.NextDouble() * 2);
                                    all_e.light_01.set_obj(
								        gameObjects[i].Position+wp*t+st, 1,
								        new Vector3(0,0.35f,0),
								        new Vector3(0,0,rp+MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
								        Vector3.Zero,S*2,-S*2 * 0.08f,new Vector4(1,0.4f,0.15f,0.2f));
						        }
					        }else{
						        float TN=1;
						        float rp=((float)rnd.NextDouble()-0.5f)*90/2;
						        for(float M=0;M<TN;M++){
							        float S=2.0f+((float)rnd.NextDouble() * 2);
                                    all_e.light_01.set_obj(
								        gameObjects[i].Position+wp*t, 1,
								        new Vector3(0,0.35f,0),
								        new Vector3(0,0,rp+MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
								        Vector3.Zero,S,-S * 0.08f,new Vector4(1,0.4f,0.15f,0.2f));
						        }
					        }
				        }
			        }
		        }
	        }
	        if(dam>0){
		        return dam;
	        }
	        return 0;
        }
        /// <summary>
        /// The returned count is the end of the live index range used by the getters below.
        /// </summary>
        public int get_max(){
	        return gameObjectCount;
        }
        public Vector3 get_pos(int i){
	        var B=Vector3.Zero;
	        if(i<=gameObjectCount){
		        B=gameObjects[i].Position;
	        }
	        return B;
        }
        public Vector4 get_hit_size(int i){
	        if(i<=gameObjectCount){
		        return gameObjects[i].get_hit_size();
	        }
	        return Vector4.Zero;
        }
        public float get_damage(int i){
	        if(i<=gameObjectCount){
                return gameObjects[i].get_damage();
            }
	        return 0;
        }
        public void set_damage(int i,float D){
	        if(i<=gameObjectCount){
		        // Lowers HP; a shot that is later removed with HP below zero triggers set_bom.
		        gameObjects[i].add_HP(-D);
	        }
        }
        public override void Draw(GameTime gameTime){
            if(gameObjectCount < 1){
                return;
            }

            DrawGameObjects();
        }
        private void DrawGameObjects(){
            // The first pass draws small and faint with technique 0. The second pass draws
            // additively (DestinationBlend One) at 3x scale with full alpha. The blend mode is
            // then reset to InverseSourceAlpha.
            DrawGameObjectsWithShaderInstancing(0.6f,0,0.4f);
            GraphicsDevice.RenderState.DestinationBlend=Blend.One;
            DrawGameObjectsWithShaderInstancing(3.0f,1,1.0f);
            GraphicsDevice.RenderState.DestinationBlend=Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf){
            foreach(InstancedModelPart M in instancedModel.ModelParts){
                // Grows the arrays so a full batch of MaxInstances fits.
                if(instanceParam0.Length<M.MaxInstances){
                    instanceParam0=new Vector4[M.MaxInstances];
                    instanceParam1=new Vector4[M.MaxInstances];
                    instanceParam2=new Vector4[M.MaxInstances];
                }
                var effect=M.Effect;
                
                M.Begin_tec(eye.get_view(), eye.get_projection(),eye.get_eye_pos(),tec);

                int G=0;
                while(G<gameObjectCount){
                    // Shots go out in batches of at most MaxInstances; for example, 50 live shots
                    // with a limit of 20 are drawn as 20, 20 and 10.
                    int I=Math.Min(gameObjectCount-G, M.MaxInstances);
                    for(int i=0;i<I;i++){
                        instanceParam0[i].X=gameObjects[G].Position.X;
                        instanceParam0[i].Y=gameObjects[G].Position.Y;
                        instanceParam0[i].Z=gameObjects[G].Position.Z;
                        instanceParam0[i].W=gameObjects[G].Scale*scl;
                        instanceParam1[i].X=gameObjects[G].RotateAxis.X;
                        instanceParam1[i].Y=gameObjects[G].RotateAxis.Y;
                        instanceParam1[i].Z=gameObjects[G].RotateAxis.Z;
                        instanceParam1[i].W=gameObjects[G].Rotation;

                        instanceParam2[i].X=gameObjects[G].color.X;
                        instanceParam2[i].Y=gameObjects[G].color.Y;
                        instanceParam2[i].Z=gameObjects[G].color.Z;
                        // Alpha fades with remaining life; half of LifeTime_def left with alf 0.4
                        // gives 0.2 times the colour's alpha.
                        instanceParam2[i].W=gameObjects[G].color.W 
                            * gameObjects[G].LifeTime/gameObjects[G].LifeTime_def
                            *alf;

                        G++;
                    }
                    
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Parameters are set after Begin_tec, so they are committed before each
                    // batch's draw call.
                    effect.CommitChanges();
                    
                    M.Draw(I);
                }
                M.End_tec(tec);
            }
        }
        public virtual float hit_check(Vector3 P,Vector4 H){
            return 0;
        }
    }
}
