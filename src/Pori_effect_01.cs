using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{ 
    /// <summary>
    /// Draws the live pieces as one triangle strip. Each piece adds two vertices at Position plus
    /// and minus a rotated half-width, and neighbouring pieces in array order form one quad.
    /// </summary>
    class Pori_effect_01: Microsoft.Xna.Framework.DrawableGameComponent
    {
        // For this Component, we want an initial arbitrary number of game objects, but
        // also want to see performance as the count of objects grows.  It's nice to
        // use a constant instead of hardcoding this value so that we can easily change
        // it later, if we want.
        protected const int InitialGameObjectCount = 50;
        protected const int MAX = 60;
        protected const int MAX_2 = 120;
        private EYE_STATE eye;
        // This holds the Game object for this application, so when we create new
        // GameObjects, we can pass this in as a reference.
        private Game this_game;
        // GameObjects is our list of 3D objects in the scene.

        private PORI_obj[] gameObjects;

        // We need a variable to store the object count.
        private int gameObjectCount;
        private Random rnd;

        protected int drop_count = 1;



        VertexDeclaration vertexDeclaration;
        BasicEffect basicEffect;



        private int targetObjectCount = InitialGameObjectCount;

        // 頂点情報
        VertexPositionColor[,] vertices = new VertexPositionColor[MAX, 2];
        /// <summary>
        /// Holds both ends of every piece, 2 * MAX entries. A targetObjectCount of 50 keeps use
        /// within the 60 slots.
        /// </summary>
        VertexPositionColor[] ver = new VertexPositionColor[MAX_2];

        public Pori_effect_01(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            rnd = new Random(Random_Seed);

            DrawOrder = 40;

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

        }

        protected override void LoadContent()
        {
            
            vertexDeclaration = new VertexDeclaration(
         GraphicsDevice,
         VertexPositionColor.VertexElements
         );
            basicEffect = new BasicEffect(GraphicsDevice, null);
            basicEffect.VertexColorEnabled = true;
            basicEffect.View = eye.get_view();
            basicEffect.Projection = eye.get_projection(); // 射影行列

            InitializeGameObjects();
        }
        /// <summary>
        /// Sets the starting number of GameObjects and their initial positions and use.。
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new PORI_obj[MAX];

           

            for (int i = 0; i < MAX; i++)
            {
                // Placeholder positions. Each slot's ends are rewritten in set_obj before the slot
                // is drawn.
                for(int j=0;j<2;j++)
                vertices[i,j] = new VertexPositionColor(new Vector3(1.0f * (i / 2), 1.0f * (i % 2), 0), Color.Blue);
            }

        }



        /// <summary>
        /// Update and animate the scene.
        /// </summary>
        /// <param name="gameTime">The time passed since the last call to Update.</param>
        public override void Update(GameTime gameTime)
        {
            // Figure out how much time has passed since the last Update...
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds; // in seconds

            // ... and update the GameObjects we have
            UpdateGameObjects(dt);
        }

        // When updating the GameObjects (at each cycle), we need dt to pass along to
        // each GameObject so it can animate properly without regard to framerate.
        private void UpdateGameObjects(float dt)
        {

            Vector3 C;
            // Update every game object in the scene
            int i = 0;
            while (i < gameObjectCount)
            {
               

               if (gameObjects[i].Update() == true)
                {
                    // ロール回転量
                    C = new Vector3(gameObjects[i].Scale, 0, 0);
                    // Builds the half-width vector: Scale along X, turned by move_roll in degrees,
                    // X then Y then Z. Scale 2 with a Z roll of 90 gives (0, 2, 0), a piece 4
                    // units tall.
                    C = Vector3.Transform(C, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[i].move_roll.X)));
                    C = Vector3.Transform(C, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[i].move_roll.Y)));
                    C = Vector3.Transform(C, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                    vertices[i, 0].Position = gameObjects[i].Position + C;
                    vertices[i, 1].Position = gameObjects[i].Position - C;
                    vertices[i, 0].Color = new Color(gameObjects[i].color);
                    vertices[i, 1].Color = new Color(gameObjects[i].color);
                    i++;
                }
                else
                {
                    // Shifting the rest down, instead of moving the last piece into the gap, keeps
                    // the pieces in order, because the strip joins neighbours. Each removal costs
                    // O(n).
                    for (int j = i; j < gameObjectCount - 1; j++)
                    {
                        vertices[j, 0] = vertices[j + 1, 0];
                        vertices[j, 1] = vertices[j + 1, 1];
                        gameObjects[j] = gameObjects[j + 1];
                    }
                    gameObjectCount--;
                }
            }






            // もし管理数が目標値より大きければ、目標値まで数を減らす
            if (targetObjectCount < gameObjectCount)
            {
                // エフェクト管理数を減らしたことを、描画ループが認識できない
                // 明示的に呼び出さなければいけない
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// The piece is dropped when the pool is full. Ends and colours are set here so a new piece
        /// can be drawn before its first Update.
        /// </summary>
        public void set_obj( Vector3 P, float LT,  Vector3 R, Vector3 V, float SCL, Vector4 COL)
        {
            Vector3 Z;
            for (float k = 0; k < 1; k++)
            {

                if (gameObjectCount < targetObjectCount)
                {
                        Vector4 ORI=new Vector4(R.X, R.Y, R.Z, 0);

                        gameObjects[gameObjectCount++].set_obj(
                        P, LT, SCL, 0, V,ORI, Vector3.Zero, COL);


                    Z = new Vector3(gameObjects[gameObjectCount - 1].Scale, 0, 0);
                    Z = Vector3.Transform(Z, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.X)));
                    Z = Vector3.Transform(Z, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.Y)));
                    Z = Vector3.Transform(Z, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.Z)));
                    vertices[gameObjectCount - 1,0].Position =
                        gameObjects[gameObjectCount - 1].Position +Z;
                    vertices[gameObjectCount - 1,1].Position =
                       gameObjects[gameObjectCount - 1].Position -Z;

                    vertices[gameObjectCount - 1, 0].Color =
                       new Color(COL);
                    vertices[gameObjectCount - 1, 1].Color =
                        new Color(COL);
                }
                


            }
        }

        /// <summary>
        /// Draw the scene.
        /// </summary>
        /// <param name="gameTime">The time passed since the last call to Draw.</param>
        public override void Draw(GameTime gameTime)
        {
            DrawGameObjects();
        }

        /// <summary>
        /// Draws GameObjects in our scene.
        /// </summary>
        private void DrawGameObjects()
        {
            // カリングをオフにする
            GraphicsDevice.RenderState.CullMode = CullMode.None;
            // Culling is off so the strip shows from both sides, whatever its winding.
            draw_pori();
            // カリングをオンにする。逆周りの場合は描かない。
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        private void draw_pori()
        {

            // Fewer than four pieces draws nothing. n pieces give 2n vertices and 2n-2 triangles,
            // so 4 pieces give 8 vertices and 6 triangles.
            if (gameObjectCount < 4)
            {
                return;
            }
            int i,j;
            j = 0;
            for (i = 0; i < gameObjectCount; i++)
            {
                
                ver[j] = vertices[i, 0];
                ver[j+1] = vertices[i, 1];
                j+=2;
            }


            GraphicsDevice.VertexDeclaration = vertexDeclaration;
            // Refreshed on every draw because the camera moves. The values set in LoadContent only
            // hold until the first draw.
            basicEffect.View = eye.get_view();
            basicEffect.Projection = eye.get_projection(); // 射影行列

            basicEffect.Begin();

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                GraphicsDevice.DrawUserPrimitives(
                  PrimitiveType.TriangleStrip,
                  ver, 0, gameObjectCount*2-2
                  );
                  
              
                pass.End();

            }
            basicEffect.End();


            
        }

        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }

    }
}
