/*
 * Draws a ribbon from a short queue of segments. Each live object gives a pair of vertices on
 * either side of its position, and consecutive pairs are joined into one triangle strip. set_obj
 * appends a segment and computes its vertices at once. UpdateGameObjects recomputes each segment's
 * vertices after the object's own Update and deletes expired ones by shifting later ones down,
 * which keeps the strip order. Updates pause while all_e.get_slow(1) is true, and the ribbon is
 * drawn only once at least four segments are live.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.DirectX.DirectInput;
using InstancePipeline;


namespace jalvaNex
{
    class jiki_arm_01_pori_effect_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// At most 38 segments are live, below the 40-slot pool. ver holds 200 vertices, more than
        /// the 76 that 38 pairs need.
        /// </summary>
        protected const int InitialGameObjectCount = 38;
        protected const int MAX = 40;
        protected const int MAX_2 = 200;
        EYE_STATE eye;
        Game this_game;
        All_effect all_e;
        jiki_arm_01_pori_effect_01_obj[] gameObjects;
        int gameObjectCount;
        protected int drop_count = 1;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;
        VertexDeclaration vertexDeclaration;
        BasicEffect basicEffect;
        /// <summary>
        /// vertices[i,0] and vertices[i,1] are the two edge points of segment i, kept in the same
        /// slot order as gameObjects.
        /// </summary>
        VertexPositionColor[,] vertices = new VertexPositionColor[MAX, 2];
        VertexPositionColor[] ver = new VertexPositionColor[MAX_2];
        public jiki_arm_01_pori_effect_01(Game game , EYE_STATE E , All_effect AL , int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the vertices and indices for drawing.
        /// </summary>
        protected override void LoadContent()
        {

            vertexDeclaration = new VertexDeclaration(this.GraphicsDevice, VertexPositionColor.VertexElements);

            // The view and projection set here are read again from eye before every draw.
            basicEffect = new BasicEffect(this.GraphicsDevice, null);
            basicEffect.VertexColorEnabled = true;

            basicEffect.View = eye.get_view();
            basicEffect.Projection = eye.get_projection();

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_arm_01_pori_effect_01_obj[MAX];

            // Create vertex for each game object
            // Vertices can be updated in the same buffer
            for (int i = 0; i < MAX; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    // set_obj overwrites these starting positions and the blue colour for each
                    // slot before it becomes live, so they are never drawn.
                    vertices[i, j] = new VertexPositionColor(new Vector3(1 * (i / 2), 1 * (i % 2), 0f), Color.Blue);
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // While the slow check is true, segments neither age nor move, but Draw still shows
            // them.
            if (all_e.get_slow(1)) { return; };
            UpdateGameObjects(0f);
        }

        void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update())
                {
                    // The edge offset is a vector of length Scale along X, turned by move_roll in
                    // degrees about X, Y, then Z, and then by jiki_roll, already in radians, in
                    // the same axis order. The vertices sit at Position plus and minus this
                    // offset, so the segment is 2*Scale wide and centred on the object.
                    Vector3 yuka = new Vector3(gameObjects[i].Scale, 0, 0f);
                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[i].move_roll.X)));
                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[i].move_roll.Y)));
                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationX(gameObjects[i].jiki_roll.X));
                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationY(gameObjects[i].jiki_roll.Y));
                    yuka = Vector3.Transform(yuka, Matrix.CreateRotationZ(gameObjects[i].jiki_roll.Z));

                    vertices[i, 0].Position = gameObjects[i].Position + yuka;
                    vertices[i, 1].Position = gameObjects[i].Position - yuka;

                    // Both vertices take the object's current colour, so colour changes made by
                    // its Update show on the ribbon.
                    vertices[i, 0].Color = new Color(gameObjects[i].color);
                    vertices[i, 1].Color = new Color(gameObjects[i].color);
                    ++i;
                }
                else
                {
                    // Shift the following objects down by one slot
                    for (int j = i; j < gameObjectCount - 1; ++j)
                    {
                        // Shifting rather than swapping keeps segments in creation order, which
                        // the strip needs to join neighbours; removing index 1 of 5 moves slots
                        // 2-4 to 1-3. i is not advanced, so the segment moved into slot i is
                        // handled next.
                        vertices[j, 0] = vertices[j + 1, 0];
                        vertices[j, 1] = vertices[j + 1, 1];
                        gameObjects[j] = gameObjects[j + 1];
                    }

                    // The actual game object count is now reduced
                    --gameObjectCount;
                }
            }

            // Reduce Count
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;

        }

        /// <summary>
        /// Appends one segment while below targetObjectCount and otherwise drops it. R is passed on
        /// with W set to 0, together with JR, V, SCL and COL.
        /// </summary>
        public void set_obj(Vector3 P, float LT, Vector3 R, Vector3 JR, Vector3 V, float SCL, Vector4 COL)
        {
            for (int m = 0; m < 1; m++)
            {
                Vector4 yuka_R = new Vector4(R.X, R.Y, R.Z, 0);
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, LT, SCL, 0, V, yuka_R, JR, Vector3.Zero, COL);
                        Vector3 yuka = new Vector3(gameObjects[gameObjectCount - 1].Scale, 0, 0f);

                            // The new segment's vertices are computed right away, with the same
                            // rotation order as UpdateGameObjects. This way it draws correctly
                            // even when Draw runs before the next update, as it does while updates
                            // are paused.
                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.X)));
                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.Y)));
                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[gameObjectCount - 1].move_roll.Z)));

                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationX(gameObjects[gameObjectCount - 1].jiki_roll.X));
                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationY(gameObjects[gameObjectCount - 1].jiki_roll.Y));
                            yuka = Vector3.Transform(yuka, Matrix.CreateRotationZ(gameObjects[gameObjectCount - 1].jiki_roll.Z));
                            vertices[gameObjectCount - 1, 0].Position = gameObjects[gameObjectCount - 1].Position + yuka;
                            vertices[gameObjectCount - 1, 1].Position = gameObjects[gameObjectCount - 1].Position - yuka;


                        vertices[gameObjectCount - 1, 0].Color = new Color(COL);
                        vertices[gameObjectCount - 1, 1].Color = new Color(COL);
                    }
                }
            }
        }
        /// <summary>
        /// update the position of the vertices and draw them.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // A strip of 2n vertices forms 2n-2 triangles, so the minimum of 4 segments means at
            // least 6 triangles.
            if (gameObjectCount < 4) { return; }
            DrawGameObjects();
        }

        void DrawGameObjects()
        {
            // Culling is off so both faces of the twisting strip show. Counter-clockwise culling
            // is set back afterwards for later drawing.
            GraphicsDevice.RenderState.CullMode = CullMode.None;
            draw_pori();
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        void draw_pori()
        {
            // Flattens the pairs in order into ver, so segment i's edges become vertices 2i and
            // 2i+1 and cou ends at twice the live count.
            int cou = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                ver[cou] = vertices[i, 0];
                ver[cou + 1] = vertices[i, 1];
                cou += 2;
            }

            GraphicsDevice.VertexDeclaration = vertexDeclaration;
            // Camera matrices are read from eye on every draw so the ribbon follows the current
            // view.
            basicEffect.View = eye.get_view();
            basicEffect.Projection = eye.get_projection();
            basicEffect.Begin();
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Draws cou - 2 triangles; for example, 5 segments give 10 vertices and 8
                // triangles, each spanning parts of two neighbouring segments.
                GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(
                PrimitiveType.TriangleStrip, ver, 0, cou - 2);
                pass.End();
            }
            basicEffect.End();
        }

        public int get_gameObjectCount()
        {
            return (gameObjectCount);
        }
    }

}
