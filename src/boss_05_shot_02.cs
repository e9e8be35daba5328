/*
 * Manages a pool of up to 200 enemy shots that spawn in groups of three. set_obj fills the pool,
 * and UpdateGameObjects moves, grows and retires shots each frame. hit_check_damage_sord tests a
 * point with a radius against each shot, treated as a line segment. Live shots occupy indices
 * below gameObjectCount, and removal swaps a shot with the last live one, so indices used with
 * get_pos or get_damage can change after any update. LoadContent must run before set_obj because
 * it allocates the pool. Draw renders every live shot twice through shader instancing, the second
 * pass additive.
 */
namespace jalvaNex
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Xml.Serialization;
	
	internal class boss_05_shot_02 : Shot_base_enemy
	{
		public const int InitialGameObjectCount = 200;
		/// <summary>
		/// The pool arrays have MAX slots, which is more than the 200-shot cap in
		/// targetObjectCount, so a spawn at the cap still indexes inside the array.
		/// </summary>
		protected const int MAX = 210;
		private EYE_STATE eye;
		private Microsoft.Xna.Framework.Game this_game;
		private boss_01_shot_02_obj[] gameObjects;
		private int gameObjectCount;
		/// <summary>
		/// Cap on live shots. Spawning stops at this value, and UpdateGameObjects trims
		/// gameObjectCount down to it.
		/// </summary>
		private int targetObjectCount = InitialGameObjectCount;
		private System.Random rnd;
		private Microsoft.Xna.Framework.Graphics.Model mod;
		private InstancePipeline.InstancedModel instancedModel;
		/// <summary>
		/// Per-batch shader upload buffers, one Vector4 per instance.
		/// DrawGameObjectsWithShaderInstancing enlarges them when a model part allows more than 50
		/// instances.
		/// </summary>
		private Microsoft.Xna.Framework.Vector4[] instanceParam0 = new Microsoft.Xna.Framework.Vector4[50];
		private Microsoft.Xna.Framework.Vector4[] instanceParam1 = new Microsoft.Xna.Framework.Vector4[50];
		private Microsoft.Xna.Framework.Vector4[] instanceParam2 = new Microsoft.Xna.Framework.Vector4[50];
		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
		private int ef_timer;
		private enemy_02_shot_01_effect effect;
		/// <summary>
		/// While positive, destroyed shots also drop an item and add score. The value is set
		/// through set_limit_timer.
		/// </summary>
		private float limit_timer;
		
		public boss_05_shot_02(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);
			// The effect is registered in game.Components, so the game updates and draws it
			// separately. It is disposed together with this component.
			effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
			game.Components.Add(effect);
			DrawOrder = 70;
		}
		
		protected override void Dispose(bool disposing)
		{
			effect.Dispose();
			base.Dispose(disposing);
		}
		
		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST5/BOSS/s2/boss_shot02");
			instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/ENEMY/ST5/BOSS/s2/boss_shot02_in");
			instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
			// set_obj indexes gameObjects, so it depends on this allocation having run.
			InitializeGameObjects();
		}
		
		private void InitializeGameObjects()
		{
			gameObjects = new boss_01_shot_02_obj[MAX];
			gameObjectCount = 0;
		}
		
		/// <summary>
		/// Spawns up to three shots around P. Each offset is 0.15 times a random integer from -10
		/// to 10, rotated by a random whole-degree angle, so every shot lands within 1.5 units of
		/// P. Spawning stops silently once targetObjectCount is reached.
		/// </summary>
		public void set_obj(int M, Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector3 r, float d, float s, Microsoft.Xna.Framework.Vector4 COL)
		{
			P.Z = 0f;
			for (float shot = 0f; shot < 3f; shot++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					P.Z = 0f;
					Vector3 offset = new Vector3(0f, 0.15f * rnd.Next(-10, 11), 0f);
					offset = Vector3.Transform(offset, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 181))));
					Vector3 velocity = new Vector3(0f, 0.4f, 0f);
					Vector4 rotate = new Vector4(r.X, r.Y, r.Z, 0f);
					// After the scaling below, the spin about Z falls in the range [-5, 5).
					Vector3 spin = new Vector3(0f, 0f, (float)rnd.NextDouble() - 0.5f);
					spin *= 10f;
					for (float n = 0f; n < 1f; n++)
					{
						if (gameObjectCount < targetObjectCount)
						{
							int index = gameObjectCount;
							gameObjectCount++;
							gameObjects[index].set_obj(M, P + offset, 240f, 0.25f + d, 0f, velocity * s, rotate, spin, COL);
							// HP and damage rise with difficulty. For d = 1 and get_dif() = 2, HP
							// is 30 + 30 = 60 and damage is (1 + 2) * 0.35 = 1.05.
							float hp = 30f * d + all_e.get_dif() * 15f;
							gameObjects[index].set_HP(hp);
							float power = 1f + all_e.get_dif() * 1f;
							gameObjects[index].set_damage(power * 0.35f);
							// The hit size is built from the scale that set_obj just stored. X is
							// 2.5 times the scale and is read as the segment length by
							// hit_check_damage_sord, Y is half of X, and Z is r.Z.
							float size = gameObjects[index].Scale;
							size *= 2.5f;
							gameObjects[index].set_hit_size(new Vector4(size, size * 0.5f, rotate.Z, 50350.1f));
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The loop uses a manual index, and n advances only when a shot survives. void_obj moves
		/// the last live shot into slot n, and that shot still needs its update this frame.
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
				if (gameObjects[n].Update(1.15f, eye))
				{
					// Velocity is stored unrotated and turned by move_roll.Z at each step.
					// RotateAxis.Z takes the same angle, so the drawn rotation matches the
					// direction of travel.
					Vector3 move = Vector3.Transform(gameObjects[n].Velocity, Matrix.CreateRotationZ(gameObjects[n].move_roll.Z));
					gameObjects[n].Position += move;
					gameObjects[n].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[n].move_roll.Z);
					// On hard, speed grows 2% per frame until it reaches 1.6 and scale grows 4%
					// per frame until it reaches 15; otherwise the limits are 1.5 and 12. From a
					// spawn speed of 0.4 (s = 1), reaching 1.6 takes about 70 frames, since
					// 1.02^70 is about 4.
					if (all_e.get_hard() == 1f)
					{
						if (gameObjects[n].Velocity.Y < 1.6f)
						{
							gameObjects[n].Velocity.Y *= 1.02f;
						}
						if (gameObjects[n].Scale < 15f)
						{
							gameObjects[n].Scale *= 1.04f;
							float size = gameObjects[n].Scale * 2.4f;
							// As the shot grows, the hit size is recomputed using 2.4 times the
							// scale rather than the 2.5 used at spawn.
							gameObjects[n].set_hit_size(new Vector4(size, size * 0.5f, MathHelper.ToDegrees(gameObjects[n].move_roll.Z), 50350.1f));
						}
					}
					else
					{
						if (gameObjects[n].Velocity.Y < 1.5f)
						{
							gameObjects[n].Velocity.Y *= 1.02f;
						}
						if (gameObjects[n].Scale < 12f)
						{
							gameObjects[n].Scale *= 1.04f;
							float size = gameObjects[n].Scale * 2.4f;
							gameObjects[n].set_hit_size(new Vector4(size, size * 0.5f, MathHelper.ToDegrees(gameObjects[n].move_roll.Z), 50350.1f));
						}
					}
					// hit_size.Z is set to the normalized heading in radians, which
					// hit_check_damage_sord passes to CreateRotationZ.
					gameObjects[n].hit_size.Z = gameObjects[n].RotateAxis.Z;
					n++;
				}
				else
				{
					// Only shots whose HP went below zero explode, play a sound and possibly drop
					// an item. Other finished shots are removed without effects.
					if (gameObjects[n].HP < 0f)
					{
						set_bom(n, 0, Vector3.Zero);
						if (limit_timer > 0f)
						{
							all_e.item.set_obj(gameObjects[n].Position, 4, gameObjects[n].color, 2f, 0.6f, 120f);
							all_e.add_score(200f);
						}
						all_e.se.play_se_bom(4);
					}
					void_obj(n);
				}
			}
			// Keeps gameObjectCount within targetObjectCount.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}
		
		/// <summary>
		/// Removes shot i in constant time: it swaps the shot with the last live one and shrinks
		/// the count. The removed data stays in the slot just past the end, where the next spawn
		/// overwrites it.
		/// </summary>
		private void void_obj(int i)
		{
			boss_01_shot_02_obj removed = gameObjects[i];
			gameObjectCount--;
			gameObjects[i] = gameObjects[gameObjectCount];
			gameObjects[gameObjectCount] = removed;
		}
		
		/// <summary>
		/// Spawns a burst for shot i: ht 0 on destruction, 1 on a hit, and 999 for a spark halfway
		/// between the shot and TP. Other values draw nothing, and alpha is forced to 0.5.
		/// </summary>
		private void set_bom(int i, int ht, Microsoft.Xna.Framework.Vector3 TP)
		{
			Vector4 color = gameObjects[i].color;
			color.W = 0.5f;
			if (ht == 0)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, color);
			}
			if (ht == 1)
			{
				all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, color);
			}
			if (ht == 999)
			{
				Vector3 center = TP - gameObjects[i].Position;
				center = center * 0.5f + gameObjects[i].Position;
				all_e.bom_ef_2.set_obj_2(center, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, color);
			}
		}
		
		/// <summary>
		/// Treats each shot as a segment that starts at its position and runs along angle
		/// hit_size.Z, with length hit_size.X shrunk by the remaining lifetime fraction. P is
		/// projected onto the segment, and only 0 &lt; t &lt; 1 counts, so the ends are not
		/// rounded. Example: axis (0, 10, 0) and offset (1, 5, 0) give t = 0.5, a nearest point of
		/// (0, 5, 0) and a distance of 1, which is a hit if H.X is above 1.
		/// </summary>
		public float hit_check_damage_sord(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H, float D)
		{
			float damage = 0f;
			for (int n = 0; n < gameObjectCount; n++)
			{
				float length = gameObjects[n].hit_size.X * gameObjects[n].LifeTime / gameObjects[n].LifeTime_def;
				Vector3 axis = new Vector3(0f, length, 0f);
				axis = Vector3.Transform(axis, Matrix.CreateRotationZ(gameObjects[n].hit_size.Z));
				Vector3 diff = P - gameObjects[n].Position;
				float t = (axis.X * diff.X + axis.Y * diff.Y + axis.Z * diff.Z) / (axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
				if (t > 0f && t < 1f)
				{
					Vector3 nearest = axis * t;
					if ((diff - nearest).LengthSquared() < H.X * H.X)
					{
						// H.W selects the reaction. 999 only shows a spark. Values under 100 cause
						// hit-stop, shake and a burst, and cost the shot 10 + D lifetime and D HP.
						// Any other value only cuts lifetime by 10. The shot's damage is added to
						// the sum in every case.
						if (H.W != 999f)
						{
							if (H.W < 100f)
							{
								all_e.set_hit_stop(new Vector4(0.1f, 0.5f, 2f, 0f));
								eye.set_shake(1.2f, 0.8f);
								set_bom(n, 1, P);
								gameObjects[n].LifeTime -= 10f;
								gameObjects[n].LifeTime -= D;
								gameObjects[n].HP -= D;
							}
							else
							{
								gameObjects[n].LifeTime -= 10f;
							}
						}
						else
						{
							set_bom(n, 999, P);
						}
						damage += gameObjects[n].get_damage();
					}
				}
			}
			if (damage > 0f)
			{
				return damage;
			}
			return 0f;
		}
		
		/// <summary>
		/// Gives every live shot negative HP. When UpdateGameObjects removes such a shot, it takes
		/// the destroyed path with explosion and sound.
		/// </summary>
		public void void_shot()
		{
			for (int n = 0; n < gameObjectCount; n++)
			{
				gameObjects[n].HP = -1f;
			}
		}
		
		public void set_limit_timer(float lt)
		{
			limit_timer = lt;
		}
		
		public int get_max()
		{
			return gameObjectCount;
		}
		
		/// <summary>
		/// Returns the zero vector when i is above gameObjectCount.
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
		/// Lowers shot i's HP by D through add_HP, with no effects here.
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
		/// Draws the same instances twice: first with the current blend state, then with
		/// DestinationBlend One so the second pass adds light. InverseSourceAlpha is restored
		/// afterwards.
		/// </summary>
		private void DrawGameObjects()
		{
			DrawGameObjectsWithShaderInstancing(1f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}
		
		/// <summary>
		/// Uploads shots in batches of at most part.MaxInstances; for example, 120 shots with
		/// MaxInstances 50 become draws of 50, 50 and 20. The whole buffers are sent each time, and
		/// count is what is passed to part.Draw.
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
						// Drawn size shrinks with remaining lifetime, so a shot at half its
						// default lifetime is drawn at half its scale.
						instanceParam0[n].W = gameObjects[index].Scale * scl * gameObjects[index].LifeTime / gameObjects[index].LifeTime_def;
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
		/// Always returns zero; the segment test lives in hit_check_damage_sord.
		/// </summary>
		public virtual float hit_check(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H)
		{
			return 0f;
		}
	}
}
