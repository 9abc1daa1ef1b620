// Stand-in for the host program's effect API (PaintDotNet.Effects): a plain replacement with
// only the members that the plugin and example/PastelHost call.
using System;
using System.Drawing;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    [Flags]
    public enum EffectFlags
    {
        Configurable = 1,
    }

    public sealed class EffectOptions
    {
        public EffectFlags Flags { get; set; }
    }

    /// <summary>
    /// What the host tells an effect about its surroundings; the plugin only hands it on to the
    /// effects it runs.
    /// </summary>
    public sealed class EffectEnvironmentParameters
    {
    }

    /// <summary>
    /// The settings an effect renders with, over its own copy of a property collection.
    /// </summary>
    public class PropertyBasedEffectConfigToken
    {
        private readonly PropertyCollection properties;

        public PropertyBasedEffectConfigToken(PropertyCollection props)
        {
            properties = props.Clone();
        }

        public void SetPropertyValue(object propertyName, object newValue)
        {
            properties[propertyName].Value = newValue;
        }

        public T GetProperty<T>(object propertyName) where T : Property
        {
            return (T)properties[propertyName];
        }
    }

    /// <summary>
    /// An effect whose settings are a property collection. The host calls the public members:
    /// SetRenderInfo once per settings change, then Render for each batch of tiles.
    /// </summary>
    public abstract class PropertyBasedEffect : IDisposable
    {
        protected PropertyBasedEffect(string name, Image? image, string? subMenuName, EffectOptions options)
        {
            Name = name;
            Image = image;
            SubMenuName = subMenuName;
        }

        public string Name { get; }
        public Image? Image { get; }
        public string? SubMenuName { get; }
        public EffectEnvironmentParameters EnvironmentParameters { get; set; } = new EffectEnvironmentParameters();
        public IServiceProvider Services { get; set; } = null!;
        public bool IsCancelRequested { get; set; }
        protected RenderArgs SrcArgs { get; private set; } = null!;
        protected RenderArgs DstArgs { get; private set; } = null!;

        public PropertyCollection CreatePropertyCollection()
        {
            return OnCreatePropertyCollection();
        }

        public ControlInfo CreateConfigUI(PropertyCollection props)
        {
            return OnCreateConfigUI(props);
        }

        /// <summary>
        /// The dialog window's own settings: title, help content type and help content.
        /// </summary>
        public PropertyCollection CreateWindowProperties()
        {
            PropertyCollection props = new PropertyCollection(new[]
            {
                new Property(ControlInfoPropertyNames.WindowTitle, Name),
                new Property(ControlInfoPropertyNames.WindowHelpContentType, WindowHelpContentType.None),
                new Property(ControlInfoPropertyNames.WindowHelpContent, ""),
            });
            OnCustomizeConfigUIWindowProperties(props);
            return props;
        }

        public void SetRenderInfo(PropertyBasedEffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            DstArgs = dstArgs;
            SrcArgs = srcArgs;
            OnSetRenderInfo(parameters, dstArgs, srcArgs);
        }

        public void Render(Rectangle[] rois, int startIndex, int length)
        {
            OnRender(rois, startIndex, length);
        }

        public void Dispose()
        {
            OnDispose(true);
        }

        protected abstract PropertyCollection OnCreatePropertyCollection();

        protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);

        protected virtual ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            return CreateDefaultConfigUI(props);
        }

        /// <summary>
        /// Each property shown under its own name.
        /// </summary>
        protected static ControlInfo CreateDefaultConfigUI(PropertyCollection props)
        {
            ControlInfo configUI = new ControlInfo();
            foreach (Property prop in props)
            {
                configUI.SetPropertyControlValue(prop.Name, ControlInfoPropertyNames.DisplayName, prop.Name);
            }

            return configUI;
        }

        protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
        }

        protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
