/*
 * Builds a pastel look from two stock effects and shows a help dialog. When render info is set,
 * PreRender runs a pencil sketch into one full-size buffer and an oil painting into another. It
 * then rewrites every pixel of both: the sketch becomes black ink whose opacity follows the line
 * darkness, and the painting gets hue snapped to ten steps and value lifted. OnRender only blends
 * the ink buffer over the painting buffer into the destination for each requested rectangle, so
 * both buffers must be filled before any tile is rendered. The help dialog loads a compressed RTF
 * resource and shows it in a read-only rich text box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PaintDotNet;
using PaintDotNet.Effects;
using System.Reflection;
using System.Runtime.InteropServices;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using PaintDotNet.AppModel;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace PastelEffect
{
    [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Pastel")]
    public partial class PastelEffectPlugin : PropertyBasedEffect
    {
        private RichTextBox? rtb_HelpBox;
        private Button? btn_HelpBoxOKButton;
        /// <summary>
        /// Holds the pencil sketch output, later turned into black ink with alpha; it is the top
        /// layer in the final blend.
        /// </summary>
        private Surface? wrk = null;
        /// <summary>
        /// Holds the oil painting output, later hue-stepped and brightened; it is the bottom layer
        /// in the final blend.
        /// </summary>
        private Surface? aux = null;
        private PropertyCollection oilpaintingProps;
        private PropertyCollection pencilsketchProps;
        [DllImport("kernel32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string lpModuleName);
        [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
        [DllImport("user32.dll", SetLastError = false)]
        static extern bool DestroyIcon(IntPtr hIcon);
        public static string StaticName
        {
            get
            {
                return "Pastel";
            }
        }

        public static Image StaticIcon
        {
            get
            {
                return new Bitmap(typeof(PastelEffectPlugin), "Pastel.png");
            }
        }

        public static string SubmenuName
        {
            get
            {
                return SubmenuNames.Artistic;
            }
        }

        // Declare effect user parameters
        private int pastelSize = 3;
        private int roughness = 50;
        private double pencilAmount = 0.5;
        private int pencilTipSize = 2;
        /// <summary>
        /// The two stock effects are kept for the effect's lifetime and get new settings on every
        /// PreRender call; OnDispose releases them.
        /// </summary>
        private OilPaintingEffect oilpaintingEffect = new OilPaintingEffect();
        private PencilSketchEffect pencilsketchEffect = new PencilSketchEffect();
        /// <summary>
        /// Normal blend: draws the top surface over the bottom one by the top pixel's alpha.
        /// </summary>
        private BinaryPixelOp normalOp = LayerBlendModeUtil.CreateCompositionOp(LayerBlendMode.Normal);

        public PastelEffectPlugin()
            : base(StaticName, StaticIcon, SubmenuName, new EffectOptions { Flags = EffectFlags.Configurable })
        {
        }

        #region Named param enums

        /// <summary>
        /// The controls are looked up by these names, not by their order here, so the order of
        /// members carries no meaning.
        /// </summary>
        public enum PropertyNames
        {
            Amount3,
            Amount4,
            Amount5,
            Amount1,
        }
        #endregion

        #region Help
        /// <summary>
        /// Opens the clicked link through the host shell service, then gives focus back to the OK
        /// button.
        /// </summary>
        private void rtb_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Services.GetService<IShellService>().LaunchUrl(null, e.LinkText);
            btn_HelpBoxOKButton.Focus();
        }

        /// <summary>
        /// Input is base64 text whose first four bytes hold the decompressed length, as read by
        /// BitConverter, followed by a GZip stream. The loop keeps reading because one Read call
        /// may return fewer bytes than asked for; if the stream ends early, the remaining bytes
        /// stay zero. The bytes are then decoded as UTF-8.
        /// </summary>
        public static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);

            using (MemoryStream ms = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gZipBuffer[..4], 0);
                ms.Write(gZipBuffer[4..], 0, gZipBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                // The stream must be rewound after writing, or the GZip reader would start at its
                // end and read nothing.
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    for (int pos = 0; pos < buffer.Length; )
                    {
                        int read = zip.Read(buffer.AsSpan(pos));

                        if (read == 0)
                        {
                            break;
                        }

                        pos += read;
                    }
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// helpContent must name a manifest resource in this assembly, such as the one set in
        /// OnCustomizeConfigUIWindowProperties. Its text is decompressed into RTF and shown in a
        /// modal, resizable dialog. The icon handle made from the bitmap is freed only after the
        /// dialog has closed.
        /// </summary>
        private void OnWindowHelpButtonClicked(IWin32Window owner, string helpContent)
        {
            // read file
            var assembly = Assembly.GetExecutingAssembly();
            string txt = "";

            using (Stream? stream = assembly.GetManifestResourceStream(helpContent))
            using (StreamReader reader = new StreamReader(stream!))
            {
                txt = reader.ReadToEnd();
            }

            IntPtr iconHandle = IntPtr.Zero;
            using (Form form = new Form())
            {
                form.SuspendLayout();
                form.AutoScaleDimensions = new SizeF(96F, 96F);
                form.AutoScaleMode = AutoScaleMode.Dpi;
                // The title and button text come from string resources in user32 when those are
                // there, else from the English text given.
                form.Text = StaticName + " - " + LoadLocalizedString("user32.dll", 808, "Help");
                form.AutoSize = false;
                form.ClientSize = new Size(564, 392);
                form.MinimumSize = new Size(330, 282);
                form.FormBorderStyle = FormBorderStyle.Sizable;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                form.StartPosition = FormStartPosition.CenterParent;

                using Bitmap iconBitmap = (Bitmap)StaticIcon;
                if (iconBitmap != null)
                {
                    // GetHicon makes an unmanaged handle, which is freed by DestroyIcon after the
                    // dialog has closed.
                    iconHandle = iconBitmap.GetHicon();
                    form.Icon = Icon.FromHandle(iconHandle);
                }
                else
                {
                    form.ShowIcon = false;
                }

                btn_HelpBoxOKButton = new Button
                {
                    AutoSize = true,
                    Text = LoadLocalizedString("user32.dll", 800, "OK"),
                    DialogResult = DialogResult.Cancel,
                    Size = new Size(84, 24),
                    Location = new Point(472, 359),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                };
                form.Controls.Add(btn_HelpBoxOKButton);

                rtb_HelpBox = new RichTextBox
                {
                    Size = new Size(564, 350),
                    Location = new Point(0, 0),
                    Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom,
                    DetectUrls = true,
                    WordWrap = true,
                    ScrollBars = RichTextBoxScrollBars.ForcedVertical,
                    BorderStyle = BorderStyle.None,
                };
                // Keeps the box's default font family and sets its size to 10 points.
                rtb_HelpBox.Font = new Font(rtb_HelpBox.SelectionFont!.Name, 10F);
                rtb_HelpBox.LinkClicked += new LinkClickedEventHandler(rtb_LinkClicked);

                // The box is read-only only after the content is loaded, so the loaded RTF is not
                // editable.
                rtb_HelpBox.ReadOnly = false;
                rtb_HelpBox.Rtf = DecompressString(txt);
                rtb_HelpBox.ReadOnly = true;

                form.Controls.Add(rtb_HelpBox);

                form.ResumeLayout();
                form.ShowDialog();
            }

            // Icon.FromHandle does not own the handle; where user32 or its entry point is missing
            // (as under Mono) it stays with the runtime.
            try
            {
                if (iconHandle != IntPtr.Zero) DestroyIcon(iconHandle);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }
        }

        /// <summary>
        /// Loads string resource id from the named module; the English text is returned where the
        /// module, its entry point or the string is not there.
        /// </summary>
        private static string LoadLocalizedString(string libraryName, uint ident, string defaultText)
        {
            try
            {
                IntPtr libraryHandle = GetModuleHandle(libraryName);
                if (libraryHandle != IntPtr.Zero)
                {
                    StringBuilder sb = new StringBuilder(1024);
                    // LoadString returns the number of characters copied, so zero means the string
                    // was not found; the 1024-character buffer caps its length.
                    if (LoadString(libraryHandle, ident, sb, sb.Capacity) > 0)
                    {
                        return sb.ToString();
                    }
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }

            return defaultText;
        }
        #endregion

        /// <summary>
        /// Amount3 is pastel size from 1 to 8 (default 3), Amount4 is roughness from 3 to 255
        /// (default 50), Amount5 is pencil amount from 0 to 1 (default 0.5), and Amount1 is pencil
        /// tip size from 1 to 20 (default 2).
        /// </summary>
        protected override PropertyCollection OnCreatePropertyCollection()
        {
            List<Property> props = new List<Property>
            {
                new Int32Property(PropertyNames.Amount3, 3, 1, 8),
                new Int32Property(PropertyNames.Amount4, 50, 3, 255),
                new DoubleProperty(PropertyNames.Amount5, 0.5, 0.0, 1.0),
                new Int32Property(PropertyNames.Amount1, 2, 1, 20),
            };

            List<PropertyCollectionRule> rules = new List<PropertyCollectionRule>();
            {
                double[] defVal = { 0 };
                // Greys out the tip size control while pencil amount is 0, because at 0 the ink
                // layer is fully transparent and the tip size has no visible effect.
                rules.Add(new ReadOnlyBoundToValueRule<double, DoubleProperty>(PropertyNames.Amount1, PropertyNames.Amount5, defVal, false));
            }

            return new PropertyCollection(props, rules);
        }

        protected override ControlInfo OnCreateConfigUI(PropertyCollection props)
        {
            ControlInfo configUI = CreateDefaultConfigUI(props);

            configUI.SetPropertyControlValue(PropertyNames.Amount3, ControlInfoPropertyNames.DisplayName, "Pastel Size");
            configUI.SetPropertyControlValue(PropertyNames.Amount4, ControlInfoPropertyNames.DisplayName, "Roughness");
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.DisplayName, "Pencil Amount");
            // The slider for pencil amount runs from white to black to show how dark the lines
            // get.
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.ControlColors, new ColorBgra[] { ColorBgra.White, ColorBgra.Black });
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.SliderSmallChange, 0.05);
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.SliderLargeChange, 0.25);
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.UpDownIncrement, 0.01);
            configUI.SetPropertyControlValue(PropertyNames.Amount5, ControlInfoPropertyNames.DecimalPlaces, 3);
            configUI.SetPropertyControlValue(PropertyNames.Amount1, ControlInfoPropertyNames.DisplayName, "Pencil Tip Size");

            return configUI;
        }

        protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
        {
            // Add help button to effect UI
            props[ControlInfoPropertyNames.WindowTitle].Value = "ElvoZa's Pastel Effect v5.2";
            props[ControlInfoPropertyNames.WindowHelpContentType].Value = WindowHelpContentType.CustomViaCallback;
            // This resource name is the helpContent passed to the help dialog method.
            props[ControlInfoPropertyNames.WindowHelpContent].Value = "PastelEffect.Pastel.rtz";
            base.OnCustomizeConfigUIWindowProperties(props);
        }

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            // render params
            pastelSize = parameters.GetProperty<Int32Property>(PropertyNames.Amount3).Value;
            roughness = parameters.GetProperty<Int32Property>(PropertyNames.Amount4).Value;
            pencilAmount = parameters.GetProperty<DoubleProperty>(PropertyNames.Amount5).Value;
            pencilTipSize = parameters.GetProperty<Int32Property>(PropertyNames.Amount1).Value;

            // All the work of the effect happens here, once for each set of settings, before any
            // OnRender call; base is called after it.
            PreRender(dstArgs.Surface, srcArgs.Surface);
            base.OnSetRenderInfo(parameters, dstArgs, srcArgs);
        }

        /// <summary>
        /// Renders rois from startIndex to startIndex + length - 1; each one is only a blend of the
        /// ready buffers.
        /// </summary>
        protected override void OnRender(Rectangle[] rois, int startIndex, int length)
        {
            if (length == 0)
            {
                return;
            }
            else
            {
                for (int i = startIndex; i < startIndex + length; ++i)
                {
                    Render(DstArgs.Surface, SrcArgs.Surface, rois[i]);
                }
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // The buffers and effects are set to null after disposal so that a second dispose
                // call does nothing.
                wrk?.Dispose();
                wrk = null;
                aux?.Dispose();
                aux = null;
                oilpaintingEffect?.Dispose();
                oilpaintingEffect = null;
                pencilsketchEffect?.Dispose();
                pencilsketchEffect = null;
            }

            base.OnDispose(disposing);
        }

        /// <summary>
        /// The buffers are allocated on the first call at the source size and reused after that. A
        /// pending cancel stops the work between effect passes, leaving the buffers only partly
        /// updated.
        /// </summary>
        private unsafe void PreRender(Surface dst, Surface src)
        {
            // Create a working buffer
            if (wrk == null)
            {
                wrk = new Surface(src.Size);
            }
            // Create a working buffer
            if (aux == null)
            {
                aux = new Surface(src.Size);
            }

            // effects
            pencilsketchEffect.EnvironmentParameters = EnvironmentParameters;
            pencilsketchProps = pencilsketchEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken pencilsketchToken = new PropertyBasedEffectConfigToken(pencilsketchProps);
            pencilsketchToken.SetPropertyValue(PencilSketchEffect.PropertyNames.PencilTipSize, pencilTipSize);
            // The sketch is asked for color range 0, and only its red channel is read below to set
            // the ink opacity.
            pencilsketchToken.SetPropertyValue(PencilSketchEffect.PropertyNames.ColorRange, 0);
            pencilsketchEffect.SetRenderInfo(pencilsketchToken, new RenderArgs(wrk), new RenderArgs(src));
            if (IsCancelRequested) return;
            // The sub-effects render the whole surface in one rectangle, not tile by tile.
            pencilsketchEffect.Render(new Rectangle[1] { wrk.Bounds }, 0, 1);

            oilpaintingEffect.EnvironmentParameters = EnvironmentParameters;
            oilpaintingProps = oilpaintingEffect.CreatePropertyCollection();
            PropertyBasedEffectConfigToken oilpaintingToken = new PropertyBasedEffectConfigToken(oilpaintingProps);
            oilpaintingToken.SetPropertyValue(OilPaintingEffect.PropertyNames.BrushSize, pastelSize);
            oilpaintingToken.SetPropertyValue(OilPaintingEffect.PropertyNames.Coarseness, roughness);
            oilpaintingEffect.SetRenderInfo(oilpaintingToken, new RenderArgs(aux), new RenderArgs(src));
            if (IsCancelRequested) return;
            oilpaintingEffect.Render(new Rectangle[1] { aux.Bounds }, 0, 1);
            // the combo
            double H = 0;
            double S = 0;
            double V = 0;
            // Ten hue steps of 36 degrees each.
            double oneseg = 36; // 360 / 10
            double sAdjust = 1.0;
            double pencilToBw = 30;
            for (int y = wrk.Bounds.Top; y < wrk.Bounds.Bottom; y++)
            {
                ColorBgra* pwrk = wrk.GetPointPointerUnchecked(wrk.Bounds.Left, y);
                ColorBgra* paux = aux.GetPointPointerUnchecked(aux.Bounds.Left, y);
                for (int x = wrk.Bounds.Left; x < wrk.Bounds.Right; ++x)
                {
                    ColorBgra pixel1 = *pwrk;
                    ColorBgra pixel2 = *paux;
                    // A dark sketch pixel becomes dense ink: red 55 with pencil amount 0.5 gives
                    // alpha (255 - 55) * 0.5 = 100 on black, and a white pixel gives alpha 0.
                    pixel1.Bgra = ColorBgra.FromBgra(0, 0, 0, (byte)((255 - pixel1.R) * pencilAmount)).Bgra;
                    *pwrk = pixel1;
                    EvanRGBtoHSV(pixel2.R, pixel2.G, pixel2.B, ref H, ref S, ref V);
                    // The hue is rounded to the nearest 36-degree step: 50 becomes 36, and 350
                    // becomes 360, which the HSV-to-RGB step wraps to 0. Grey pixels carry the
                    // -999 hue, which rounds to -1008, but their saturation is 0, so the
                    // conversion never reads it.
                    H = oneseg * Math.Round(H / oneseg);
                    // Dividing by 1.0 leaves saturation unchanged.
                    S = S / sAdjust;
                    V = 100 * V;
                    V = V / (pencilToBw * 10);
                    // With 30 as the constant, value becomes V/3 + 0.8: V 0.3 gives 0.9, and any V
                    // of 0.6 or more reaches 1 and is capped, which lifts the shadows into pastel
                    // tones.
                    V += 1 - (pencilToBw / 100) + 0.1;
                    if (V > 1) V = 1;
                    EvanHSVtoRGB(H, S, V, ref pixel2.R, ref pixel2.G, ref pixel2.B);
                    *paux = pixel2;
                    ++pwrk;
                    ++paux;
                }
            }
        }
        /// <summary>
        /// Standard sector conversion with S and V from 0 to 1: i is the 60-degree sector, f the
        /// fraction within it, and r, n and k are the low, falling and rising channel levels. For H
        /// 36, S 1 and V 1: i is 0 and f is 0.6, so k is 0.6 and the result is R 255, G 153, B 0.
        /// Zero saturation or the -999 hue gives grey.
        /// </summary>
        public void EvanHSVtoRGB(double H, double S, double V, ref byte bR, ref byte bG, ref byte bB)
        {
            double R = 0;
            double G = 0;
            double B = 0;
            double MyHue = 0;
            double MySaturation = 0;
            double MyValue = 0;
            double f = 0;
            double r = 0;
            int iR = 0;
            int iG = 0;
            int iB = 0;
            MyHue = H;
            MySaturation = S;
            MyValue = V;
            // turn off saturation and hue
            if ((MySaturation == 0) || (MyHue == -999))
            {
                iR = (int)(MyValue * 255);
                iG = (int)(MyValue * 255);
                iB = (int)(MyValue * 255);
                bR = (byte)iR;
                bG = (byte)iG;
                bB = (byte)iB;
                return;
            }
            // Hues of 360 or more are wrapped first so that the sector index stays between 0 and
            // 5.
            if (MyHue >= 360)
            {
                MyHue = AngleConstrain(MyHue);
            }
            // get Red Green Blue values
            R = MyValue;
            G = MyValue;
            B = MyValue;
            double i = Math.Floor(MyHue / 60);
            f = MyHue / 60 - i;
            r = MyValue * (1 - MySaturation);
            double n = MyValue * (1 - f * MySaturation);
            double k = MyValue * (1 - (1 - f) * MySaturation);
            if (i == 0)
            {
                R = MyValue;
                G = k;
                B = r;
            }
            else if (i == 1)
            {
                R = n;
                G = MyValue;
                B = r;
            }
            else if (i == 2)
            {
                R = r;
                G = MyValue;
                B = k;
            }
            else if (i == 3)
            {
                R = r;
                G = n;
                B = MyValue;
            }
            else if (i == 4)
            {
                R = k;
                G = r;
                B = MyValue;
            }
            else if (i == 5)
            {
                R = MyValue;
                G = r;
                B = n;
            }
            // Truncating to int rounds down, so 0.6 * 255 gives 153, not 153.0 rounded up.
            iR = (int)(R * 255);
            iG = (int)(G * 255);
            iB = (int)(B * 255);
            bR = (byte)iR;
            bG = (byte)iG;
            bB = (byte)iB;
        }

        /// <summary>
        /// Gives V as the largest channel over 255 and S as (max - min) / max, both from 0 to 1.
        /// Hue is in degrees from 0 to under 360, or -999 when the pixel is grey or black. For
        /// example R 255, G 128, B 0 gives V 1, S 1 and H about 30.1.
        /// </summary>
        public void EvanRGBtoHSV(int R, int G, int B, ref double outH, ref double outS, ref double outV)
        {
            double MyRed = 0;
            double MyGreen = 0;
            double MyBlue = 0;
            double Max = 0;
            double Min = 0;
            double Delta = 0;
            MyRed = (double)R / 255;
            MyGreen = (double)G / 255;
            MyBlue = (double)B / 255;
            Max = EvanMax3(MyRed, MyGreen, MyBlue);
            Min = EvanMin3(MyRed, MyGreen, MyBlue);
            Delta = Max - Min;
            // this is the "sub" part of RGB2HSV
            outV = Max;
            // For black, saturation is set to 0 here because dividing by Max would divide by zero.
            if (Max == 0)
            {
                outH = -999;
                outS = 0;
                return;
            }
            outS = Delta / Max;
            // this is the last "sub" part of RGB2HSV
            if (Max == Min)
            {
                outH = -999;
                return;
            }
            else if (MyRed == Max)
            {
                // Red is largest, so the hue lies within 60 degrees of red; a negative result is
                // wrapped by adding 360 at the end.
                outH = (MyGreen - MyBlue) / Delta * 60;
            }
            else if (MyGreen == Max)
            {
                outH = (2 + (MyBlue - MyRed) / Delta) * 60;
            }
            else
            {
                outH = (4 + (MyRed - MyGreen) / Delta) * 60;
            }
            // now negative numbers can result, so we need to get the
            // angle back into the proper range
            if (outH < 0)
                outH += 360;
        }

        /// <summary>
        /// When values are equal, the later argument is returned; it has the same value, so the
        /// result is unaffected.
        /// </summary>
        public double EvanMax3(double x, double y, double z)
        {
            double response = 0;
            if (x > y)
            {
                if (x > z)
                    response = x;
                else
                    response = z;
            }
            else
            {
                if (y > z)
                    response = y;
                else
                    response = z;
            }

            return response;
        }

        public double EvanMin3(double x, double y, double z)
        {
            double response = 0;
            if (x < y)
            {
                if (x < z)
                    response = x;
                else
                    response = z;
            }
            else
            {
                if (y < z)
                    response = y;
                else
                    response = z;
            }

            return response;
        }

        /// <summary>
        /// Wraps 400 to 40 and 720 to 0, and adds 360 once to a negative angle, so -30 gives 330.
        /// </summary>
        public double AngleConstrain(double MyAngle)
        {
            if (MyAngle >= 360)
            {
                MyAngle = MyAngle - Math.Floor(MyAngle / 360) * 360;
            }
            // negative Angles: add 360 to get into the right place
            if (MyAngle < 0)
                MyAngle = MyAngle + 360;

            return MyAngle;
        }

        /// <summary>
        /// The source and destination surfaces passed in play no part beyond dst; the pencil buffer
        /// is blended over the painting buffer and written to dst within rect.
        /// </summary>
        private void Render(Surface dst, Surface src, Rectangle rect)
        {
            normalOp.Apply(dst, aux, wrk, rect);
        }
    }
}
