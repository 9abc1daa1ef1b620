// Stand-in for the host program's built-in Oil Painting and Pencil Sketch effects: small
// replacements that compute from their source, with the settings that the plugin sets.
using System;
using System.Drawing;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    public sealed class OilPaintingEffect : PropertyBasedEffect
    {
        private int brushSize;
        private int coarseness;

        public OilPaintingEffect()
            : base("Oil Painting", null, SubmenuNames.Artistic, new EffectOptions { Flags = EffectFlags.Configurable })
        {
        }

        public enum PropertyNames
        {
            BrushSize,
            Coarseness,
        }

        protected override PropertyCollection OnCreatePropertyCollection()
        {
            return new PropertyCollection(new Property[]
            {
                new Int32Property(PropertyNames.BrushSize, 3, 1, 8),
                new Int32Property(PropertyNames.Coarseness, 50, 3, 255),
            });
        }

        protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            brushSize = parameters.GetProperty<Int32Property>(PropertyNames.BrushSize).Value;
            coarseness = parameters.GetProperty<Int32Property>(PropertyNames.Coarseness).Value;
        }

        /// <summary>
        /// Buckets the neighbourhood of radius BrushSize by intensity into Coarseness levels and
        /// paints the mean colour of the fullest bucket.
        /// </summary>
        protected override unsafe void OnRender(Rectangle[] rois, int startIndex, int length)
        {
            Surface src = SrcArgs.Surface;
            int[] count = new int[coarseness];
            int[] sums = new int[coarseness * 4];
            for (int i = startIndex; i < startIndex + length; i++)
            {
                Rectangle rect = Rectangle.Intersect(rois[i], src.Bounds);
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        Array.Clear(count, 0, count.Length);
                        Array.Clear(sums, 0, sums.Length);
                        int fullest = 0;
                        for (int ny = Math.Max(0, y - brushSize); ny <= Math.Min(src.Size.Height - 1, y + brushSize); ny++)
                        {
                            for (int nx = Math.Max(0, x - brushSize); nx <= Math.Min(src.Size.Width - 1, x + brushSize); nx++)
                            {
                                ColorBgra c = *src.GetPointPointerUnchecked(nx, ny);
                                int level = c.GetIntensity() * (coarseness - 1) / 255;
                                count[level]++;
                                sums[level * 4] += c.B;
                                sums[level * 4 + 1] += c.G;
                                sums[level * 4 + 2] += c.R;
                                sums[level * 4 + 3] += c.A;
                                if (count[level] > count[fullest])
                                {
                                    fullest = level;
                                }
                            }
                        }

                        int n = count[fullest];
                        int at = fullest * 4;
                        *DstArgs.Surface.GetPointPointerUnchecked(x, y) = ColorBgra.FromBgra((byte)(sums[at] / n), (byte)(sums[at + 1] / n), (byte)(sums[at + 2] / n), (byte)(sums[at + 3] / n));
                    }
                }
            }
        }
    }

    public sealed class PencilSketchEffect : PropertyBasedEffect
    {
        private int pencilTipSize;
        private int colorRange;
        // Summed-area table of the source's intensity, one row and column larger than the source.
        private long[,] sums = new long[1, 1];

        public PencilSketchEffect()
            : base("Pencil Sketch", null, SubmenuNames.Artistic, new EffectOptions { Flags = EffectFlags.Configurable })
        {
        }

        public enum PropertyNames
        {
            PencilTipSize,
            ColorRange,
        }

        protected override PropertyCollection OnCreatePropertyCollection()
        {
            return new PropertyCollection(new Property[]
            {
                new Int32Property(PropertyNames.PencilTipSize, 2, 1, 20),
                new Int32Property(PropertyNames.ColorRange, 0, -20, 20),
            });
        }

        protected override unsafe void OnSetRenderInfo(PropertyBasedEffectConfigToken parameters, RenderArgs dstArgs, RenderArgs srcArgs)
        {
            pencilTipSize = parameters.GetProperty<Int32Property>(PropertyNames.PencilTipSize).Value;
            colorRange = parameters.GetProperty<Int32Property>(PropertyNames.ColorRange).Value;
            Surface src = srcArgs.Surface;
            sums = new long[src.Size.Height + 1, src.Size.Width + 1];
            for (int y = 0; y < src.Size.Height; y++)
            {
                for (int x = 0; x < src.Size.Width; x++)
                {
                    sums[y + 1, x + 1] = src.GetPointPointerUnchecked(x, y)->GetIntensity() + sums[y, x + 1] + sums[y + 1, x] - sums[y, x];
                }
            }
        }

        /// <summary>
        /// Grey, colour-dodged by a box blur of its inverse: flat areas come out white and edges
        /// dark; ColorRange brightens or darkens the result.
        /// </summary>
        protected override unsafe void OnRender(Rectangle[] rois, int startIndex, int length)
        {
            Surface src = SrcArgs.Surface;
            for (int i = startIndex; i < startIndex + length; i++)
            {
                Rectangle rect = Rectangle.Intersect(rois[i], src.Bounds);
                for (int y = rect.Top; y < rect.Bottom; y++)
                {
                    int top = Math.Max(0, y - pencilTipSize);
                    int bottom = Math.Min(src.Size.Height, y + pencilTipSize + 1);
                    for (int x = rect.Left; x < rect.Right; x++)
                    {
                        int left = Math.Max(0, x - pencilTipSize);
                        int right = Math.Min(src.Size.Width, x + pencilTipSize + 1);
                        long area = (long)(bottom - top) * (right - left);
                        int blurredInverse = 255 - (int)((sums[bottom, right] - sums[top, right] - sums[bottom, left] + sums[top, left]) / area);
                        ColorBgra c = *src.GetPointPointerUnchecked(x, y);
                        int grey = c.GetIntensity();
                        int dodged = blurredInverse >= 255 ? 255 : Math.Min(255, grey * 255 / (255 - blurredInverse));
                        byte v = (byte)Math.Max(0, Math.Min(255, dodged + colorRange * 4));
                        *DstArgs.Surface.GetPointPointerUnchecked(x, y) = ColorBgra.FromBgra(v, v, v, c.A);
                    }
                }
            }
        }
    }
}
