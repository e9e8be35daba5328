/*
 * Pools up to 500 enemy shots. It moves them, tests them against hits, draws them with shader
 * instancing, and spawns explosions, items, score and debris when a shot is destroyed. set_obj
 * places new shots, UpdateGameObjects advances them and swap-removes finished ones,
 * hit_check_damage sums the damage of shots overlapping a circle and may remove them, and Draw
 * renders the live set in two blended passes. The shot array exists only after LoadContent, so
 * set_obj and the hit queries must come after it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    #nullable disable
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using InstancePipeline;
	
	
	// Manages instanced drawing of simple objects.
	internal class enemy_01_shot_01 : Shot_base_enemy
	{
		public enemy_01_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new System.Random(Random_Seed);



			// The debris effect is its own game component, so it updates and draws separately;
			// Dispose releases it together with this component.
			chip=new Chip_effect_01(game,E,Random_Seed);
            game.Components.Add(chip);

			this.DrawOrder = 70;
		}

		protected override void Dispose(bool disposing)
		{			
			chip.Dispose();

			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e01s/enemy_01_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e01s/enemy_01_shot_in");

			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			InitializeGameObjects();
		}

		public const int InitialGameObjectCount = 500;
		protected const int MAX = 510;

		private EYE_STATE eye;
		private Game this_game;

		private enemy_01_shot_01_obj[] gameObjects;


        private int gameObjectCount;
		private int targetObjectCount = InitialGameObjectCount;

		private System.Random rnd;

		private Model mod;
		private InstancedModel instancedModel;

		/// <summary>
		/// Upload buffers for the three per-instance vectors, grown to MaxInstances when a model
		/// part allows more than 50.
		/// </summary>
		private Vector4[] instanceParam0 = new Vector4[50];
		private Vector4[] instanceParam1 = new Vector4[50];
		private Vector4[] instanceParam2 = new Vector4[50];


		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


		private int ef_timer;

		private Chip_effect_01 chip;

		private void InitializeGameObjects()
		{
			gameObjects = new enemy_01_shot_01_obj[MAX];
			
			gameObjectCount = 0;
		}



		public void set_obj(Vector3 P, Vector3 r,float siz)
		{
			// Shots are placed on the Z = 0 plane.
			P.Z = 0;


			float n = 1;

			// Both loops run once, so each call adds at most one shot.
			for (float i = 0; i < n; i++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					Vector3 V = new Vector3(0,0.4f,0);

					Vector4 R = new Vector4(r.X, r.Y,r.Z,0);
	                
					// Spin about Z lies in [-5, 5) after scaling by 10.
					Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble()-0.5f);
					RV*= 10;

					for (float a = 0; a < 1; a++)
					{
						if (gameObjectCount < targetObjectCount)
						{
							// Worked values for siz 2 and difficulty 1: scale 3, HP 60, damage 3 +
							// 2 + 1 = 6, hit-size X 0.5 + 0.5 = 1.0. The velocity is (0, 0.4, 0)
							// and the lifetime argument is 600.
							gameObjects[gameObjectCount++].set_obj(P,600,1+siz, 0,V, R, RV, new Vector4(1,0.5f,0,1));

							float hp = 30 * siz;
							gameObjects[gameObjectCount - 1].set_HP(hp);

							float dm = (3 + 1 * siz + all_e.get_dif() * 1.0f);
							gameObjects[gameObjectCount - 1].set_damage(dm);

							gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f+siz*0.25f,0,0,50350.1f));
							
						}
					}
				}
			}
		}

		protected override void UpdateGameObjects(float dt)
		{
			// ef_timer cycles through 0 to 100.
			ef_timer++;
			if (ef_timer > 100)
			{
				ef_timer = 0;
			}

			int i = 0;
			while (i < gameObjectCount)
			{
				
				if (gameObjects[i].Update(1f,eye))
				{
					i++;
				}
		        else
		        {

					// Only shots whose HP is below zero explode, drop an item, add 20 score and
					// scatter three chips. Shots that end for other reasons are just removed, and
					// HP of exactly zero counts as not destroyed.
					if (gameObjects[i].HP < 0)
					{
						set_bom(i, 0, Vector3.Zero);
						all_e.item.set_obj(gameObjects[i].Position, 3, gameObjects[i].color*1.25f, 0.7f * gameObjects[i].Scale, 0.6f, 120.0f);

						all_e.add_score(20);

						all_e.se.play_se_bom(4);
						
						for (int aa = 0; aa < 3; aa++)
						{

							// The chip heading mk is spread over [90, 270) around 180.
							float mk=180+(((float)(rnd.NextDouble())-0.5f)*180);
							chip.set_obj(gameObjects[i].Position, 1, 20+rnd.Next(0,20), 2+(float)rnd.NextDouble(), -0.05f,
							new Vector3(0 , 0.25f + (float)rnd.NextDouble()*0.4f, 0),
							new Vector4(0, 0, mk,0),
							new Vector4(1,0.4f,0,1));
						}
					}
					// Swap removal puts the last live shot into slot i, which the loop checks next
					// without advancing i.
					void_obj(i);
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}


		void void_obj(int i)
		{
			// The order of live shots is not kept; removed shots sit just past gameObjectCount.
			enemy_01_shot_01_obj tmp = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];


			gameObjects[gameObjectCount] = tmp;
		}

		void set_bom(int i, int ht, Vector3 TP)
		{
			// The explosion uses the shot's color at half alpha.
			Vector4 A = gameObjects[i].color;

			A.W = 0.5f;

			// ht 0 and 1 use bom_ef with 1 or 2 as its third argument. ht 999 uses bom_ef_2 at the
			// midpoint between the shot and TP: a shot at (0,0,0) with TP (4,2,0) gives (2,1,0).
			// Any other ht spawns nothing.
			if (ht == 0)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, A);				
			}
			if (ht == 1)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, A);
			}

			if (ht == 999)
			{
				Vector3 VB = TP - gameObjects[i].Position;

				VB = VB * 0.5f + gameObjects[i].Position;

				all_e.bom_ef_2.set_obj_2(VB, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f,-0.02f, A);
			}
		}


		public float hit_check_damage(Vector3 P,Vector4 H,float D)
		{
			if (gameObjectCount == 0)
			{
				return 0;
			}

			float damage = 0;
			for (int i = 0; i < gameObjectCount; i++)
			{				

				// Overlap uses only X and Y: the squared planar distance is compared against
				// get_hit_range() plus the square of H.X.
				Vector3 to = gameObjects[i].Position - P;

				Vector2 To = new Vector2(to.X, to.Y);

				if (To.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
				{
					damage += gameObjects[i].get_damage();

					// If H.W is not 999, the shot takes D damage, explodes and is removed at once,
					// and i steps back to test the shot swapped into slot i. Because the shot is
					// removed here, UpdateGameObjects never sees its HP, so no score, item or
					// chips follow. An H.W below 100 also shakes the camera.
					if (H.W != 999)
					{
						set_bom(i, 1, P);
						gameObjects[i].HP-=  D;
						void_obj(i);
						i--;

						if (H.W < 100)
						{
							eye.set_shake((0.5f), 0.8f);
						}
					}
					else
					{
						// With H.W 999 the shot stays alive; only the midpoint effect appears, and
						// its damage still counts toward the total.
						set_bom(i, 999,P);
					}
				}
			}	

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
			// A total of zero or less returns 0.
			if (damage > 0)
			{
				return damage;
			}
			return 0;
		}

		/// <summary>
		/// Returns the live shot count, which is the index bound for get_pos, get_hit_size,
		/// get_damage and set_damage.
		/// </summary>
		public int get_max()
		{
			return gameObjectCount;
		}

		public Vector3 get_pos(int i)
		{
			Vector3 re=Vector3.Zero;
			if (i <= gameObjectCount)
			{
				re = gameObjects[i].Position;
			}
			return re;
		}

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
		/// <summary>
		/// Lowers HP through add_HP. The explosion, item and score come later in UpdateGameObjects,
		/// and only if that shot's Update returns false with HP below zero.
		/// </summary>
		public void set_damage(int i,float D)
		{
			if (i <= gameObjectCount)
			{
				gameObjects[i].add_HP(-D);
			}
		}


		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1)
			{
				return;
			}

			DrawGameObjects();
		}




		private void DrawGameObjects()
		{
			// The first pass multiplies onto the frame (DestinationBlend SourceColor) at 60% size,
			// and the second adds at full size. The blend is then reset to InverseSourceAlpha.
			GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
			DrawGameObjectsWithShaderInstancing(0.6f);

			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1f);

			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}
		

	    private void DrawGameObjectsWithShaderInstancing(float scl)
		{
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());
				
				// Shots are sent in batches of at most MaxInstances. Params0 holds position and
				// scale, Params1 the rotation axis and angle, and Params2 the color.
				for (int i = 0; i < gameObjectCount; )
				{
					int num = Math.Min(gameObjectCount - i, part.MaxInstances);
					
					for (int j = 0; j < num; )
					{
						instanceParam0[j].X = gameObjects[i].Position.X;//P
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;
						instanceParam0[j].W = gameObjects[i].Scale*scl;//S

						instanceParam1[j].X = gameObjects[i].RotateAxis.X;
						instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
						instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[i].Rotation;//R
						
						instanceParam2[j].X = gameObjects[i].color.X;
						instanceParam2[j].Y = gameObjects[i].color.Y;
						instanceParam2[j].Z = gameObjects[i].color.Z;
						instanceParam2[j].W = gameObjects[i].color.W;

						j++;
						i++;
					}

					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					effect.CommitChanges();

					part.Draw(num);
				}

				part.End();
			}
		}

		/// <summary>
		/// Reports no damage here; subclasses may override it.
		/// </summary>
		public virtual float hit_check(Vector3 P, Vector4 H)
		{
			return 0;
		}
	}
}
