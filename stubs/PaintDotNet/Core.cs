// Stand-in for the host program's core API (PaintDotNet, PaintDotNet.AppModel): a plain
// replacement with only the members that the plugin and example/PastelHost call.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PaintDotNet
{
    public interface IPluginSupportInfo
    {
        string Author { get; }
        string Copyright { get; }
        string DisplayName { get; }
        Version Version { get; }
        Uri WebsiteUri { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginSupportInfoAttribute : Attribute
    {
        public PluginSupportInfoAttribute(Type pluginSupportInfoProvider)
        {
            PluginSupportInfoProvider = pluginSupportInfoProvider;
        }

        public Type PluginSupportInfoProvider { get; }
        public string? DisplayName { get; set; }
    }

    public static class SubmenuNames
    {
        public const string Artistic = "Artistic";
    }

    public static class ServiceProviderExtensions
    {
        public static T GetService<T>(this IServiceProvider services)
        {
            return (T)services.GetService(typeof(T));
        }
    }

    /// <summary>
    /// A 32-bit pixel, bytes B, G, R, A in memory order; Bgra is the same four bytes as one value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ColorBgra
    {
        [FieldOffset(0)] public byte B;
        [FieldOffset(1)] public byte G;
        [FieldOffset(2)] public byte R;
        [FieldOffset(3)] public byte A;
        [FieldOffset(0)] public uint Bgra;

        public static ColorBgra White => FromBgra(255, 255, 255, 255);
        public static ColorBgra Black => FromBgra(0, 0, 0, 255);

        public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
        {
            return new ColorBgra { B = b, G = g, R = r, A = a };
        }

        internal int GetIntensity()
        {
            return (R * 77 + G * 150 + B * 29) >> 8;
        }
    }

    /// <summary>
    /// Pixels in unmanaged memory, row after row.
    /// </summary>
    public sealed unsafe class Surface : IDisposable
    {
        private IntPtr scan0;

        public Surface(Size size)
        {
            Size = size;
            long bytes = (long)size.Width * size.Height * sizeof(ColorBgra);
            scan0 = Marshal.AllocHGlobal((IntPtr)bytes);
            new Span<byte>((void*)scan0, (int)bytes).Clear();
        }

        public Size Size { get; }
        public Rectangle Bounds => new Rectangle(Point.Empty, Size);

        public ColorBgra* GetPointPointerUnchecked(int x, int y)
        {
            return (ColorBgra*)scan0 + (long)y * Size.Width + x;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(scan0);
            scan0 = IntPtr.Zero;
        }
    }

    public sealed class RenderArgs
    {
        public RenderArgs(Surface surface)
        {
            Surface = surface;
        }

        public Surface Surface { get; }
    }

    public abstract unsafe class BinaryPixelOp
    {
        public abstract ColorBgra Apply(ColorBgra lhs, ColorBgra rhs);

        public void Apply(Surface dst, Surface lhs, Surface rhs, Rectangle roi)
        {
            for (int y = roi.Top; y < roi.Bottom; y++)
            {
                for (int x = roi.Left; x < roi.Right; x++)
                {
                    *dst.GetPointPointerUnchecked(x, y) = Apply(*lhs.GetPointPointerUnchecked(x, y), *rhs.GetPointPointerUnchecked(x, y));
                }
            }
        }
    }

    public enum LayerBlendMode
    {
        Normal,
    }

    public static class LayerBlendModeUtil
    {
        public static BinaryPixelOp CreateCompositionOp(LayerBlendMode blendMode)
        {
            // The blend mode is ignored and the normal over-blend is always returned; in Paint.NET
            // this method gives the operation for the mode asked for.
            return new NormalOp();
        }

        /// <summary>
        /// rhs painted over lhs with normal alpha blending.
        /// </summary>
        private sealed class NormalOp : BinaryPixelOp
        {
            public override ColorBgra Apply(ColorBgra lhs, ColorBgra rhs)
            {
                int lhsWeight = lhs.A * (255 - rhs.A);
                int a = rhs.A * 255 + lhsWeight;
                if (a == 0)
                {
                    return default;
                }

                byte Mix(int l, int r) => (byte)((r * rhs.A * 255 + l * lhsWeight + a / 2) / a);
                return ColorBgra.FromBgra(Mix(lhs.B, rhs.B), Mix(lhs.G, rhs.G), Mix(lhs.R, rhs.R), (byte)((a + 127) / 255));
            }
        }
    }
}

namespace PaintDotNet.AppModel
{
    public interface IShellService
    {
        void LaunchUrl(IWin32Window? owner, string url);
    }
}
