/*
 * Base for drawable components: Update does nothing while slow.get_slow(1) is true, and otherwise
 * calls the overridable UpdateGameObjects hook with 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	class bom_base : DrawableGameComponent
	{
        protected ALL_Slow slow;
	
		public bom_base(Game game)
            : base(game)
        {
        }
	
		public override void Update(GameTime gameTime)
        {
             if (slow.get_slow(1))
             return;
             this.UpdateGameObjects(0);
		}
		
		protected virtual void UpdateGameObjects(float dt)
        {
		}
	}	
}
