/*
 * Base for enemy shot components: Update skips the frame while all_e.get_slow(0) returns true and
 * otherwise calls the UpdateGameObjects hook, so subclasses must assign all_e before the first
 * Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    class Shot_base_enemy : DrawableGameComponent
    {
        protected All_effect all_e;

        public Shot_base_enemy(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if(all_e.get_slow(0))
            {
                return;
            }
            UpdateGameObjects(0);
        }

        protected virtual void UpdateGameObjects(float dt)
        {

        }
    }
}
