/*
 * These xUnit tests drive PastelEffectPlugin the way a host does. They read its menu entry and
 * support info, set its properties to check ranges and the read-only rule, read its dialog and
 * window settings, decompress its embedded help, render small images in tiles and call its HSV
 * helpers directly. xUnit builds a new class instance for each fact, so each test gets a fresh
 * plugin from the field initializer. RenderInTiles fills a source surface from a pixel function,
 * sets two values on a config token, calls SetRenderInfo and then Render twice; Pixel reads single
 * pixels back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PastelEffect;
using Xunit;
using Names = PastelEffect.PastelEffectPlugin.PropertyNames;

namespace PastelEffect.Tests
{
    public class PastelTests
    {
        private readonly PastelEffectPlugin plugin = new PastelEffectPlugin();

        [Fact]
        public void MenuEntryAndPluginInfoComeFromTheAssembly()
        {
            Assert.Equal("Pastel", plugin.Name);
            Assert.Equal("Artistic", plugin.SubMenuName);
            Assert.Equal(new Size(16, 16), plugin.Image!.Size);
            PluginSupportInfoAttribute attribute = typeof(PastelEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>()!;
            IPluginSupportInfo info = (IPluginSupportInfo)Activator.CreateInstance(attribute.PluginSupportInfoProvider)!;
            Assert.Equal("Pastel", attribute.DisplayName);
            Assert.Equal("Pastel", info.DisplayName);
            Assert.Equal("ElvoZa", info.Author);
            Assert.Contains("Copyright", info.Copyright);
            Assert.Equal(new Version(5, 2, 0, 0), info.Version);
            Assert.Equal("https://elvoza.com/pdn", info.WebsiteUri.ToString());
        }

        [Fact]
        public void PropertiesKeepTheirRangesAndTipSizeIsReadOnlyWithoutPencil()
        {
            PropertyCollection props = plugin.CreatePropertyCollection();
            // 999 lies above Amount4's maximum, so validation throws before anything is stored and
            // the default 50 remains.
            Assert.Throws<ArgumentOutOfRangeException>(() => props[Names.Amount4].Value = 999);
            Assert.Equal(50, props[Names.Amount4].Value);
            Assert.False(props[Names.Amount1].ReadOnly);
            // Setting Pencil Amount (Amount5) to 0 makes Pencil Tip Size (Amount1) read-only
            // through the collection's rules, which run after each value change; setting it to
            // 0.25 lifts that again.
            props[Names.Amount5].Value = 0.0;
            Assert.True(props[Names.Amount1].ReadOnly);
            // While the property is read-only, the setter throws InvalidOperationException before
            // any validation.
            Assert.Throws<InvalidOperationException>(() => props[Names.Amount1].Value = 5);
            props[Names.Amount5].Value = 0.25;
            props[Names.Amount1].Value = 5;
            Assert.Equal(5, props[Names.Amount1].Value);
        }

        [Fact]
        public void DialogShowsNamesStepsTitleAndHelpButton()
        {
            // The names checked are the display names from the dialog description, not the enum
            // member names such as Amount3.
            ControlInfo ui = plugin.CreateConfigUI(plugin.CreatePropertyCollection());
            Assert.Equal("Pastel Size", ui.GetPropertyControlValue(Names.Amount3, ControlInfoPropertyNames.DisplayName));
            Assert.Equal("Roughness", ui.GetPropertyControlValue(Names.Amount4, ControlInfoPropertyNames.DisplayName));
            Assert.Equal("Pencil Amount", ui.GetPropertyControlValue(Names.Amount5, ControlInfoPropertyNames.DisplayName));
            Assert.Equal("Pencil Tip Size", ui.GetPropertyControlValue(Names.Amount1, ControlInfoPropertyNames.DisplayName));
            Assert.Equal(0.05, ui.GetPropertyControlValue(Names.Amount5, ControlInfoPropertyNames.SliderSmallChange));
            Assert.Equal(0.25, ui.GetPropertyControlValue(Names.Amount5, ControlInfoPropertyNames.SliderLargeChange));
            PropertyCollection window = plugin.CreateWindowProperties();
            Assert.Equal("ElvoZa's Pastel Effect v5.2", window[ControlInfoPropertyNames.WindowTitle].Value);
            Assert.Equal(WindowHelpContentType.CustomViaCallback, window[ControlInfoPropertyNames.WindowHelpContentType].Value);
            // The help content is the manifest resource name of the compressed help, which the
            // next test reads.
            Assert.Equal("PastelEffect.Pastel.rtz", window[ControlInfoPropertyNames.WindowHelpContent].Value);
        }

        [Fact]
        public void EmbeddedHelpDecompressesToRtf()
        {
            // The resource is read as text, and DecompressString turns that text into RTF; only
            // its start, its end and one link are checked.
            using (StreamReader reader = new StreamReader(typeof(PastelEffectPlugin).Assembly.GetManifestResourceStream("PastelEffect.Pastel.rtz")!))
            {
                string rtf = PastelEffectPlugin.DecompressString(reader.ReadToEnd());
                Assert.StartsWith(@"{\rtf1", rtf);
                Assert.EndsWith("}", rtf);
                Assert.Contains("https://ElvoZa.com/pdn", rtf);
            }
        }

        [Fact]
        public void FlatColourSnapsHueAndGetsNoInk()
        {
            // Hue 50 snaps to 36; value is lightened to 1.
            Surface dst = RenderInTiles((x, y) => ColorBgra.FromBgra(0, 212, 255, 255), 1.0);
            // At hue 36 with full saturation and value, green is 255 × 36 / 60 = 153. Both the
            // first pixel and the last one, (23, 31) in the fourth tile, must give that colour.
            Assert.Equal(ColorBgra.FromBgra(0, 153, 255, 255).Bgra, Pixel(dst, 0, 0).Bgra);
            Assert.Equal(ColorBgra.FromBgra(0, 153, 255, 255).Bgra, Pixel(dst, 23, 31).Bgra);
        }

        [Fact]
        public void PencilAmountInksTheSketchsDarkLines()
        {
            // Red fills columns 0 to 11 and white the rest, so the only edge lies between x = 11
            // and x = 12.
            Func<int, int, ColorBgra> edge = (x, y) => x < 12 ? ColorBgra.FromBgra(0, 0, 200, 255) : ColorBgra.White;
            Surface plain = RenderInTiles(edge, 0.0);
            Surface inked = RenderInTiles(edge, 1.0);
            // Next to the edge, full Pencil Amount must darken red by more than 50 compared with
            // no pencil.
            Assert.True(Pixel(inked, 11, 20).R < Pixel(plain, 11, 20).R - 50);
            // Far from the edge, at x = 2, the two renders must agree exactly.
            Assert.Equal(Pixel(plain, 2, 20).Bgra, Pixel(inked, 2, 20).Bgra);
        }

        [Fact]
        public void HsvHelpersHandleGreyWrapAndTruncation()
        {
            double h = 0, s = 0, v = 0;
            // Black gives the marker hue -999 for no hue, with s and v both 0; grey 128 keeps the
            // marker and s 0.
            plugin.EvanRGBtoHSV(0, 0, 0, ref h, ref s, ref v);
            Assert.Equal((-999.0, 0.0, 0.0), (h, s, v));
            plugin.EvanRGBtoHSV(128, 128, 128, ref h, ref s, ref v);
            Assert.Equal((-999.0, 0.0), (h, s));
            // With red the maximum, the usual formula gives 60 × (0 − 51) / 255 = −12, which must
            // come back wrapped to 348.
            plugin.EvanRGBtoHSV(255, 0, 51, ref h, ref s, ref v);
            Assert.Equal(348.0, h, 6);
            byte r = 0, g = 0, b = 0;
            // Hue 750 wraps to 30 (750 − 720), half-way from red to yellow, so green is 255 × 0.5
            // = 127.5, truncated to 127.
            plugin.EvanHSVtoRGB(750, 1, 1, ref r, ref g, ref b);
            Assert.Equal((255, 127, 0), (r, g, b));
            // Hue 360 must act as 0, giving pure red.
            plugin.EvanHSVtoRGB(360, 1, 1, ref r, ref g, ref b);
            Assert.Equal((255, 0, 0), (r, g, b));
            // The no-hue marker with value 0.999 gives grey 255 × 0.999 = 254.745, which is
            // truncated to 254 rather than rounded.
            plugin.EvanHSVtoRGB(-999, 1, 0.999, ref r, ref g, ref b);
            Assert.Equal((254, 254, 254), (r, g, b));
        }

        /// <summary>
        /// Renders a 24×32 image made by pixel, with Pencil Tip Size 1 and the given Pencil
        /// Amount, in four tiles over two batches as the host does.
        /// </summary>
        private unsafe Surface RenderInTiles(Func<int, int, ColorBgra> pixel, double pencilAmount)
        {
            Surface src = new Surface(new Size(24, 32));
            Surface dst = new Surface(src.Size);
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 24; x++)
                {
                    *src.GetPointPointerUnchecked(x, y) = pixel(x, y);
                }
            }

            PropertyBasedEffectConfigToken token = new PropertyBasedEffectConfigToken(plugin.CreatePropertyCollection());
            // Tip Size has to be set first: once Pencil Amount is 0, the rules make Tip Size
            // read-only, and setting it then would throw.
            token.SetPropertyValue(Names.Amount1, 1);
            token.SetPropertyValue(Names.Amount5, pencilAmount);
            plugin.SetRenderInfo(token, new RenderArgs(dst), new RenderArgs(src));
            // The strips are four of 24 × 8. The two Render calls hand over tiles 0 and 1, then
            // tiles 2 and 3, so each call renders only the rows of its own batch.
            Rectangle[] tiles = { new Rectangle(0, 0, 24, 8), new Rectangle(0, 8, 24, 8), new Rectangle(0, 16, 24, 8), new Rectangle(0, 24, 24, 8) };
            plugin.Render(tiles, 0, 2);
            plugin.Render(tiles, 2, 2);
            return dst;
        }

        private static unsafe ColorBgra Pixel(Surface surface, int x, int y)
        {
            return *surface.GetPointPointerUnchecked(x, y);
        }
    }
}
