// Stand-in for XNA Game Studio 3.1's game loop (Microsoft.Xna.Framework: Game, components, services,
// GameTime, GraphicsDeviceManager). Frames are driven by the key script on standard input, and the
// text drawn each frame is printed to standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        event EventHandler UpdateOrderChanged;
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        event EventHandler DrawOrderChanged;
        void Draw(GameTime gameTime);
    }

    public interface IGraphicsDeviceManager
    {
        void CreateDevice();
    }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public class GameServiceContainer : IServiceProvider
    {
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            if (type == null || provider == null)
                throw new ArgumentNullException(type == null ? "type" : "provider");
            if (services.ContainsKey(type))
                throw new ArgumentException("A service of this type is already present.", "type");
            services.Add(type, provider);
        }

        public object GetService(Type type)
        {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
        readonly Game game;

        internal GameComponentCollection(Game game)
        {
            this.game = game;
        }

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (IndexOf(item) != -1)
                throw new ArgumentException("Cannot add the same game component to a game component collection multiple times.");
            base.InsertItem(index, item);
            if (item != null)
                game.ComponentAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            if (item != null)
                game.ComponentRemoved(item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            throw new NotSupportedException("Cannot set an item into a game component collection.");
        }
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        readonly Game game;
        bool enabled = true;
        int updateOrder;

        public GameComponent(Game game)
        {
            this.game = game;
        }

        public Game Game { get { return game; } }

        public bool Enabled
        {
            get { return enabled; }
            // Setting Enabled raises no EnabledChanged event here, unlike XNA's GameComponent.
            set { enabled = value; }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set
            {
                if (updateOrder == value) return;
                updateOrder = value;
                if (UpdateOrderChanged != null) UpdateOrderChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler UpdateOrderChanged;

        public virtual void Initialize() { }

        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // XNA also disposes from a finalizer; the stand-in does not, so game code never runs on
        // the finalizer thread.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && game != null && game.Components != null)
                game.Components.Remove(this);
        }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        bool initialized;
        bool visible = true;
        int drawOrder;

        public DrawableGameComponent(Game game) : base(game) { }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public bool Visible
        {
            get { return visible; }
            // Setting Visible raises no VisibleChanged event here, unlike XNA.
            set { visible = value; }
        }

        public int DrawOrder
        {
            get { return drawOrder; }
            set
            {
                if (drawOrder == value) return;
                drawOrder = value;
                if (DrawOrderChanged != null) DrawOrderChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler DrawOrderChanged;

        // As in XNA, content is loaded on the first Initialize only, even if the component is
        // disposed and added again.
        public override void Initialize()
        {
            base.Initialize();
            if (!initialized)
                LoadContent();
            initialized = true;
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        public virtual void Draw(GameTime gameTime) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                UnloadContent();
            base.Dispose(disposing);
        }
    }

    public class GameWindow
    {
        internal GameWindow() { }

        /// <summary>
        /// Always IntPtr.Zero; in XNA this is the handle of the game's window.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }
    }

    public class Game : IDisposable
    {
        readonly List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        // Kept sorted by order; a component enters after those of equal order (as in XNA).
        readonly List<IUpdateable> updateables = new List<IUpdateable>();
        readonly List<IDrawable> drawables = new List<IDrawable>();
        bool inRun;
        bool exitRequested;
        bool contentLoaded;

        // Key script state: the current line's tokens and how many more frames it is held.
        string[] scriptTokens = new string[0];
        int scriptRepeat;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection(this);
            Content = new ContentManager(Services);
            Window = new GameWindow();
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromTicks(166667);
        }

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; private set; }
        public GameWindow Window { get; private set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                GraphicsDeviceManager manager = Services == null ? null
                    : Services.GetService(typeof(IGraphicsDeviceManager)) as GraphicsDeviceManager;
                return manager == null ? null : manager.GraphicsDevice;
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// XNA runs a window loop on real time; here each frame is one key-script frame and
        /// IsFixedTimeStep is not consulted, so game time advances by exactly TargetElapsedTime: 60
        /// frames at the default 166667 ticks give TotalGameTime 10000020 ticks, just over one
        /// second.
        /// </summary>
        public void Run()
        {
            StandIn.Held.Clear();
            StandIn.FrameText.Clear();
            scriptTokens = new string[0];
            scriptRepeat = 0;
            exitRequested = false;

            IGraphicsDeviceManager manager = Services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager;
            if (manager != null)
                manager.CreateDevice();
            Initialize();
            inRun = true;
            try
            {
                GameTime gameTime = new GameTime();
                List<string> lastPrinted = new List<string>();
                int frame = 0;
                while (!exitRequested)
                {
                    if (!NextScriptFrame())
                    {
                        exitRequested = true;
                        break;
                    }
                    frame++;
                    gameTime.ElapsedGameTime = TargetElapsedTime;
                    gameTime.TotalGameTime += TargetElapsedTime;

                    Update(gameTime);
                    // XNA skips drawing once Exit has been called.
                    if (exitRequested)
                        break;
                    Draw(gameTime);

                    List<string> text = new List<string>();
                    foreach (string s in StandIn.FrameText)
                        text.Add(s.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
                    StandIn.FrameText.Clear();
                    // Where XNA presents every frame, a frame's text is printed here only when it
                    // differs from the last printed frame, so if frames 1 to 3 draw the same
                    // strings only a line for frame 1 appears.
                    if (!SameText(text, lastPrinted))
                    {
                        Console.Out.WriteLine("frame " + frame + ": " + string.Join(" | ", text));
                        lastPrinted = text;
                    }
                }
            }
            finally
            {
                inRun = false;
                StandIn.Held.Clear();
            }
        }

        static bool SameText(List<string> a, List<string> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        // Takes the next frame of the key script into StandIn.Held. False at the end of input.
        bool NextScriptFrame()
        {
            // A line such as "3 Left Button0" holds Left and Button0 for three frames; a line
            // without a leading count holds for one, a count of 0 or less reads on without giving
            // a frame, and a blank line without # is one frame with nothing held. XNA reads the
            // real keyboard instead.
            while (scriptRepeat <= 0)
            {
                string line = Console.In.ReadLine();
                if (line == null)
                    return false;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                    if (line.Trim().Length == 0)
                        continue;   // a comment line is no frame
                }
                string[] tokens = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int count;
                if (tokens.Length > 0 && int.TryParse(tokens[0], out count))
                {
                    string[] rest = new string[tokens.Length - 1];
                    Array.Copy(tokens, 1, rest, 0, rest.Length);
                    tokens = rest;
                }
                else
                {
                    count = 1;
                }
                scriptTokens = tokens;
                scriptRepeat = count;
            }
            scriptRepeat--;
            StandIn.Held.Clear();
            foreach (string t in scriptTokens)
                StandIn.Held.Add(t);
            return true;
        }

        protected virtual void Initialize()
        {
            while (notYetInitialized.Count != 0)
            {
                notYetInitialized[0].Initialize();
                notYetInitialized.RemoveAt(0);
            }
            LoadContent();
            contentLoaded = true;
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IUpdateable u in updateables.ToArray())
                if (u.Enabled)
                    u.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IDrawable d in drawables.ToArray())
                if (d.Visible)
                    d.Draw(gameTime);
        }

        internal void ComponentAdded(IGameComponent component)
        {
            if (inRun)
                component.Initialize();
            else
                notYetInitialized.Add(component);
            IUpdateable u = component as IUpdateable;
            if (u != null)
            {
                InsertUpdateable(u);
                u.UpdateOrderChanged += UpdateOrderChanged;
            }
            IDrawable d = component as IDrawable;
            if (d != null)
            {
                InsertDrawable(d);
                d.DrawOrderChanged += DrawOrderChanged;
            }
        }

        internal void ComponentRemoved(IGameComponent component)
        {
            if (!inRun)
                notYetInitialized.Remove(component);
            IUpdateable u = component as IUpdateable;
            if (u != null)
            {
                updateables.Remove(u);
                u.UpdateOrderChanged -= UpdateOrderChanged;
            }
            IDrawable d = component as IDrawable;
            if (d != null)
            {
                drawables.Remove(d);
                d.DrawOrderChanged -= DrawOrderChanged;
            }
        }

        void InsertUpdateable(IUpdateable u)
        {
            int i = 0;
            while (i < updateables.Count && updateables[i].UpdateOrder <= u.UpdateOrder) i++;
            updateables.Insert(i, u);
        }

        void InsertDrawable(IDrawable d)
        {
            int i = 0;
            while (i < drawables.Count && drawables[i].DrawOrder <= d.DrawOrder) i++;
            drawables.Insert(i, d);
        }

        void UpdateOrderChanged(object sender, EventArgs e)
        {
            IUpdateable u = (IUpdateable)sender;
            updateables.Remove(u);
            InsertUpdateable(u);
        }

        void DrawOrderChanged(object sender, EventArgs e)
        {
            IDrawable d = (IDrawable)sender;
            drawables.Remove(d);
            InsertDrawable(d);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || Components == null)
                return;
            IGameComponent[] components = new IGameComponent[Components.Count];
            Components.CopyTo(components, 0);
            foreach (IGameComponent c in components)
            {
                IDisposable d = c as IDisposable;
                if (d != null)
                    d.Dispose();
            }
            // XNA unloads the game's content when the device goes away with the game.
            if (contentLoaded)
                UnloadContent();
            contentLoaded = false;
            Components = null;
        }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsAdapter Adapter { get; internal set; }
        public PresentationParameters PresentationParameters { get; internal set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceManager
    {
        readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        /// <summary>
        /// Only flips IsFullScreen; XNA switches the device between windowed and full-screen mode.
        /// </summary>
        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
        }

        void IGraphicsDeviceManager.CreateDevice()
        {
            GraphicsDeviceInformation info = new GraphicsDeviceInformation();
            info.Adapter = GraphicsAdapter.DefaultAdapter;
            info.PresentationParameters = new PresentationParameters { BackBufferWidth = PreferredBackBufferWidth, BackBufferHeight = PreferredBackBufferHeight };
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
            // Handlers may edit the PresentationParameters in info, but the new device takes
            // nothing from info; XNA creates the device from those edited settings.
            GraphicsDevice = new GraphicsDevice();
        }
    }
}
