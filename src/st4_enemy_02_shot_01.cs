/*
 * Manages a pool of up to 1000 enemy shots, where the factor d sets each shot's size, toughness
 * and damage. set_obj adds one shot and set_obj_2 adds a fan. UpdateGameObjects raises forward
 * speed, damps sideways drift and retires finished shots; destroyed ones drop items, score and
 * debris chips. hit_check_damage tests a circle against every shot and, depending on H.W, removes
 * the shot at once or only damages it. Live shots sit below gameObjectCount and are removed by
 * swapping with the last, and LoadContent must run first because it allocates the pool.
 */
namespace jalvaNex
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Xml.Serialization;
	
	internal class st4_enemy_02_shot_01 : Shot_base_enemy
	{
		/// <summary>
		/// Cap on live shots, while the arrays hold MAX slots, which leaves headroom above this
		/// cap.
		/// </summary>
		public const int InitialGameObjectCount = 1000;
		protected const int MAX = 1010;
		private EYE_STATE eye;
		private Microsoft.Xna.Framework.Game this_game;
		private enemy_01_shot_01_obj[] gameObjects;
		private int gameObjectCount;
		private int targetObjectCount = InitialGameObjectCount;
		private System.Random rnd;
		private Microsoft.Xna.Framework.Graphics.Model mod;
		private InstancePipeline.InstancedModel instancedModel;
		private Microsoft.Xna.Framework.Vector4[] instanceParam0 = new Microsoft.Xna.Framework.Vector4[50];
		private Microsoft.Xna.Framework.Vector4[] instanceParam1 = new Microsoft.Xna.Framework.Vector4[50];
		private Microsoft.Xna.Framework.Vector4[] instanceParam2 = new Microsoft.Xna.Framework.Vector4[50];
		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
		private int ef_timer;
		/// <summary>
		/// Debris emitter registered as its own game component. It receives two chips per destroyed
		/// shot and is disposed with this component.
		/// </summary>
		private Chip_effect_01 chip;
		
		public st4_enemy_02_shot_01(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);
			chip = new Chip_effect_01(game, E, Random_Seed);
			game.Components.Add(chip);
			DrawOrder = 70;
		}
		
		protected override void Dispose(bool disposing)
		{
			chip.Dispose();
			base.Dispose(disposing);
		}
		
		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST4/e02s/enemy_02_shot");
			instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/ENEMY/ST4/e02s/enemy_02_shot_in");
			instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
			InitializeGameObjects();
		}
		
		private void InitializeGameObjects()
		{
			gameObjects = new enemy_01_shot_01_obj[MAX];
			gameObjectCount = 0;
		}
		
		/// <summary>
		/// Adds one shot; a larger d makes it slower, bigger, tougher and stronger. For d = 2, s =
		/// 1 and dif = 1: speed is 0.01 + 0.08 / 2 = 0.05, the scale argument is 1 + 3.2 = 4.2, HP
		/// is 350 * 8 = 2800, damage is 3 + 6 + 1 = 10, and the hit size X is 0.5 + 2 = 2.5.
		/// </summary>
		public void set_obj(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector3 r, float d, float s, Microsoft.Xna.Framework.Vector4 COL)
		{
			P.Z = 0f;
			for (float shot = 0f; shot < 1f; shot++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					Vector3 velocity = new Vector3(0f, 0.01f + 0.08f * s / d, 0f);
					Vector4 rotate = new Vector4(r.X, r.Y, r.Z, 0f);
					Vector3 spin = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
					spin *= 10f;
					for (float n = 0f; n < 1f; n++)
					{
						if (gameObjectCount < targetObjectCount)
						{
							int index = gameObjectCount;
							gameObjectCount++;
							gameObjects[index].set_obj(P, 600f, 1f + d * d * 0.8f, 0f, velocity, rotate, spin, COL);
							float hp = 350f * d * d * d;
							gameObjects[index].set_HP(hp);
							float power = 3f + 3f * d + all_e.get_dif() * 1f;
							gameObjects[index].set_damage(power);
							// The fraction added to the W value is d squared over ten, capped at
							// 0.9. For example, d = 2 adds 0.4, and any d of 3 or more adds 0.9.
							float extra = d * d * 0.1f;
							if (extra > 0.9f)
							{
								extra = 0.9f;
							}
							gameObjects[index].set_hit_size(new Vector4(0.5f + d * d * 0.5f, 0f, 0f, 50250f + extra));
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Fires a fan for n from -i_max to i_max in steps of one, so i_max = 2 gives five shots.
		/// Sideways speed is 0.04n and forward speed is s minus 0.08|n|, so outer shots spread
		/// wider and start slower; with s = 0.5 the outermost pair gets (±0.08, 0.34). Shots stop
		/// being added once the pool is full.
		/// </summary>
		public void set_obj_2(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector3 r, float d, float s, Microsoft.Xna.Framework.Vector4 COL, float i_max)
		{
			P.Z = 0f;
			for (float n = -i_max; n < i_max + 1f; n++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					float distance = Math.Abs(n);
					Vector3 velocity = new Vector3(n * 0.04f, s - distance * 0.08f, 0f);
					Vector4 rotate = new Vector4(r.X, r.Y, r.Z, 0f);
					Vector3 spin = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
					spin *= 10f;
					int index = gameObjectCount;
					gameObjectCount++;
					gameObjects[index].set_obj(P, 600f, 1f + d * d * 0.7f, 0f, velocity, rotate, spin, COL);
					// Fan shots are weaker than single ones, with HP of 200 times d cubed and
					// damage of 1.5 + 1.5d plus difficulty.
					float hp = 200f * d * d * d;
					gameObjects[index].set_HP(hp);
					float power = 1.5f + 1.5f * d + all_e.get_dif() * 1f;
					gameObjects[index].set_damage(power);
					gameObjects[index].set_hit_size(new Vector4(0.5f + d * d * 0.5f, 0f, 0f, 50250.5f));
				}
			}
		}
		
		/// <summary>
		/// n advances only for surviving shots, because void_obj puts the last live shot into slot
		/// n and that shot still needs its update.
		/// </summary>
		protected override void UpdateGameObjects(float dt)
		{
			ef_timer++;
			if (ef_timer > 100)
			{
				ef_timer = 0;
			}
			int n = 0;
			while (n < gameObjectCount)
			{
				if (gameObjects[n].Update(1f, eye))
				{
					// Forward speed climbs by 0.04 per frame until it reaches 0.45, so it can end
					// at up to 0.49. Sideways speed drops 5% per frame; for example, 0.08 falls to
					// about 0.048 after 10 frames.
					if (gameObjects[n].Velocity.Y < 0.45f)
					{
						gameObjects[n].Velocity.Y += 0.04f;
					}
					gameObjects[n].Velocity.X *= 0.95f;
					n++;
				}
				else
				{
					// Only shots with negative HP produce effects. The item count is 2 * Scale + 2
					// truncated (10 for scale 4.2), plus 20 score, a sound, and two chips with a Z
					// angle between 90 and 270 degrees.
					if (gameObjects[n].HP < 0f)
					{
						set_bom(n, 0, Vector3.Zero);
						all_e.item.set_obj(gameObjects[n].Position, (int)(2f * gameObjects[n].Scale) + 2, gameObjects[n].color * 1.8f, 0.7f * gameObjects[n].Scale, 0.6f, 120f);
						all_e.add_score(20f);
						all_e.se.play_se_bom(4);
						for (int k = 0; k < 2; k++)
						{
							float angle = 180f + ((float)rnd.NextDouble() - 0.5f) * 180f;
							chip.set_obj(gameObjects[n].Position, 1, 10 + rnd.Next(0, 10), 2f + (float)rnd.NextDouble(), -0.05f, new Vector3(0f, 0.25f + (float)rnd.NextDouble() * 0.4f, 0f), new Vector4(0f, 0f, angle, 0f), new Vector4(1f, 0.4f, 0f, 1f));
						}
					}
					void_obj(n);
				}
			}
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}
		
		/// <summary>
		/// Swap-removes shot i with the last live shot and shrinks the count, so order is not kept.
		/// </summary>
		private void void_obj(int i)
		{
			enemy_01_shot_01_obj removed = gameObjects[i];
			gameObjectCount--;
			gameObjects[i] = gameObjects[gameObjectCount];
			gameObjects[gameObjectCount] = removed;
		}
		
		/// <summary>
		/// ht 0 is used on destruction, 1 on a hit, and 999 for a spark midway between the shot and
		/// TP. Other values draw nothing.
		/// </summary>
		private void set_bom(int i, int ht, Microsoft.Xna.Framework.Vector3 TP)
		{
			Vector4 color = gameObjects[i].color;
			color.W = 0.5f;
			if (ht == 0)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, color);
			}
			if (ht == 1)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, color);
			}
			if (ht == 999)
			{
				Vector3 center = TP - gameObjects[i].Position;
				center = center * 0.5f + gameObjects[i].Position;
				all_e.bom_ef_2.set_obj_2(center, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, color);
			}
		}
		
		/// <summary>
		/// Compares the squared XY distance against the shot's get_hit_range() plus H.X squared, so
		/// Z is ignored. H.W under 100 costs the shot D HP, then bursts, shakes the view and
		/// removes the shot at once. 999 only shows a spark, and any other value costs D HP but
		/// leaves the shot alive. Every hit adds the shot's damage to the returned sum.
		/// </summary>
		public float hit_check_damage(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H, float D)
		{
			if (gameObjectCount == 0)
			{
				return 0f;
			}
			float damage = 0f;
			for (int n = 0; n < gameObjectCount; n++)
			{
				Vector3 diff = gameObjects[n].Position - P;
				Vector2 flat = new Vector2(diff.X, diff.Y);
				if (flat.LengthSquared() < gameObjects[n].get_hit_range() + H.X * H.X)
				{
					if (H.W != 999f)
					{
						gameObjects[n].HP -= D;
						if (H.W < 100f)
						{
							set_bom(n, 1, P);
							eye.set_shake(0.5f, 0.8f);
							damage += gameObjects[n].get_damage();
							// After the swap-remove, n is stepped back so the shot moved into slot
							// n is also tested. continue skips the second damage addition below.
							void_obj(n);
							n--;
							continue;
						}
					}
					else
					{
						set_bom(n, 999, P);
					}
					damage += gameObjects[n].get_damage();
				}
			}
			// Keeps gameObjectCount within targetObjectCount.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
			if (damage > 0f)
			{
				return damage;
			}
			return 0f;
		}
		
		public int get_max()
		{
			return gameObjectCount;
		}
		
		/// <summary>
		/// Returns the zero vector for i above gameObjectCount. Indices shift whenever a shot is
		/// removed.
		/// </summary>
		public Microsoft.Xna.Framework.Vector3 get_pos(int i)
		{
			Vector3 pos = Vector3.Zero;
			if (i <= gameObjectCount)
			{
				pos = gameObjects[i].Position;
			}
			return pos;
		}
		
		public Microsoft.Xna.Framework.Vector4 get_hit_size(int i)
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
			return 0f;
		}
		
		/// <summary>
		/// Lowers shot i's HP by D through add_HP, with no burst or sound here.
		/// </summary>
		public void set_damage(int i, float D)
		{
			if (i <= gameObjectCount)
			{
				gameObjects[i].add_HP(-D);
			}
		}
		
		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
		{
			if (gameObjectCount < 1)
			{
				return;
			}
			DrawGameObjects();
		}
		
		/// <summary>
		/// The first pass blends with DestinationBlend SourceColor at full size. The second adds a
		/// 0.8-scale copy with DestinationBlend One, and InverseSourceAlpha is restored afterwards.
		/// </summary>
		private void DrawGameObjects()
		{
			GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
			DrawGameObjectsWithShaderInstancing(1f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(0.8f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}
		
		/// <summary>
		/// Sends shots in batches of at most part.MaxInstances, enlarging the upload arrays when a
		/// part allows more than their length. Drawn size is Scale times scl, independent of
		/// lifetime.
		/// </summary>
		private void DrawGameObjectsWithShaderInstancing(float scl)
		{
			foreach (InstancePipeline.InstancedModelPart part in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}
				Effect shader = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
				int index = 0;
				while (index < gameObjectCount)
				{
					int count = Math.Min(gameObjectCount - index, part.MaxInstances);
					for (int n = 0; n < count; n++, index++)
					{
						instanceParam0[n].X = gameObjects[index].Position.X;
						instanceParam0[n].Y = gameObjects[index].Position.Y;
						instanceParam0[n].Z = gameObjects[index].Position.Z;
						instanceParam0[n].W = gameObjects[index].Scale * scl;
						instanceParam1[n].X = gameObjects[index].RotateAxis.X;
						instanceParam1[n].Y = gameObjects[index].RotateAxis.Y;
						instanceParam1[n].Z = gameObjects[index].RotateAxis.Z;
						instanceParam1[n].W = gameObjects[index].Rotation;
						instanceParam2[n].X = gameObjects[index].color.X;
						instanceParam2[n].Y = gameObjects[index].color.Y;
						instanceParam2[n].Z = gameObjects[index].color.Z;
						instanceParam2[n].W = gameObjects[index].color.W;
					}
					shader.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					shader.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					shader.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					shader.CommitChanges();
					part.Draw(count);
				}
				part.End();
			}
		}
		
		/// <summary>
		/// Always returns zero; collisions use hit_check_damage.
		/// </summary>
		public virtual float hit_check(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H)
		{
			return 0f;
		}
	}
}
