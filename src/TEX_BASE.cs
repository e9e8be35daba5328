/*
 * Base game component that keeps state for CX slots in parallel arrays indexed by slot, with flg
 * marking which slots are in use; its own Draw does nothing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace jalvaNex
{
    class TEX_base : DrawableGameComponent
    {

        protected Vector3[] old_pos, old_roll, old_v;
        protected bool[] moved_flg;
        protected Game this_game;
        protected bool[] flg;
        protected Vector3[] scale, pos, roll;
        protected float[] alfa;
        protected Vector3[] speed, accel, roll_speed, move_roll;
        protected Vector4[] color;
        protected int[] action_timer;
        protected float[] lost_timer;
        protected float[] lost_timer_def;
        protected Random rnd;
        protected EYE_STATE eyes;

        /// <summary>
        /// Holds the slot count; every array the constructor allocates has exactly C_MAX entries.
        /// </summary>
        protected int C_MAX = 1;

        public TEX_base(int CX, Game game, EYE_STATE E,
             int Random_Seed)
            : base(game)
        {
            eyes = E;
            C_MAX = CX;
            // Each per-slot array is sized from CX, so a slot index is valid in all of them at
            // once.
            old_pos = new Vector3[CX]; old_roll = new Vector3[CX]; old_v = new Vector3[CX]; moved_flg = new bool[CX];
            flg = new bool[CX];

            scale = new Vector3[CX];
            pos = new Vector3[CX];
            roll = new Vector3[CX];
            alfa = new float[CX];
            speed = new Vector3[CX];
            accel = new Vector3[CX];
            roll_speed = new Vector3[CX];
            move_roll = new Vector3[CX];

            action_timer = new int[CX];
            lost_timer = new float[CX];
            lost_timer_def = new float[CX];

            color = new Vector4[CX];
        }
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Reports whether slot i is in use; i must be from 0 to C_MAX-1, or the array access
        /// throws.
        /// </summary>
        public bool flg_check(int i)
        {
            return flg[i];
        }
    }
}
