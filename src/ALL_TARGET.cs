/*
 * Keeps up to MAX id/position pairs in parallel arrays, where an ID of 0 marks a free slot.
 * set_ID_pos fills the first free slot, get_pos looks an id up, and get_ID picks a stored id at
 * random. re_start clears everything and reseeds the generator, so random picks repeat after each
 * restart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    class ALL_TARGET
    {
        const int MAX = 100;

        Vector3[] pos = new Vector3[MAX];
        int[] ID = new int[MAX];

        int ID_count;

        Random rnd;

        public ALL_TARGET( )
        {
            re_start();
        }

        public void re_start()
        {
            // Fixed seed 0 makes the run of get_ID choices the same after every re_start; re_set
            // does not reseed.
            rnd = new System.Random(0);

            for (int i = 0; i < MAX; i++)
            {
                pos[i] = Vector3.Zero;
                ID[i] = 0;
            }
            ID_count = 0;
        }

        public void re_set()
        {
            for (int i = 0; i < MAX; i++)//+そんな意味無いか
            {
                ID[i] = 0;
                pos[i] = Vector3.Zero;
                ID_count = 0;
            }
        }

        public void set_ID_pos(int id, Vector3 p)
        {
            for (int i = 0; i < MAX; i++)//+そんな意味無いか
            {
                // The first slot whose ID is 0 takes the entry, and setting i to MAX ends the
                // loop. When every slot is taken, the pair is dropped.
                if (ID[i] == 0)
                {
                    ID[i] = id;
                    pos[i] = p;
                    ID_count++;
                    i = MAX;
                }
            }
        }

        public Vector3 get_pos(int id)
        {
            // Only the first ID_count slots are searched; an id not found there yields (0, 999,
            // 0).
            for (int i = 0; i < ID_count; i++)
            {
                if (ID[i] == id)
                {
                    return pos[i];
                }
            }

            //何もなし
            return new  Vector3(0, 999, 0);

        }

        public int get_ID( )
        {

            // Each entry in turn is returned on a 1 in 2 draw, so early entries are favoured:
            // index 1 is picked on its own turn with chance 1/4. If no draw succeeds, or ID_count
            // is 0, ID[0] is returned.
            for (int i = 0; i < ID_count; i++)
            {
                if (rnd.Next(2) == 0)
                {
                    return ID[i];
                }
            }

            return ID[0];

        }

    }
}
