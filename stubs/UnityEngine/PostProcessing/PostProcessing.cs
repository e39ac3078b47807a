// Stand-in for the Unity engine (not Unity's code): the post-processing stack v1 package's component and model base types, AntialiasingModel and ColorGradingModel.
using System;

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    [Serializable]
    public sealed class AntialiasingModel : PostProcessingModel
    {
        public enum Method
        {
            Fxaa,
            Taa
        }

        [Serializable]
        public struct Settings
        {
            public Method method;
        }

        public Settings settings;
    }

    [Serializable]
    public sealed class ColorGradingModel : PostProcessingModel
    {
    }

    // What the stack hands its components for the frame being rendered.
    public sealed class PostProcessingContext
    {
        // The profile's antialiasing model.
        public AntialiasingModel antialiasingModel;

        // The method the profile selects.
        public AntialiasingModel.Method antialiasing => antialiasingModel.settings.method;

        public bool interrupted { get; private set; }

        // Marks the frame as interrupted: effects stay off for it.
        public void Interrupt()
        {
            interrupted = true;
        }
    }

    public abstract class PostProcessingComponentBase
    {
        public PostProcessingContext context;

        public abstract bool active { get; set; }
    }

    public abstract class PostProcessingComponent<T> : PostProcessingComponentBase where T : PostProcessingModel
    {
        public T model;

        // Active while the component's model is enabled.
        public override bool active
        {
            get { return model.enabled; }
            set { model.enabled = value; }
        }
    }

    public abstract class PostProcessingComponentRenderTexture<T> : PostProcessingComponent<T> where T : PostProcessingModel
    {
    }
}
