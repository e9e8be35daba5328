// Stand-in for the InstancePipeline instanced-model library (InstancedModel, InstancedModelPart,
// InstancingTechnique) as the game calls it. It draws nothing.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace InstancePipeline
{
    public enum InstancingTechnique { ShaderInstancing, HardwareInstancing }

    public class InstancedModel
    {
        public ReadOnlyCollection<InstancedModelPart> ModelParts { get; private set; }
        public InstancingTechnique InstancingTechnique { get; private set; }

        internal InstancedModel(IList<InstancedModelPart> parts) { ModelParts = new ReadOnlyCollection<InstancedModelPart>(parts); }

        public void SetInstancingTechnique(InstancingTechnique technique) { InstancingTechnique = technique; }
        public void SetInstancingTechnique(InstancingTechnique technique, Effect effect) { InstancingTechnique = technique; }
    }

    // A part draws up to MaxInstances copies per Draw, placed by the ShaderInstanceParams0..2 arrays of
    // its effect. Begin/Begin_tec and End/End_tec bracket the draws.
    public class InstancedModelPart
    {
        public int MaxInstances { get; private set; }
        public Effect Effect { get; private set; }

        internal InstancedModelPart(int maxInstances, Effect effect) { MaxInstances = maxInstances; Effect = effect; }

        public void Begin(Matrix view, Matrix projection, Vector3 eyePosition) { }
        public void Begin_tec(Matrix view, Matrix projection, Vector3 eyePosition, int technique) { }
        public void Draw(int instanceCount) { }
        public void End() { }
        public void End_tec(int technique) { }
    }
}

// The game names this namespace in a using line and calls nothing from it.
namespace InstancePipeline.ExtensionMethods
{
    internal static class Placeholder { }
}
