/*
 * Loads the game's sound effects into ten-slot arrays by category and plays them by slot number.
 * Hit, shot, bom, voice and damage sounds each have a per-slot cooldown that a play call sets and
 * timer_update counts down. timer_update must therefore run once per tick for those slots to
 * become playable again, and re_set clears every cooldown. The set, ex and gia sounds play on
 * every call. Dispose releases the loaded effects once, and the finalizer only marks the object
 * disposed.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
namespace jalvaNex
{
    class SOUNDEFFECT : IDisposable
    {
        /// <summary>
        /// Starting true keeps Dispose(bool) from doing anything until the constructor clears it,
        /// and setting it back on the first disposal makes any later call a no-op.
        /// </summary>
        private bool disposed = true;

        /// <summary>
        /// Slots are indexed by the number the play methods receive, and slots never loaded stay
        /// null, so callers must pass a loaded slot, for example 1 to 4 for hit sounds.
        /// </summary>
        SoundEffect[] se_hit = new SoundEffect[10];
        SoundEffect[] se_shot = new SoundEffect[10];
        SoundEffect[] se_bom = new SoundEffect[10];
        SoundEffect[] se_voice = new SoundEffect[10];
        SoundEffect[] se_damage = new SoundEffect[10];
        /// <summary>
        /// Cooldowns are counted in timer_update calls; zero means the matching slot may play.
        /// </summary>
        int[] se_bom_timer = new int[10];
        int[] se_hit_timer = new int[10];
        int[] se_shot_timer = new int[10];
        int[] se_voice_timer = new int[10];
        int[] se_damage_timer = new int[10];
        SoundEffect[] se_set = new SoundEffect[10];
        SoundEffect[] se_ex = new SoundEffect[10];
        SoundEffect[] se_gia = new SoundEffect[10];

        public SOUNDEFFECT(Game game)
        {
            for (int i = 0; i < 10; i++)
            {
                se_bom_timer[i] = 0;
                se_hit_timer[i] = 0;
                se_shot_timer[i] = 0;
                se_voice_timer[i] = 0;
                se_damage_timer[i] = 0;
            }
            disposed = false;
            //全体の音量
            SoundEffect.MasterVolume = 0.8f;
            se_hit[1] = game.Content.Load<SoundEffect>("wav//hit_1");
            se_hit[2] = game.Content.Load<SoundEffect>("wav//hit_2");
            se_hit[3] = game.Content.Load<SoundEffect>("wav//hit_3");
            se_hit[4] = game.Content.Load<SoundEffect>("wav//hit_4");


            se_set[1] = game.Content.Load<SoundEffect>("wav//set_1");
            se_set[2] = game.Content.Load<SoundEffect>("wav//set_2");
            se_set[3] = game.Content.Load<SoundEffect>("wav//set_3");
            se_set[4] = game.Content.Load<SoundEffect>("wav//set_4");
            se_set[5] = game.Content.Load<SoundEffect>("wav//set_5");

            se_shot[1] = game.Content.Load<SoundEffect>("wav//shot_1");
            se_shot[2] = game.Content.Load<SoundEffect>("wav//shot_2");
            se_shot[3] = game.Content.Load<SoundEffect>("wav//shot_3");
            se_shot[4] = game.Content.Load<SoundEffect>("wav//shot_4");
            se_shot[5] = game.Content.Load<SoundEffect>("wav//shot_5");
            se_shot[6] = game.Content.Load<SoundEffect>("wav//shot_6");

            se_bom[1] = game.Content.Load<SoundEffect>("wav//bom_1");
            se_bom[3] = game.Content.Load<SoundEffect>("wav//bom_3");
            se_bom[4] = game.Content.Load<SoundEffect>("wav//bom_5");
            se_bom[5] = game.Content.Load<SoundEffect>("wav//bom_5");
            se_bom[6] = game.Content.Load<SoundEffect>("wav//bom_6");
            se_bom[7] = game.Content.Load<SoundEffect>("wav//bom_7");

            se_ex[1] = game.Content.Load<SoundEffect>("wav//select_1");
            se_ex[2] = game.Content.Load<SoundEffect>("wav//select_2");
            se_ex[3] = game.Content.Load<SoundEffect>("wav//select_3");

            se_ex[4] = game.Content.Load<SoundEffect>("wav//cancel");

            se_gia[1] = game.Content.Load<SoundEffect>("wav//alarm00_r");
            se_gia[2] = game.Content.Load<SoundEffect>("wav//freeze03");

            // Voice sounds start at slot 0, while the other categories start at 1.
            se_voice[0] = game.Content.Load<SoundEffect>("wav//excuse");
            se_voice[1] = game.Content.Load<SoundEffect>("wav//get ready");
            se_voice[2] = game.Content.Load<SoundEffect>("wav//enemy is approching");
            se_voice[3] = game.Content.Load<SoundEffect>("wav//warning");

            se_voice[4] = game.Content.Load<SoundEffect>("wav//right");
            se_voice[5] = game.Content.Load<SoundEffect>("wav//left");
            se_voice[6] = game.Content.Load<SoundEffect>("wav//reformaiton");
            se_voice[7] = game.Content.Load<SoundEffect>("wav//trun up");

            se_damage[1] = game.Content.Load<SoundEffect>("wav//damage is ditected");
            se_damage[2] = game.Content.Load<SoundEffect>("wav//minor damage");
            se_damage[3] = game.Content.Load<SoundEffect>("wav//harf damage");
            se_damage[4] = game.Content.Load<SoundEffect>("wav//serious damage");
        }
        public void Dispose()
        {
            // Suppressing finalization first means the finalizer will not later run Dispose(false)
            // on an object already released.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Runs only when Dispose was never called; passing false skips the managed SoundEffect
        /// objects.
        /// </summary>
        ~SOUNDEFFECT()
        {
            // Dispose()が呼び出されていない場合
            Dispose(false);
        }

        /// <summary>
        /// Clears only the cooldowns so every slot can play at once; the loaded sounds are kept.
        /// </summary>
        public void re_set()
        {
            for (int i = 0; i < 10; i++)
            {
                se_bom_timer[i] = 0;
                se_hit_timer[i] = 0;
                se_shot_timer[i] = 0;
                se_voice_timer[i] = 0;
                se_damage_timer[i] = 0;
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                // Only an explicit Dispose reaches this branch; each non-null slot in the arrays
                // checked below is released, and empty slots are skipped.
                if (disposing)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (se_hit[i] != null)
                            se_hit[i].Dispose();
                        if (se_set[i] != null)
                            se_set[i].Dispose();
                        if (se_shot[i] != null)
                            se_shot[i].Dispose();
                        if (se_bom[i] != null)
                            se_bom[i].Dispose();
                        if (se_ex[i] != null)
                            se_ex[i].Dispose();
                        if (se_gia[i] != null)
                            se_gia[i].Dispose();
                        if (se_voice[i] != null)
                            se_voice[i].Dispose();
                    }
                }
            }

        }

        /// <summary>
        /// Each running cooldown drops by one per call and stops at zero, so a value of n blocks
        /// its slot for the next n calls.
        /// </summary>
        public void timer_update()
        {
            for (int i = 0; i < 10; i++)
            {
                if (se_bom_timer[i] > 0)
                    se_bom_timer[i]--;
                if (se_hit_timer[i] > 0)
                    se_hit_timer[i]--;
                if (se_shot_timer[i] > 0)
                    se_shot_timer[i]--;
                if (se_voice_timer[i] > 0)
                    se_voice_timer[i]--;
                if (se_damage_timer[i] > 0)
                    se_damage_timer[i]--;
            }
        }

        public void play_se_hit(int i)
        {
            // With a cooldown of 3, play_se_hit(2) plays and blocks slot 2. Calls made after one
            // or two timer_update ticks are ignored, and after the third tick the timer is 0 and
            // the sound plays again. Other slots are unaffected.
            if (se_hit_timer[i] == 0)
            {
                se_hit_timer[i] = 3;
                se_hit[i].Play();
            }
        }

        public void play_se_shot(int i)
        {
            if (se_shot_timer[i] == 0)
            {
                se_shot_timer[i] = 3;
                se_shot[i].Play();
            }
        }

        public void play_se_bom(int i)
        {
            // Explosions use a longer cooldown of 5 ticks per slot.
            if (se_bom_timer[i] == 0)
            {
                se_bom_timer[i] = 5;
                se_bom[i].Play();
            }
        }
        public void play_se_voice(int i)
        {
            // Voice lines block their slot for 60 ticks, so repeated requests within that span are
            // dropped rather than overlapping.
            if (se_voice_timer[i] == 0)
            {
                se_voice_timer[i] = 60;
                se_voice[i].Play();
            }
        }
        public void play_se_damage(int i)
        {
            if (se_damage_timer[i] == 0)
            {
                // Damage reports hold their slot for 210 ticks, the longest cooldown here.
                se_damage_timer[i] = 210;
                se_damage[i].Play();
            }
        }

        public void play_se_set(int i)
        {
            // No cooldown here or in the ex and gia methods below: each call starts another
            // playback.
            se_set[i].Play();
        }

        public void play_se_ex(int i)
        {
            se_ex[i].Play();
        }
        public void play_se_gia(int i)
        {
            se_gia[i].Play();
        }
    }
}
