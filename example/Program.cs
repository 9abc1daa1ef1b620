// Plays the host program's part for the plug-in: reads its menu entry and info, builds its
// settings, renders a file in tiles and opens its help window.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using PaintDotNet;
using PaintDotNet.AppModel;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PastelEffect;

namespace PastelHost
{
    /// <summary>
    /// The host's services as the effect sees them; its shell service writes the link it is asked
    /// to open.
    /// </summary>
    internal sealed class HostServices : IServiceProvider, IShellService
    {
        /// <summary>
        /// Answers only for IShellService, returning this object; every other service type asked
        /// for gets null.
        /// </summary>
        public object? GetService(Type serviceType)
        {
            return serviceType == typeof(IShellService) ? this : null;
        }

        /// <summary>
        /// Writes the link to standard output instead of opening it.
        /// </summary>
        public void LaunchUrl(IWin32Window? owner, string url)
        {
            Console.WriteLine("LaunchUrl: " + url);
        }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            PastelEffectPlugin effect = new PastelEffectPlugin { Services = new HostServices() };
            // The window properties are built once and used both by the help-window branch and by
            // the dialog line printed further down.
            PropertyCollection window = effect.CreateWindowProperties();
            // Exactly one argument, --help-window, shows only the help and reads no image: the
            // non-public handler is found by reflection and invoked with a null first argument and
            // the window's help content as the second.
            if (args.Length == 1 && args[0] == "--help-window")
            {
                // What the dialog's help button does for WindowHelpContentType.CustomViaCallback.
                typeof(PastelEffectPlugin).GetMethod("OnWindowHelpButtonClicked", BindingFlags.Instance | BindingFlags.NonPublic)!
                    .Invoke(effect, new object?[] { null, window[ControlInfoPropertyNames.WindowHelpContent].Value });
                return 0;
            }

            // The support info comes from the type named in the attribute, created through its
            // parameterless constructor; the attribute's own DisplayName is printed when set, and
            // the info's name otherwise.
            PluginSupportInfoAttribute attribute = typeof(PastelEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>()!;
            IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.PluginSupportInfoProvider)!;
            Console.WriteLine("Menu: " + effect.SubMenuName + " > " + effect.Name + ", icon " + effect.Image!.Width + "x" + effect.Image.Height);
            Console.WriteLine("Plugin: " + (attribute.DisplayName ?? info.DisplayName) + " by " + info.Author + ", " + info.Copyright + ", version " + info.Version + ", " + info.WebsiteUri);

            // The dialog's controls, in order, take the values given after the two file names.
            PropertyCollection props = effect.CreatePropertyCollection();
            ControlInfo configUI = effect.CreateConfigUI(props);
            // Arguments from index 2 on go to the properties in collection order: the third
            // argument sets the first property, and so on, and a property with no argument keeps
            // its default.
            int argIndex = 2;
            foreach (Property prop in props)
            {
                if (argIndex < args.Length)
                {
                    try
                    {
                        // Assigning a string runs the property's validation, which converts it
                        // with the invariant culture and checks the range. A value set earlier can
                        // make a later property read-only through the collection's rules, so order
                        // matters: that later argument is then refused with
                        // InvalidOperationException.
                        prop.Value = args[argIndex];
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
                    {
                        // Only the first line of the message is kept, which drops further lines
                        // such as the actual value that ArgumentOutOfRangeException appends.
                        Console.Error.WriteLine("Refused " + args[argIndex] + " for " + configUI.GetPropertyControlValue(prop.Name, ControlInfoPropertyNames.DisplayName) + ": " + e.Message.Split('\n')[0]);
                    }
                }

                // The index advances for every property, even after a refusal, so each argument
                // stays tied to one position.
                argIndex++;
            }

            Console.WriteLine("Dialog: " + window[ControlInfoPropertyNames.WindowTitle].Value + " (help: " + window[ControlInfoPropertyNames.WindowHelpContentType].Value + ")");
            foreach (Property prop in props)
            {
                // Only integer and double properties have a range to print; any other property
                // shows empty parentheses.
                string range = prop is Int32Property i ? i.MinValue + ".." + i.MaxValue : prop is DoubleProperty d ? d.MinValue + ".." + d.MaxValue : "";
                Console.WriteLine("  " + configUI.GetPropertyControlValue(prop.Name, ControlInfoPropertyNames.DisplayName) + " = " + prop.Value + " (" + range + (prop.ReadOnly ? ", read-only)" : ")"));
            }

            // With fewer than two arguments there is no input or output file, so only the menu,
            // plug-in and dialog lines are printed.
            if (args.Length < 2)
            {
                return 0;
            }

            using (Surface src = Load(args[0]))
            using (Surface dst = new Surface(src.Size))
            {
                // The token copies props, so changes to props after this line do not reach the
                // effect; SetRenderInfo has to come before any Render call.
                effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
                // Strips of 32 rows, handed over four at a time.
                Rectangle[] rois = new Rectangle[(src.Size.Height + 31) / 32];
                // Each strip is clipped to the image, so the last strip is shorter when the height
                // is not a multiple of 32. For example, a 100-row image gives (100 + 31) / 32 = 4
                // strips, the last covering rows 96 to 99.
                for (int i = 0; i < rois.Length; i++)
                {
                    rois[i] = Rectangle.Intersect(src.Bounds, new Rectangle(0, i * 32, src.Size.Width, 32));
                }

                // With 9 strips the calls are (0, 4), (4, 4) and (8, 1), because Math.Min trims
                // the length of the last batch.
                for (int start = 0; start < rois.Length; start += 4)
                {
                    effect.Render(rois, start, Math.Min(4, rois.Length - start));
                }

                // The output is written as PNG whatever extension the path has.
                Save(dst, args[1]);
                Console.WriteLine("Rendered " + args[0] + " in " + rois.Length + " tiles to " + args[1]);
            }

            effect.Dispose();
            return 0;
        }

        /// <summary>
        /// ToArgb packs A, R, G, B from the high byte to the low one; on a little-endian machine
        /// that is the same memory order B, G, R, A as ColorBgra, so the value is stored unchanged.
        /// </summary>
        private static unsafe Surface Load(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                Surface surface = new Surface(bitmap.Size);
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        surface.GetPointPointerUnchecked(x, y)->Bgra = (uint)bitmap.GetPixel(x, y).ToArgb();
                    }
                }

                return surface;
            }
        }

        /// <summary>
        /// This is the reverse of Load: the packed value is read back as an ARGB integer into a
        /// 32-bit ARGB bitmap, so alpha is kept.
        /// </summary>
        private static unsafe void Save(Surface surface, string path)
        {
            using (Bitmap bitmap = new Bitmap(surface.Size.Width, surface.Size.Height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb((int)surface.GetPointPointerUnchecked(x, y)->Bgra));
                    }
                }

                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
