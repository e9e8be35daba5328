/*
 * Keeps a slow-down state for four slots. set_slow arms a countdown and a divisor k, slow_update
 * must run once per frame to turn them into an on/off flag and count down, and get_slow reads that
 * flag. When a countdown runs out, that slot's k and flag are cleared, so a later set_slow starts
 * afresh.
 */
namespace jalvaNex
{
    class ALL_Slow
    {
        private const int MAX = 4;
        //0=Player,1=Enemy,2=Boss,3=ALL

        private bool[] slow_flg = new bool[MAX];
        private int[] slow_timer = new int[MAX];
        private int[] slow_k = new int[MAX];

        public ALL_Slow()
        {
            reset_slow();
        }

        public void reset_slow()
        {
            for (int i = 0; i < MAX; i++)
            {
                slow_flg[i] = false;
                slow_k[i] = 0;
                slow_timer[i] = 0;
            }
        }

        public bool get_slow(int x)
        {
            if (x > 3) return false;
            return slow_flg[x];
        }

        public void set_slow(int x, int t, int k)
        {
            if (x > 3) return;
            // A running countdown is never extended or restarted; t only takes effect once the
            // slot's timer has reached zero.
            if (slow_timer[x] <= 0) slow_timer[x] = t;

            //スローが0いじょうか遅くするならセットする
            if (slow_k[x] == 0 || slow_k[x] > k)
                slow_k[x] = k;

        }

        public void slow_update()
        {
            for (int i = 0; i < MAX; i++)
            {
                if (slow_timer[i] > 0)
                {
                    if (slow_k[i] == 0)
                    {
                        slow_timer[i] = 0;
                        slow_k[i] = 0;
                        slow_flg[i] = false;
                    }
                    else
                    {
                        if (slow_k[i] > 0)
                        {
                            // With k > 0 the flag is on one frame in k: for k = 3 and timer values
                            // 6, 5, 4, 3 the flag goes true, false, false, true.
                            if (slow_timer[i] % slow_k[i] == 0)
                            {
                                slow_flg[i] = true;
                            }
                            else
                            {
                                slow_flg[i] = false;
                            }
                        }
                        else
                        {
                            // A negative k inverts the pattern: for k = -3 the flag is on whenever
                            // the timer is not a multiple of 3, two frames in three.
                            int k = (-slow_k[i]);
                            if (slow_timer[i] % k != 0)
                            {
                                slow_flg[i] = true;
                            }
                            else
                            {
                                slow_flg[i] = false;
                            }
                        }
                        slow_timer[i]--;
                    }
                }
                else
                {
                    slow_k[i] = 0;
                    slow_flg[i] = false;
                }
            }
        }


    }
}
